namespace NSSModel
{
    /// <summary>
    /// Values of NSSService.ConferenceControlMode, as SetConferenceControlMode takes them.
    /// </summary>
    public static class NSSConferenceControlMode
    {
        /// <summary>
        /// Basic mode: every sender mirrors freely.
        /// </summary>
        public const int MODE_FREE_CONTROL = 0;
        /// <summary>
        /// A sender became the conference admin and controls who presents.
        /// </summary>
        public const int MODE_AUTO_CONTROL = 1;
        /// <summary>
        /// The host is the admin (moderator mode) and picks presenters from the attendee list.
        /// </summary>
        public const int MODE_GRID_CONTROL = 2;
    }
}
