// Reader of the server stand-in's reply script (PeltaRen/Data/Settings/ServerReplies.txt; its format is described at its top):
// per socket and command, the packets the server sends back, with values taken from the request by name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace GameServer
{
    public class ReplyScript
    {
        private class Block
        {
            public string Socket;
            public short Command;
            public List<(string type, string name)> Fields = new List<(string, string)>();
            public List<List<(string type, string value)>> Packets = new List<List<(string, string)>>();
        }

        private readonly List<Block> blocks = new List<Block>();

        public static ReplyScript Load(string file)
        {
            var script = new ReplyScript();
            Block block = null;
            string[] lines = File.ReadAllLines(file);
            for (int n = 0; n < lines.Length; n++)
            {
                string line = lines[n].Trim();
                if (line.Length == 0 || line[0] == '#')
                {
                    continue;
                }
                string where = $"{file}:{n + 1}";
                List<string> tokens = Tokenize(line, where);
                if (!char.IsWhiteSpace(lines[n][0]))
                {
                    if (tokens.Count < 3 || tokens[0] != "on")
                    {
                        throw new FormatException($"{where}: expected 'on <socket> <command> [<type>:<name> ...]'");
                    }
                    block = new Block { Socket = tokens[1], Command = short.Parse(tokens[2]) };
                    foreach (string field in tokens.Skip(3))
                    {
                        block.Fields.Add(Split(field, where));
                    }
                    script.blocks.Add(block);
                }
                else
                {
                    if (block == null)
                    {
                        throw new FormatException($"{where}: a packet line needs an 'on' line above it");
                    }
                    var packet = new List<(string, string)> { ("short", tokens[0]) };
                    foreach (string value in tokens.Skip(1))
                    {
                        packet.Add(Split(value, where));
                    }
                    block.Packets.Add(packet);
                }
            }
            return script;
        }

        /// <summary>Makes the server answer every command of the script, on the socket each block names.</summary>
        public void Apply(GameServer server)
        {
            foreach (short command in blocks.Select(b => b.Command).Distinct())
            {
                server.On(command, request => Reply(request));
            }
        }

        /// <summary>The packets that answer the request (none when no block matches its socket and command).</summary>
        public IEnumerable<byte[]> Reply(Request request)
        {
            string socket = request.Path.Trim('/');
            Block block = blocks.FirstOrDefault(b => b.Socket == socket && b.Command == request.Command);
            if (block == null)
            {
                yield break;
            }
            var values = new Dictionary<string, object>();
            DataInputStream dis = request.Body();
            foreach (var (type, name) in block.Fields)
            {
                values[name] = Read(dis, type);
            }
            foreach (var packet in block.Packets)
            {
                var dos = new DataOutputStream();
                foreach (var (type, value) in packet)
                {
                    string text = value.StartsWith("$") ? Convert.ToString(values[value.Substring(1)], CultureInfo.InvariantCulture) : value;
                    Write(dos, type, text);
                }
                yield return dos.ToByteArray();
            }
        }

        private static object Read(DataInputStream dis, string type)
        {
            switch (type)
            {
                case "byte": return dis.ReadByte();
                case "sbyte": return dis.ReadSByte();
                case "bool": return dis.ReadBool();
                case "short": return dis.ReadShort();
                case "int": return dis.ReadInt();
                case "long": return dis.ReadLong();
                case "float": return dis.ReadFloat();
                case "utf": return dis.ReadUTF();
                default: throw new FormatException("unknown type: " + type);
            }
        }

        private static void Write(DataOutputStream dos, string type, string text)
        {
            var c = CultureInfo.InvariantCulture;
            switch (type)
            {
                case "byte": dos.WriteByte(byte.Parse(text, c)); break;
                case "sbyte": dos.WriteSByte(sbyte.Parse(text, c)); break;
                case "bool": dos.WriteBool(bool.Parse(text)); break;
                case "short": dos.WriteShort(short.Parse(text, c)); break;
                case "int": dos.WriteInt(int.Parse(text, c)); break;
                case "long": dos.WriteLong(long.Parse(text, c)); break;
                case "float": dos.WriteFloat(float.Parse(text, c)); break;
                case "utf": dos.WriteUTF(text); break;
                default: throw new FormatException("unknown type: " + type);
            }
        }

        private static (string, string) Split(string token, string where)
        {
            int colon = token.IndexOf(':');
            if (colon <= 0)
            {
                throw new FormatException($"{where}: expected <type>:<value>, got '{token}'");
            }
            return (token.Substring(0, colon), token.Substring(colon + 1));
        }

        // Blank-separated tokens; double quotes group a part that holds blanks (utf:"two words").
        private static List<string> Tokenize(string line, string where)
        {
            var tokens = new List<string>();
            var current = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char ch in line)
            {
                if (ch == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (char.IsWhiteSpace(ch) && !quoted)
                {
                    if (any)
                    {
                        tokens.Add(current.ToString());
                    }
                    current.Clear();
                    any = false;
                }
                else
                {
                    current.Append(ch);
                    any = true;
                }
            }
            if (quoted)
            {
                throw new FormatException($"{where}: unclosed quote");
            }
            if (any)
            {
                tokens.Add(current.ToString());
            }
            return tokens;
        }
    }
}
