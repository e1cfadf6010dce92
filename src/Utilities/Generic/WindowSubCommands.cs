/*
 * Names the Windows system-command values; SCF_ISSECURE is a flag bit, not a command.
 */
namespace Lorsalia.Utilities.Generic
{
    public enum WindowSubCommands : uint
    {
        SC_CLOSE = 0xF060,
        SC_CONTEXTHELP = 0xF180,
        SC_DEFAULT = 0xF160,
        SC_HOTKEY = 0xF150,
        SC_HSCROLL = 0xF080,
        SCF_ISSECURE = 0x0001,
        SC_KEYMENU = 0xF100,
        SC_MAXIMIZE = 0xF030,
        SC_MINIMIZE = 0xF020,
        SC_MONITORPOWER = 0xF170
    }
}
