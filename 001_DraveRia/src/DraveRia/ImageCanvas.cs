/*
 * Draws one bitmap stretched over the whole canvas. Init or Render sets the bitmap, and Render
 * then invalidates the visual so WPF calls OnRender. OnRender draws that bitmap, or the
 * CanvasImageSource property when the bitmap is null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System;


namespace DraveRia
{
    public class ImageCanvas : Canvas
    {
        public static readonly DependencyProperty CanvasImageSourceProperty =
                               DependencyProperty.Register(
                                   "CanvasImageSource",
                                   typeof(ImageSource),
                                   typeof(ImageCanvas),
                                   new FrameworkPropertyMetadata(null));

        public ImageSource CanvasImageSource
        {
            get { return (ImageSource)GetValue(CanvasImageSourceProperty); }
            set { SetValue(CanvasImageSourceProperty, value); }
        }

        /// <summary>
        /// Bitmap that OnRender draws. It is null only after a stream fails to decode, which makes
        /// OnRender fall back to CanvasImageSource.
        /// </summary>
        private BitmapImage m_CurrentBmp;

        public ImageCanvas() { }

        public bool Init()
        {
            m_CurrentBmp = new BitmapImage();
            m_CurrentBmp.BeginInit();
            m_CurrentBmp.UriSource = new Uri(InitWindow.UiFolder + "AppDownload_Icon.png", UriKind.Absolute);
            m_CurrentBmp.EndInit();
            return true;
        }

        /// <summary>
        /// A null stream shows the default icon from InitWindow.UiFolder instead.
        /// </summary>
        public void Render(ref System.IO.MemoryStream stream)
        {
            m_CurrentBmp = new BitmapImage();
            if (stream != null)
            {
                try
                {
                    m_CurrentBmp.BeginInit();
                    m_CurrentBmp.StreamSource = stream;
                    // OnLoad decodes the whole stream during EndInit, so the bitmap no longer
                    // reads from the stream afterwards.
                    m_CurrentBmp.CacheOption = BitmapCacheOption.OnLoad;
                    m_CurrentBmp.EndInit();
                    // Freezing makes the bitmap read-only, which also lets other threads use it.
                    m_CurrentBmp.Freeze();
                }
                catch (Exception)
                {
                    m_CurrentBmp = null;
                }
            }
            else
            {
                m_CurrentBmp.BeginInit();
                m_CurrentBmp.UriSource = new Uri(InitWindow.UiFolder + "AppDownload_Icon.png", UriKind.Absolute);
                m_CurrentBmp.EndInit();
            }
            // Queues a new OnRender pass that draws the bitmap just set.
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (m_CurrentBmp != null)
            {
                // The image is scaled to fill RenderSize, ignoring its own aspect ratio.
                dc.DrawImage(m_CurrentBmp, new Rect(RenderSize));
            }
            else
            {
                dc.DrawImage(CanvasImageSource, new Rect(RenderSize));
            }

            base.OnRender(dc);
        }
    }
}
