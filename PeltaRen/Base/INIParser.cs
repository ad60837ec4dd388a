// Ini file reader/writer of the main assembly (after the "INI Parser" Unity asset): [Section] / key=value lines,
// order kept; Open loads a file, Close writes it back; bools are stored as 1/0, numbers in invariant culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

/// <summary>
/// Keeps sections and their keys in lists rather than dictionaries so Close writes them back in the
/// order they were first seen; names and keys compare case-sensitively, and comment and blank lines
/// are not kept.
/// </summary>
public class INIParser
{
    private readonly List<KeyValuePair<string, List<KeyValuePair<string, string>>>> sections =
        new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();
    /// <summary>
    /// Set by Open and used by Close, so Open must be called first.
    /// </summary>
    private string path;

    public void Open(string path)
    {
        this.path = path;
        sections.Clear();
        // A missing file leaves the parser empty but keeps path, so Close then creates the file.
        if (!File.Exists(path))
        {
            return;
        }
        List<KeyValuePair<string, string>> current = null;
        foreach (var raw in File.ReadAllLines(path, Encoding.UTF8))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line[0] == ';' || line[0] == '#')
            {
                continue;
            }
            // A header that appears again reuses the first section of that name, merging their
            // keys.
            if (line[0] == '[' && line[line.Length - 1] == ']')
            {
                current = Section(line.Substring(1, line.Length - 2).Trim(), true);
                continue;
            }
            int eq = line.IndexOf('=');
            // Key lines before any header, and lines without '=', are skipped.
            if (current == null || eq < 0)
            {
                continue;
            }
            // Splits at the first '=', so "a=b=c" gives key a and value "b=c"; a repeated key
            // overwrites the earlier value in its first position.
            Set(current, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
        }
    }

    // Saves to the opened file.
    public void Close()
    {
        var sb = new StringBuilder();
        foreach (var section in sections)
        {
            sb.Append('[').Append(section.Key).Append("]\n");
            foreach (var kv in section.Value)
            {
                sb.Append(kv.Key).Append('=').Append(kv.Value).Append('\n');
            }
            sb.Append('\n');
        }
        // Creates the file's folder when it does not exist, so the first save into a new directory
        // works.
        var dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }
        File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
    }

    private List<KeyValuePair<string, string>> Section(string name, bool create)
    {
        foreach (var section in sections)
        {
            if (section.Key == name) return section.Value;
        }
        if (!create) return null;
        var entries = new List<KeyValuePair<string, string>>();
        sections.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(name, entries));
        return entries;
    }

    private static void Set(List<KeyValuePair<string, string>> entries, string key, string value)
    {
        // Replaces in place to keep the key's position, or appends a new key at the end.
        int index = entries.FindIndex(kv => kv.Key == key);
        var entry = new KeyValuePair<string, string>(key, value);
        if (index >= 0) entries[index] = entry;
        else entries.Add(entry);
    }

    private bool TryRead(string section, string key, out string value)
    {
        value = null;
        var entries = Section(section, false);
        // A missing section and a missing key both give false with value null.
        int index = entries == null ? -1 : entries.FindIndex(kv => kv.Key == key);
        if (index < 0) return false;
        value = entries[index].Value;
        return true;
    }

    public bool IsKeyExists(string section, string key) => TryRead(section, key, out _);

    public string ReadValue(string section, string key, string defaultValue) =>
        TryRead(section, key, out var v) ? v : defaultValue;

    /// <summary>
    /// A present but unparsable value such as "abc" also yields defaultValue.
    /// </summary>
    public int ReadValue(string section, string key, int defaultValue) =>
        TryRead(section, key, out var v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int r) ? r : defaultValue;

    public long ReadValue(string section, string key, long defaultValue) =>
        TryRead(section, key, out var v) && long.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out long r) ? r : defaultValue;

    public double ReadValue(string section, string key, double defaultValue) =>
        TryRead(section, key, out var v) && double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out double r) ? r : defaultValue;

    public bool ReadValue(string section, string key, bool defaultValue)
    {
        if (!TryRead(section, key, out var v)) return defaultValue;
        // Accepts 1/0 as written by WriteValue and any non-zero integer as true, then
        // "true"/"false" in any case; "yes" falls back to defaultValue.
        if (int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int r)) return r != 0;
        return bool.TryParse(v, out bool b) ? b : defaultValue;
    }

    public void WriteValue(string section, string key, string value) => Set(Section(section, true), key, value ?? string.Empty);
    public void WriteValue(string section, string key, int value) => WriteValue(section, key, value.ToString(CultureInfo.InvariantCulture));
    public void WriteValue(string section, string key, long value) => WriteValue(section, key, value.ToString(CultureInfo.InvariantCulture));
    /// <summary>
    /// "R" writes a round-trippable form so ReadValue gets back the same double.
    /// </summary>
    public void WriteValue(string section, string key, double value) => WriteValue(section, key, value.ToString("R", CultureInfo.InvariantCulture));
    public void WriteValue(string section, string key, bool value) => WriteValue(section, key, value ? "1" : "0");

    /// <summary>
    /// Does nothing when the section is absent; the section itself stays even if it is left empty.
    /// </summary>
    public void KeyDelete(string section, string key) => Section(section, false)?.RemoveAll(kv => kv.Key == key);

    public void SectionDelete(string section) => sections.RemoveAll(s => s.Key == section);
}
