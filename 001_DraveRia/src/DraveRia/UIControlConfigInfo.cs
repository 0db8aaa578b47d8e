using System.Windows;

namespace DraveRia
{
    /// <summary>
    /// Pairs a control with the section of a layout file (CTCConfigReader) that styles it. The
    /// graph path, when set, is relative to the UI folder and becomes the source of an Image.
    /// </summary>
    public class UIControlConfigInfo
    {
        public UIControlConfigInfo(string sectionName, FrameworkElement control)
            : this(sectionName, control, null)
        {
        }

        public UIControlConfigInfo(string sectionName, FrameworkElement control, string normalGraphPath)
        {
            SectionName = sectionName;
            Control = control;
            NormalGraphPath = normalGraphPath;
        }

        public string SectionName { get; set; }
        public FrameworkElement Control { get; set; }
        public string NormalGraphPath { get; set; }
    }
}
