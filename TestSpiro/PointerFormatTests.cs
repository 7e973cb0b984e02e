/*
 * Round-trips each PointerManager pointer format and each SNES address mapping: an address is
 * packed into bytes or a packed value, read back and compared, and values a format cannot hold are
 * expected to throw. The SNES conversions are reached through a small delegate table, so one set
 * of theory rows covers all five mappings in both directions. The isValid flag is checked
 * alongside each returned address.
 */
using System;
using Xunit;
using static Enums;

/// <summary>
/// Each pointer format made from an address and read back.
/// </summary>
public class PointerFormatTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test gets its own PointerManager.
    /// </summary>
    private readonly PointerManager pm = new PointerManager();

    /// <summary>
    /// Splits a 24-bit packed pointer into three bytes, highest first, as the tests pass them to
    /// the MetalSlader readers: 0xAA3CD5 gives AA 3C D5.
    /// </summary>
    private static byte[] ThreeBytes(long value)
    {
        return new byte[] { (byte)(value >> 16), (byte)(value >> 8), (byte)value };
    }

    [Fact]
    public void LittleEndianReadsBackItsAddress()
    {
        byte[] bytes = pm.CreatePointerLittleEndian(0x9A3C, 2);
        Assert.Equal(new byte[] { 0x3C, 0x9A }, bytes);
        pm.ReadLittleEndian(bytes, out long address);
        Assert.Equal(0x9A3C, address);
    }

    [Fact]
    public void LittleEndianAddressTooLargeIsError()
    {
        Assert.Throws<Exception>(() => pm.CreatePointerLittleEndian(0x10000, 2));
    }

    [Fact]
    public void BigEndianReadsHighestFirst()
    {
        pm.ReadBigEndian(new byte[] { 0x9A, 0x3C }, out long address);
        Assert.Equal(0x9A3C, address);
    }

    [Fact]
    public void CustomFormatReadsBackItsAddress()
    {
        // Plain hex entries are fixed bytes. As the expected bytes show, (B0) receives the
        // address's low byte and (B1) its high byte.
        string[] format = { "A9", "(B0)", "85", "0A", "A9", "(B1)" };
        byte[] bytes = pm.CreateAddressCustomFormat(0x9A3C, format);
        Assert.Equal(new byte[] { 0xA9, 0x3C, 0x85, 0x0A, 0xA9, 0x9A }, bytes);
        pm.GetAddressCustomFormat(bytes, format, out long address);
        Assert.Equal(0x9A3C, address);
    }

    [Fact]
    public void CustomFormatDifferentFixedByteIsError()
    {
        string[] format = { "A9", "(B0)", "85", "0A", "A9", "(B1)" };
        // These bytes match the format except the fourth, which is 0B where the format fixes 0A,
        // so reading must fail.
        byte[] bytes = { 0xA9, 0x3C, 0x85, 0x0B, 0xA9, 0x9A };
        Assert.Throws<Exception>(() => pm.GetAddressCustomFormat(bytes, format, out _));
    }

    // The same bytes AA 3C D5 read as the plain and the trans layout.
    [Theory]
    [InlineData(0x5553C, 22, false, 0xAA3CD5)]
    [InlineData(0x15553C, 6, true, 0xAA3CD5)]
    public void MetalSladerNesReadsBackAddressAndLength(long address, int length, bool isTrans, long pointer)
    {
        Assert.Equal(pointer, pm.CreateAddressMetalSladerNES(address, length, isTrans));
        pm.GetAddressMetalSladerNES(ThreeBytes(pointer), out long readAddress, out long readLength, isTrans);
        Assert.Equal(address, readAddress);
        Assert.Equal(length, readLength);
    }

    /// <summary>
    /// These values are rejected: a plain address of 0x80000, a trans address of 0x200000, and a
    /// trans length of 8.
    /// </summary>
    [Theory]
    [InlineData(0x80000, 0, false)]
    [InlineData(0x200000, 0, true)]
    [InlineData(0, 8, true)]
    public void MetalSladerNesValueTooLargeIsError(long address, int length, bool isTrans)
    {
        Assert.Throws<Exception>(() => pm.CreateAddressMetalSladerNES(address, length, isTrans));
    }

    [Theory]
    [InlineData(0x21843E, 0, 0x043E04)]
    [InlineData(0x2FFFFF, 31, 0xFFFFFF)]
    public void MetalSladerSnesReadsBackAddressAndLength(long address, int length, long pointer)
    {
        // In the second row, address 0x2FFFFF with length 31 sets every bit of the packed value.
        Assert.Equal(pointer, pm.CreateAddressMetalSladerSNES(address, length));
        pm.GetAddressMetalSladerSNES(ThreeBytes(pointer), out long readAddress, out long readLength);
        Assert.Equal(address, readAddress);
        Assert.Equal(length, readLength);
    }

    [Theory]
    [InlineData(0x308000)]
    [InlineData(0x207FFF)]
    public void MetalSladerSnesAddressOutsideItsBanksIsError(long address)
    {
        Assert.Throws<Exception>(() => pm.CreateAddressMetalSladerSNES(address, 0));
    }

    [Fact]
    public void MoonPrincessTransGivesBankedAddress()
    {
        // 0x1C123 is 7 × 0x4000 + 0x123, and the expected bytes are 0x8123 little-endian followed
        // by 7 as a two-byte value.
        Assert.Equal(new byte[] { 0x23, 0x81, 0x07, 0x00 }, pm.CreateAddressMoonPrincessTrans(0x1C123));
    }
}

/// <summary>
/// The SNES address conversions, both ways.
/// </summary>
public class SnesAddressTests
{
    /// <summary>
    /// Matches the out-parameter signature of the conversion methods so that their method groups
    /// can be stored in the tuple below.
    /// </summary>
    private delegate int Conversion(int address, out bool isValid);

    /// <summary>
    /// Any value not listed, including ExHiROM, falls to the last arm.
    /// </summary>
    private static (Conversion SnesToPc, Conversion PcToSnes) Get(AddressConversion conversion) => conversion switch
    {
        AddressConversion.LoROM1 => (AddressLoROM1.SnesToPc, AddressLoROM1.PcToSnes),
        AddressConversion.LoROM2 => (AddressLoROM2.SnesToPc, AddressLoROM2.PcToSnes),
        AddressConversion.HiROM => (AddressHiRom.SnesToPc, AddressHiRom.PcToSnes),
        AddressConversion.ExLoROM => (AddressExLoROM.SnesToPc, AddressExLoROM.PcToSnes),
        _ => (AddressExHiROM.SnesToPc, AddressExHiROM.PcToSnes),
    };

    /// <summary>
    /// In LoROM1 a PC address maps to the upper half of a bank: 0x10843E is 0x21 × 0x8000 + 0x43E,
    /// giving bank 0x21 and offset 0x8000 + 0x43E = 0x843E. LoROM2 gives the same address in bank
    /// 0xA1, and HiROM adds 0xC00000.
    /// </summary>
    [Theory]
    [InlineData(AddressConversion.LoROM1, 0x10843E, 0x21843E)]
    [InlineData(AddressConversion.LoROM1, 0x3F8000, 0xFF8000)]
    [InlineData(AddressConversion.LoROM2, 0x10843E, 0xA1843E)]
    [InlineData(AddressConversion.HiROM, 0x012345, 0xC12345)]
    [InlineData(AddressConversion.ExLoROM, 0x10843E, 0xA1843E)]
    [InlineData(AddressConversion.ExLoROM, 0x50843E, 0x21843E)]
    [InlineData(AddressConversion.ExHiROM, 0x012345, 0xC12345)]
    [InlineData(AddressConversion.ExHiROM, 0x412345, 0x412345)]
    public void ConvertsBothWays(AddressConversion conversion, int pc, int snes)
    {
        // Both directions must agree, and both must report the address as valid.
        Assert.Equal(snes, Get(conversion).PcToSnes(pc, out bool pcValid));
        Assert.True(pcValid);
        Assert.Equal(pc, Get(conversion).SnesToPc(snes, out bool snesValid));
        Assert.True(snesValid);
    }

    // Mirror banks that SnesToPc takes but PcToSnes never gives.
    [Theory]
    [InlineData(AddressConversion.LoROM1, 0xA1843E, 0x10843E)]
    [InlineData(AddressConversion.HiROM, 0x018000, 0x018000)]
    [InlineData(AddressConversion.HiROM, 0x412345, 0x012345)]
    [InlineData(AddressConversion.ExHiROM, 0x818000, 0x018000)]
    [InlineData(AddressConversion.ExHiROM, 0x018000, 0x418000)]
    public void SnesToPcTakesMirrors(AddressConversion conversion, int snes, int pc)
    {
        Assert.Equal(pc, Get(conversion).SnesToPc(snes, out bool isValid));
        Assert.True(isValid);
    }

    [Theory]
    [InlineData(AddressConversion.LoROM1, 0x7E8000)]
    [InlineData(AddressConversion.LoROM1, 0x217FFF)]
    [InlineData(AddressConversion.HiROM, 0x7F0000)]
    [InlineData(AddressConversion.HiROM, 0x017FFF)]
    [InlineData(AddressConversion.ExHiROM, 0x3E8000)]
    [InlineData(AddressConversion.ExHiROM, -1)]
    public void SnesWithoutPcIsInvalid(AddressConversion conversion, int snes)
    {
        // Only the flag is checked; the returned address is ignored.
        Get(conversion).SnesToPc(snes, out bool isValid);
        Assert.False(isValid);
    }

    [Theory]
    [InlineData(AddressConversion.LoROM1, 0x400000)]
    [InlineData(AddressConversion.HiROM, -1)]
    [InlineData(AddressConversion.ExLoROM, 0x7F0000)]
    [InlineData(AddressConversion.ExHiROM, 0x7E0000)]
    public void PcWithoutSnesIsInvalid(AddressConversion conversion, int pc)
    {
        Get(conversion).PcToSnes(pc, out bool isValid);
        Assert.False(isValid);
    }
}
