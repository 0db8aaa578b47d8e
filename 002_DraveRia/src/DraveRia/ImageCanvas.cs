using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DraveRia
{
    /// <summary>
    /// Implements an image as a dependency property. This property can be set by a binding. It is rendered in the OnRender method. 
    /// </summary>
    public class ImageCanvas : Canvas
    {
        public static readonly DependencyProperty CanvasImageSourceProperty = DependencyProperty.Register("CanvasImageSource", typeof(ImageSource), typeof(ImageCanvas), new FrameworkPropertyMetadata(null));
        private BitmapImage m_CurrentBmp = null;

        /// <summary>
        /// Gets or sets the CanvasImageSource.
        /// </summary>
        public ImageSource CanvasImageSource
        {
            get { return (ImageSource)GetValue(CanvasImageSourceProperty); }
            set { SetValue(CanvasImageSourceProperty, value); }
        }

        /// <summary>
        /// Initializes a new instance of the ImageCanvas class.
        /// </summary>
        public ImageCanvas()
        {
            
        }

        /// <summary>
        /// Loads the placeholder icon so OnRender has a bitmap before any stream arrives.
        /// </summary>
        public bool Init()
        {
            m_CurrentBmp = new BitmapImage();
            m_CurrentBmp.BeginInit();
            m_CurrentBmp.UriSource = new Uri(InitWindow.UiFolder + "AppDownload_Icon.png", UriKind.Absolute);
            m_CurrentBmp.EndInit();

            return true;
        }

        public void Render(ref System.IO.MemoryStream stream)
        {
            // A fresh bitmap each call; an initialized BitmapImage cannot be reinitialized.
            m_CurrentBmp = new BitmapImage();
            if (stream != null)
            {
                try
                {
                    m_CurrentBmp.BeginInit();
                    m_CurrentBmp.StreamSource = stream;
                    // OnLoad decodes the whole stream now, so the caller may reuse or dispose the
                    // stream after this returns.
                    m_CurrentBmp.CacheOption = BitmapCacheOption.OnLoad;
                    m_CurrentBmp.EndInit();
                    // Frozen so the bitmap can be used from other threads and is not tied to the
                    // stream.
                    m_CurrentBmp.Freeze();
                }
                catch (Exception) { m_CurrentBmp = null; }
            }
            else
            {
                m_CurrentBmp.BeginInit();
                m_CurrentBmp.UriSource = new Uri(InitWindow.UiFolder + "AppDownload_Icon.png", UriKind.Absolute);
                m_CurrentBmp.EndInit();
            }
            this.InvalidateVisual();


            return;
        }
        /// <summary>
        /// Renders the image when the framework calls this method. 
        /// This method draws the current bitmap if one is set, otherwise the CanvasImageSource, with DrawingContext.DrawImage.
        /// </summary>
        /// <param name="dc">The drawing that contains the DrawingContext.DrawImage method.</param>
        protected override void OnRender(DrawingContext dc)
        {
            if (m_CurrentBmp != null)
            {
                // Stretched to the full control size with no aspect-ratio preservation.
                dc.DrawImage(m_CurrentBmp, new Rect(this.RenderSize));
            }
            else
            {
                // DrawImage accepts a null source and draws nothing.
                dc.DrawImage(CanvasImageSource, new Rect(this.RenderSize));
            }
            base.OnRender(dc);
        }
    }
}
