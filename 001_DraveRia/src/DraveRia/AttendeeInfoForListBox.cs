using NSSModel;

namespace DraveRia
{
    /// <summary>
    /// One entry of the overlay's attendee list. The item template binds JoinerName; the
    /// previewer is created and released by the overlay.
    /// </summary>
    public class AttendeeInfoForListBox
    {
        public NSSHostJoiner Joiner { get; set; }
        public string JoinerName { get; set; }
        public JoinerPreviewer JoinerPreviewer { get; set; }
    }
}
