// Stand-in for ACTk's ObscuredBool: a bool kept XOR-masked with a random key, converting implicitly to and from bool.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredBool : IEquatable<ObscuredBool>
    {
        private readonly int key;
        private readonly int hidden;

        private ObscuredBool(bool value)
        {
            key = Random.Shared.Next(1, int.MaxValue);
            hidden = (value ? 1 : 0) ^ key;
        }

        private bool Value => (hidden ^ key) != 0;

        public static implicit operator ObscuredBool(bool value) => new ObscuredBool(value);
        public static implicit operator bool(ObscuredBool value) => value.Value;

        public bool Equals(ObscuredBool other) => Value == other.Value;
        public override bool Equals(object obj) => obj is ObscuredBool o && Equals(o);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }
}
