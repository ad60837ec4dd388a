// Stand-in for ACTk's ObscuredInt: an int kept XOR-masked with a random key, converting implicitly to and from int.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>
    /// Unlike ACTk, this keeps no decoy value and never reports tampering to a cheating detector.
    /// </summary>
    public struct ObscuredInt : IEquatable<ObscuredInt>
    {
        private readonly int key;
        private readonly int hidden;

        private ObscuredInt(int value)
        {
            key = Random.Shared.Next(1, int.MaxValue);
            hidden = value ^ key;
        }

        private int Value => hidden ^ key;

        public static implicit operator ObscuredInt(int value) => new ObscuredInt(value);
        public static implicit operator int(ObscuredInt value) => value.Value;

        public bool Equals(ObscuredInt other) => Value == other.Value;
        public override bool Equals(object obj) => obj is ObscuredInt o && Equals(o);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
        public string ToString(string format) => Value.ToString(format);
    }
}
