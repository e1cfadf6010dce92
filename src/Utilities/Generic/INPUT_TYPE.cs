namespace Lorsalia.Utilities.Generic
{
  public enum INPUT_TYPE : uint
    {
    /// <summary>
    /// The event is a mouse event. Use the mi structure of the union.
    /// </summary>
    INPUT_MOUSE = 0x00000000,

    /// <summary>
    /// The event is a keyboard event. Use the ki structure of the union.
    /// </summary>
    INPUT_KEYBOARD = 0x00000001,

    /// <summary>
    /// The event is a hardware event. Use the hi structure of the union.
    /// </summary>
    INPUT_HARDWARE = 0x00000002,
    }
}
