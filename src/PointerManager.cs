using System;

/// <summary>
/// Turns pointer bytes into addresses and addresses into pointer bytes, one pair of methods for
/// each pointer format.
/// </summary>
public class PointerManager
{
    /// <summary>
    /// All the bytes, lowest first.
    /// </summary>
    public void ReadLittleEndian(byte[] bytes, out long address)
    {
        address = 0;
        for (int i = bytes.Length - 1; i >= 0; i--)
        {
            address = address << 8 | bytes[i];
        }
    }

    /// <summary>
    /// All the bytes, highest first.
    /// </summary>
    public void ReadBigEndian(byte[] bytes, out long address)
    {
        address = MyMath.GetValueOfBytes(bytes);
    }

    /// <summary>
    /// pointerLength bytes, lowest first. For example, 0x9A3C with 2 bytes gives 3C 9A.
    /// </summary>
    public byte[] CreatePointerLittleEndian(long address, int pointerLength)
    {
        byte[] bytes = new byte[pointerLength];
        long rest = address;
        for (int i = 0; i < pointerLength; i++)
        {
            bytes[i] = (byte)rest;
            rest >>= 8;
        }
        // Anything left over, or a negative address, does not fit the pointer.
        if (rest != 0)
        {
            throw new Exception($"Address {MyMath.DecToHex(address, Prefix.X, 2)} does not fit a pointer of {pointerLength} bytes.");
        }
        return bytes;
    }

    /// <summary>
    /// Each format item is either a fixed byte in two hex digits, which must match the ROM, or
    /// "(B0)", "(B1)" or "(B2)" for byte 0 (the lowest), 1 or 2 of the address.
    /// </summary>
    public void GetAddressCustomFormat(byte[] bytes, string[] format, out long address)
    {
        address = 0;
        for (int i = 0; i < format.Length; i++)
        {
            if (format[i].StartsWith("(B"))
            {
                address |= (long)bytes[i] << 8 * (format[i][2] - '0');
            }
            else
            {
                byte fixedByte = Convert.ToByte(format[i], 16);
                if (fixedByte != bytes[i])
                {
                    throw new Exception($"Custom pointer byte {i} is {MyMath.FormatByteInBrackets(bytes[i])} but the format expects {MyMath.FormatByteInBrackets(fixedByte)}.");
                }
            }
        }
    }

    /// <summary>
    /// For example, ["A9","(B0)","85","0A","A9","(B1)"] and 0x9A3C give A9 3C 85 0A A9 9A.
    /// </summary>
    public byte[] CreateAddressCustomFormat(long address, string[] format)
    {
        byte[] bytes = new byte[format.Length];
        for (int i = 0; i < format.Length; i++)
        {
            bytes[i] = format[i].StartsWith("(B")
                ? (byte)(address >> 8 * (format[i][2] - '0'))
                : Convert.ToByte(format[i], 16);
        }
        return bytes;
    }

    /// <summary>
    /// Pointer bytes p0 p1 p2 hold, from high bit to low, p0 = a1 a2 x1..x6, p1 = y1..y8 and
    /// p2 = b1 b2 b3 z1..z5. The address is x << 13 | z << 8 | y and the length a1 a2 b1 b2 b3.
    /// In the trans format a1 a2 are address bits instead, so the address is p0 << 13 | z << 8 | y
    /// and the length b1 b2 b3.
    /// </summary>
    public void GetAddressMetalSladerNES(byte[] bytes, out long address, out long length, bool isTrans)
    {
        long p0 = bytes[0];
        long low = (bytes[2] & 0x1F) << 8 | bytes[1];
        if (isTrans)
        {
            address = p0 << 13 | low;
            length = bytes[2] >> 5;
        }
        else
        {
            address = (p0 & 0x3F) << 13 | low;
            length = (p0 >> 6) << 3 | (long)(bytes[2] >> 5);
        }
    }

    /// <summary>
    /// The same bits as the NES format, but the address is a LoROM address in banks 20-2F:
    /// 0x208000 | (x >> 2) << 16 | (x & 3) << 13 | z << 8 | y.
    /// For example, 04 3E 04 gives 0x21843E with length 0.
    /// </summary>
    public void GetAddressMetalSladerSNES(byte[] bytes, out long address, out long length)
    {
        long x = bytes[0] & 0x3F;
        address = 0x208000 | (x >> 2) << 16 | (x & 3) << 13 | (long)(bytes[2] & 0x1F) << 8 | bytes[1];
        length = (bytes[0] >> 6) << 3 | bytes[2] >> 5;
    }

    /// <summary>
    /// The inverse of GetAddressMetalSladerNES. The three bytes come back as one number,
    /// p0 << 16 | p1 << 8 | p2.
    /// </summary>
    public long CreateAddressMetalSladerNES(long address, int length, bool isTrans)
    {
        // The trans format has 8 bits of p0 for the address and 3 bits for the length; the other
        // has 6 and 5.
        long maxAddress = isTrans ? 0x1FFFFF : 0x7FFFF;
        int maxLength = isTrans ? 0x7 : 0x1F;
        if (address < 0 || address > maxAddress)
        {
            throw new Exception($"Address {MyMath.DecToHex(address, Prefix.X, 2)} does not fit a Metal Slader NES pointer.");
        }
        if (length < 0 || length > maxLength)
        {
            throw new Exception($"Length {length} does not fit a Metal Slader NES pointer.");
        }
        long p0 = isTrans ? address >> 13 : (long)(length & 0x18) << 3 | address >> 13;
        long p2 = (long)(length & 7) << 5 | (address >> 8 & 0x1F);
        return p0 << 16 | (address & 0xFF) << 8 | p2;
    }

    /// <summary>
    /// The inverse of GetAddressMetalSladerSNES. For example, 0x21843E with length 0 gives
    /// 0x043E04.
    /// </summary>
    public long CreateAddressMetalSladerSNES(long address, int length)
    {
        // Only banks 20-2F at 0x8000 and above fit the bits.
        if ((address & ~0x0F7FFFL) != 0x208000)
        {
            throw new Exception($"Address {MyMath.DecToHex(address, Prefix.X, 2)} does not fit a Metal Slader SNES pointer.");
        }
        if (length < 0 || length > 0x1F)
        {
            throw new Exception($"Length {length} does not fit a Metal Slader SNES pointer.");
        }
        long x = (address >> 16 & 0xF) << 2 | (address >> 13 & 3);
        long p0 = (long)(length & 0x18) << 3 | x;
        long p2 = (long)(length & 7) << 5 | (address >> 8 & 0x1F);
        return p0 << 16 | (address & 0xFF) << 8 | p2;
    }

    /// <summary>
    /// Four bytes: the low and high byte of 0x8000 + address % 0x4000, the 16 KiB bank
    /// address / 0x4000, and 00. For example, 0x1C123 gives 23 81 07 00.
    /// </summary>
    public byte[] CreateAddressMoonPrincessTrans(long address)
    {
        long bankAddress = 0x8000 + address % 0x4000;
        return new byte[] { (byte)bankAddress, (byte)(bankAddress >> 8), (byte)(address / 0x4000), 0 };
    }
}
