namespace AsteriskCallManager
{
    /// <summary>
    /// Why the user pauses their queues.
    /// </summary>
    public enum QueuePauseReason
    {
        Break,
        Lunch,
        Meeting,
        Training,
        Other
    }
}
