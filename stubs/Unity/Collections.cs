// Stand-in for Unity.Collections: the fixed strings that the scripts keep in network variables.
namespace Unity.Collections
{
    public struct FixedString32Bytes
    {
        string value;
        public static implicit operator FixedString32Bytes(string s) => new FixedString32Bytes { value = s };
        public bool IsEmpty => string.IsNullOrEmpty(value);
        public override string ToString() => value ?? "";
    }

    public struct FixedString64Bytes
    {
        string value;
        public static implicit operator FixedString64Bytes(string s) => new FixedString64Bytes { value = s };
        public bool IsEmpty => string.IsNullOrEmpty(value);
        public override string ToString() => value ?? "";
    }

    public struct FixedString128Bytes
    {
        string value;
        public static implicit operator FixedString128Bytes(string s) => new FixedString128Bytes { value = s };
        public bool IsEmpty => string.IsNullOrEmpty(value);
        public override string ToString() => value ?? "";
    }
}
