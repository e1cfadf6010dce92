namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// The WORD hardware scan code of KEYBDINPUT.wScan; None (0) when the key is given by wVk.
    /// </summary>
    public enum ScanCodeShort : ushort
    {
        None = 0,
    }
}
