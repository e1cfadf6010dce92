/*
 * Custom service command codes; CheckDbAccess uses 128, the lowest value Windows accepts for a
 * custom service command.
 */
namespace Lorsalia.CloudConnect.Utilities
{
    public enum BlServiceCustomCommands
    {
        CheckDbAccess = 128,
    }
}
