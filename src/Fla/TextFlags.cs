/*
 * Combinable bit flags for text layout: vertical printing, newline handling, wrapping.
 */
namespace Fla
{
    [System.Flags]
    public enum TextFlags
    {
        PrintVertical = 1,
        DoNotTruncateNewLines = 2,
        AutomaticLineBreak = 4
    }
}
