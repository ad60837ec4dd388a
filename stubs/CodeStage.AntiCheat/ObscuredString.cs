// Stand-in for ACTk's ObscuredString: a string whose characters are kept XOR-masked with a random key, converting implicitly to and from string.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>
    /// Unlike ACTk's ObscuredString, this stub keeps no decoy copy and never reports altered
    /// characters to a cheating detector.
    /// </summary>
    public sealed class ObscuredString : IEquatable<ObscuredString>
    {
        private readonly char key;
        private readonly char[] hidden;

        private ObscuredString(string value)
        {
            key = (char)Random.Shared.Next(1, char.MaxValue);
            hidden = new char[value.Length];
            for (int i = 0; i < value.Length; i++)
            {
                hidden[i] = (char)(value[i] ^ key);
            }
        }

        private string Value
        {
            get
            {
                var chars = new char[hidden.Length];
                for (int i = 0; i < hidden.Length; i++)
                {
                    chars[i] = (char)(hidden[i] ^ key);
                }
                return new string(chars);
            }
        }

        public static implicit operator ObscuredString(string value) => value == null ? null : new ObscuredString(value);
        public static implicit operator string(ObscuredString value) => value?.Value;

        public static bool operator ==(ObscuredString a, ObscuredString b) => (string)a == (string)b;
        public static bool operator !=(ObscuredString a, ObscuredString b) => !(a == b);
        public static bool operator ==(ObscuredString a, string b) => (string)a == b;
        public static bool operator !=(ObscuredString a, string b) => !(a == b);
        public static bool operator ==(string a, ObscuredString b) => a == (string)b;
        public static bool operator !=(string a, ObscuredString b) => !(a == b);

        public bool Equals(ObscuredString other) => this == other;
        public override bool Equals(object obj) => obj is ObscuredString o ? Equals(o) : obj is string s && this == s;
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value;
    }
}
