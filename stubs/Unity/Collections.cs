// Stand-in for Unity.Collections: the fixed strings that the scripts keep in network variables. Each holds the
// UTF-8 bytes that its name gives, less three for its length and end; a longer string is refused.
namespace Unity.Collections
{
    static class FixedString
    {
        public static string Fit(string s, int bytes) => s == null || System.Text.Encoding.UTF8.GetByteCount(s) <= bytes - 3 ? s
            : throw new System.ArgumentException("The string does not fit in " + bytes + " bytes");
    }

    public struct FixedString32Bytes
    {
        string value;
        public static implicit operator FixedString32Bytes(string s) => new FixedString32Bytes { value = FixedString.Fit(s, 32) };
        public bool IsEmpty => string.IsNullOrEmpty(value);
        public override string ToString() => value ?? "";
    }

    public struct FixedString64Bytes
    {
        string value;
        public static implicit operator FixedString64Bytes(string s) => new FixedString64Bytes { value = FixedString.Fit(s, 64) };
        public bool IsEmpty => string.IsNullOrEmpty(value);
        public override string ToString() => value ?? "";
    }

    public struct FixedString128Bytes
    {
        string value;
        public static implicit operator FixedString128Bytes(string s) => new FixedString128Bytes { value = FixedString.Fit(s, 128) };
        public bool IsEmpty => string.IsNullOrEmpty(value);
        public override string ToString() => value ?? "";
    }

    public struct FixedString512Bytes
    {
        string value;
        public static implicit operator FixedString512Bytes(string s) => new FixedString512Bytes { value = FixedString.Fit(s, 512) };
        public bool IsEmpty => string.IsNullOrEmpty(value);
        public override string ToString() => value ?? "";
    }
}
