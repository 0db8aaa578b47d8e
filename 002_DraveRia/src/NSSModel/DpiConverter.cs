using System.Windows;

namespace NSSModel
{
    /// <summary>
    /// Converts between WPF units and device pixels for a window's screen.
    /// </summary>
    public static class DpiConverter
    {
        /// <summary>
        /// Device pixels per WPF unit, e.g. 1.5 at 144 DPI. The factors are left as they are while
        /// the window has no presentation source, that is before it is first shown.
        /// </summary>
        public static void GetDpiFactor(Window w, ref double xFactor, ref double yFactor)
        {
            PresentationSource source = PresentationSource.FromVisual(w);
            if (source != null)
            {
                xFactor = source.CompositionTarget.TransformToDevice.M11;
                yFactor = source.CompositionTarget.TransformToDevice.M22;
            }
        }

        /// <summary>
        /// The primary screen size in device pixels. Width and height are left as they are when
        /// the window gives no DPI factor.
        /// </summary>
        public static void GetNativePrimaryScreenSize(Window w, ref double width, ref double height)
        {
            double xFactor = 0;
            double yFactor = 0;
            GetDpiFactor(w, ref xFactor, ref yFactor);
            if (xFactor != 0 && yFactor != 0)
            {
                width = SystemParameters.PrimaryScreenWidth * xFactor;
                height = SystemParameters.PrimaryScreenHeight * yFactor;
            }
        }
    }
}
