// The client's settings file {persistentDataPath}/PeltaRen.ini: opened, handed to a callback and saved in one call.
using System;
using UnityEngine;

namespace PeltaRen
{
    public static class IniFile
    {
        private static readonly object gate = new object();

        private static string FilePath => Application.persistentDataPath + "/PeltaRen.ini";

        // Opens the ini, runs the callback synchronously, then saves the file.
        public static void ReadOrWrite(Action<INIParser> action)
        {
            lock (gate)
            {
                var ini = new INIParser();
                ini.Open(FilePath);
                action(ini);
                ini.Close();
            }
        }

        // Last login account ([Game] account), shown in the login box.
        public static string account
        {
            get
            {
                string value = string.Empty;
                ReadOrWrite(ini => value = ini.ReadValue("Game", "account", string.Empty));
                return value;
            }
            set => ReadOrWrite(ini => ini.WriteValue("Game", "account", value ?? string.Empty));
        }
    }
}
