using System;

/// <summary>
/// LoROM with the ROM in banks 00-7D. Banks 7E and 7F are RAM, so pc from 0x3F0000 goes to
/// banks FE-FF. For example, pc 0x10843E is 0x21843E.
/// </summary>
public static class AddressLoROM1
{
    /// <summary>
    /// Any bank but 7E-7F, at 0x8000 and above.
    /// </summary>
    public static int SnesToPc(int address, out bool isValid)
    {
        int bank = address >> 16;
        isValid = address >= 0 && address <= 0xFFFFFF && bank != 0x7E && bank != 0x7F && (address & 0x8000) != 0;
        return isValid ? (bank & 0x7F) << 15 | address & 0x7FFF : -1;
    }

    public static int PcToSnes(int address, out bool isValid)
    {
        isValid = address >= 0 && address < 0x400000;
        if (!isValid)
        {
            return -1;
        }
        int bank = address >> 15;
        if (bank >= 0x7E)
        {
            bank |= 0x80;
        }
        return bank << 16 | 0x8000 | address & 0x7FFF;
    }
}

/// <summary>
/// LoROM with the ROM in banks 80-FF.
/// </summary>
public static class AddressLoROM2
{
    public static int SnesToPc(int address, out bool isValid)
    {
        return AddressLoROM1.SnesToPc(address, out isValid);
    }

    public static int PcToSnes(int address, out bool isValid)
    {
        int snes = AddressLoROM1.PcToSnes(address, out isValid);
        return isValid ? snes | 0x800000 : -1;
    }
}

/// <summary>
/// HiROM with the ROM in banks C0-FF, so pc 0x12345 is 0xC12345.
/// </summary>
public static class AddressHiRom
{
    /// <summary>
    /// Banks C0-FF and 40-7D whole, and banks 00-3F and 80-BF at 0x8000 and above.
    /// </summary>
    public static int SnesToPc(int address, out bool isValid)
    {
        int bank = address >> 16;
        isValid = address >= 0 && address <= 0xFFFFFF && bank != 0x7E && bank != 0x7F
            && ((bank & 0x40) != 0 || (address & 0x8000) != 0);
        return isValid ? address & 0x3FFFFF : -1;
    }

    public static int PcToSnes(int address, out bool isValid)
    {
        isValid = address >= 0 && address < 0x400000;
        return isValid ? 0xC00000 | address : -1;
    }
}

/// <summary>
/// pc below 0x400000 is LoROM in banks 80-FF; pc from 0x400000 to 0x7EFFFF is LoROM in banks
/// 00-7D.
/// </summary>
public static class AddressExLoROM
{
    public static int SnesToPc(int address, out bool isValid)
    {
        int pc = AddressLoROM1.SnesToPc(address, out isValid);
        if (isValid && address < 0x800000)
        {
            pc += 0x400000;
        }
        return pc;
    }

    public static int PcToSnes(int address, out bool isValid)
    {
        if (address >= 0x400000 && address < 0x7F0000)
        {
            return AddressLoROM1.PcToSnes(address - 0x400000, out isValid);
        }
        return AddressLoROM2.PcToSnes(address, out isValid);
    }
}

/// <summary>
/// pc below 0x400000 is banks C0-FF; pc from 0x400000 to 0x7DFFFF is banks 40-7D, the same
/// number. Banks 80-BF and 00-3D at 0x8000 and above mirror them.
/// </summary>
public static class AddressExHiROM
{
    public static int SnesToPc(int address, out bool isValid)
    {
        int bank = address >> 16;
        isValid = address >= 0 && address <= 0xFFFFFF
            && (bank >= 0xC0 || (bank >= 0x40 && bank < 0x7E)
                || ((address & 0x8000) != 0 && (bank >= 0x80 || bank < 0x3E)));
        if (!isValid)
        {
            return -1;
        }
        return bank >= 0x80 ? address & 0x3FFFFF : (address & 0x3FFFFF) + 0x400000;
    }

    public static int PcToSnes(int address, out bool isValid)
    {
        isValid = address >= 0 && address < 0x7E0000;
        if (!isValid)
        {
            return -1;
        }
        return address < 0x400000 ? 0xC00000 | address : address;
    }
}
