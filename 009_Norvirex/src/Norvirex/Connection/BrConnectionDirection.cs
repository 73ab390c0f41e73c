namespace Norvirex.Connection
{
    /// <summary>
    /// Which direction of a connection to shut down.
    /// </summary>
    public enum BrConnectionDirection
    {
        Receive,
        Send,
        Both,
    }
}
