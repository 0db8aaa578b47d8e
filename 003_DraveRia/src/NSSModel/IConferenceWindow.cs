namespace NSSModel
{
    // conference control mode will use this window to instead original black-screen.
    public interface IConferenceWindow
    {
        /// <summary>
        /// Show and Hide report success as a boolean.
        /// </summary>
        bool Show();
        bool Hide();
        bool isActive { get; }
    }
}
