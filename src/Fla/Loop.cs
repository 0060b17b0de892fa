namespace Fla
{
    /// <summary>
    /// How a nested symbol's timeline runs against its parent's: wrapped, once, or held on firstFrame.
    /// </summary>
    public enum Loop
    {
        Loop,
        PlayOne,
        SingleFrame
    }
}
