namespace NSSModel
{
    /// <summary>
    /// The kind of change NSSServer.JoinersChanged reports, passed as its int State.
    /// </summary>
    public enum JoinerList
    {
        kJoinerList_Joined = 0,
        kJoinerList_Leaved
    }
}
