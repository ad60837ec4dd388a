// Stand-in for ACTk's ObscuredFloat: a float whose bits are kept XOR-masked with a random key, converting implicitly to and from float.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredFloat : IEquatable<ObscuredFloat>
    {
        private readonly int key;
        private readonly int hidden;

        private ObscuredFloat(float value)
        {
            key = Random.Shared.Next(1, int.MaxValue);
            hidden = BitConverter.SingleToInt32Bits(value) ^ key;
        }

        private float Value => BitConverter.Int32BitsToSingle(hidden ^ key);

        public static implicit operator ObscuredFloat(float value) => new ObscuredFloat(value);
        public static implicit operator float(ObscuredFloat value) => value.Value;

        public bool Equals(ObscuredFloat other) => Value.Equals(other.Value);
        public override bool Equals(object obj) => obj is ObscuredFloat o && Equals(o);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }
}
