using System.Windows;
using System.Windows.Controls;

namespace DraveRia
{
    /// <summary>
    ///   circleborder.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CircleBorder : UserControl
    {
        /// <summary>
        /// Round border control. All its layout comes from the XAML.
        /// </summary>
        public CircleBorder()
        {
            this.InitializeComponent();
        }
    }
}
