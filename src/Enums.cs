/// <summary>
/// Named choices for pointer formats, address mapping, text decoding, line breaking and script
/// columns.
/// </summary>
public static class Enums
{
    public enum AutoLineBreak { None, MetalSladerGlory, TokimekiMiho, TokimekiMihoMessage, MoonPrincess }
    /// <summary>
    /// Keys each script entry's text lists, and the Scripts settings hold one on/off flag per
    /// value.
    /// </summary>
    public enum ScriptTypes { Original, New, Comment, Proof, Bytes, Menu }
    public enum RenderType { Dictionary, NoDictionaryMetalSladerNameCard, KaettekitaMarioBrothersNagatanienWorldIntermission, MarioPicrossSNES, TensaiBakabon }
    public enum AddressConversion { None, LoROM1, LoROM2, HiROM, ExLoROM, ExHiROM }
    public enum PointerType
    {
        None, LittleEndian, BigEndian, ThreeByteMetalSladerDXPrimary, ThreeByteMetalSladerDXPrimaryNoLength, ThreeByteMetalSladerNESPrimary,
        ThreeByteMetalSladerNESPrimaryNoLength, ThreeByteMetalSladerNESTransPrimaryNoLength, Custom, MoonPrincessTrans
    }
    public enum E_DataType { NoDataTpye, IntAddress, ByteArray }
    public enum PointerGrouping { Normal, Single, SingleEntryFixedSize }
    public enum DialogueReadType { HasDelimiter, HasLengthVar, MarioPicrossSNES, TensaiBakabon }
    /// <summary>
    /// Decoding always tries control codes first, then Dictionary, ChrDictionary and CHR in that
    /// order when listed; encoding looks only at Dictionary.
    /// </summary>
    public enum DictionaryTables { Null, ControlCode, Dictionary, ChrDictionary, CHR }
}
