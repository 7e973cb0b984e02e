using System;
using System.Collections.Generic;
using System.Linq;

public enum Prefix { None, X }

public static class MyMath
{
    /// <summary>
    /// Upper-case hex of at least the given digits, e.g. 0xB with 2 digits gives "0x0B".
    /// </summary>
    public static string DecToHex(long value, Prefix prefix, int digits)
    {
        return (prefix == Prefix.X ? "0x" : "") + value.ToString("X" + digits);
    }

    public static string DecToHex(byte[] bytes, Prefix prefix = Prefix.X)
    {
        return (prefix == Prefix.X ? "0x" : "") + Convert.ToHexString(bytes);
    }

    public static string FormatByteInBrackets(byte b)
    {
        return "{" + b.ToString("X2") + "}";
    }

    public static string FormatByteInBrackets(byte[] bytes)
    {
        return "{" + Convert.ToHexString(bytes) + "}";
    }

    public static string FormatBytesInBrackets(byte[] bytes)
    {
        return string.Concat(bytes.Select(b => FormatByteInBrackets(b)));
    }

    public static byte[] HexToBytes(string hex)
    {
        return Convert.FromHexString(hex);
    }

    /// <summary>
    /// The bytes read as one big-endian number.
    /// </summary>
    public static long GetValueOfBytes(byte[] bytes)
    {
        return bytes.Aggregate(0L, (value, b) => value << 8 | b);
    }
}

/// <summary>
/// Orders and matches byte arrays by content, so they can key sorted and hashed tables.
/// </summary>
public class ByteComparer : IComparer<byte[]>, IEqualityComparer<byte[]>
{
    public int Compare(byte[] x, byte[] y)
    {
        return ((ReadOnlySpan<byte>)x).SequenceCompareTo(y);
    }

    public bool Equals(byte[] x, byte[] y)
    {
        return ((ReadOnlySpan<byte>)x).SequenceEqual(y);
    }

    public int GetHashCode(byte[] bytes)
    {
        var hash = new HashCode();
        hash.AddBytes(bytes);
        return hash.ToHashCode();
    }
}

/// <summary>
/// Ascending, but never equal, so a SortedList can hold several items of one key. An item added
/// later sorts before the equal ones already there.
/// </summary>
public class DuplicateKeyComparer<T> : IComparer<T> where T : IComparable
{
    public int Compare(T x, T y)
    {
        int result = x.CompareTo(y);
        return result == 0 ? 1 : result;
    }
}
