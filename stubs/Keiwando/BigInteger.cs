// Stand-in for Keiwando.BigInteger.BigInteger (Keiwando's BigInteger plug-in): an arbitrary-size
// integer that hands all work on to System.Numerics.BigInteger.
using System;
using System.Globalization;
using Num = System.Numerics.BigInteger;

namespace Keiwando.BigInteger
{
    public readonly struct BigInteger : IEquatable<BigInteger>, IComparable<BigInteger>, IComparable, IFormattable
    {
        private readonly Num value;

        private BigInteger(Num value)
        {
            this.value = value;
        }

        public static implicit operator BigInteger(int v) => new BigInteger(v);
        public static explicit operator BigInteger(long v) => new BigInteger(v);

        public static BigInteger operator +(BigInteger a, BigInteger b) => new BigInteger(a.value + b.value);
        public static BigInteger operator -(BigInteger a, BigInteger b) => new BigInteger(a.value - b.value);

        public static bool operator <(BigInteger a, BigInteger b) => a.value < b.value;
        public static bool operator >(BigInteger a, BigInteger b) => a.value > b.value;
        public static bool operator <=(BigInteger a, BigInteger b) => a.value <= b.value;
        public static bool operator >=(BigInteger a, BigInteger b) => a.value >= b.value;

        public static BigInteger Parse(string s) => new BigInteger(Num.Parse(s, CultureInfo.InvariantCulture));

        public int CompareTo(BigInteger other) => value.CompareTo(other.value);
        public int CompareTo(object obj) => obj is BigInteger b ? CompareTo(b) : 1;
        public bool Equals(BigInteger other) => value.Equals(other.value);
        public override bool Equals(object obj) => obj is BigInteger b && Equals(b);
        public override int GetHashCode() => value.GetHashCode();

        public override string ToString() => value.ToString(CultureInfo.InvariantCulture);
        public string ToString(string format, IFormatProvider provider) => value.ToString(format, provider);
    }
}
