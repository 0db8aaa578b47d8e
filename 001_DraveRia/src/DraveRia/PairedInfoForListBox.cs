namespace DraveRia
{
    /// <summary>
    /// One paired device in the settings window's paired device list.
    /// </summary>
    public class PairedInfoForListBox
    {
        public string PairedName { get; set; }
        public string PairedIP { get; set; }
    }
}
