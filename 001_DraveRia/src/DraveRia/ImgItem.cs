/*
 * Bundles an image, a name, a data-type tag, an untyped payload and an ImageButton into one item.
 * The constructor only copies its arguments into settable properties and checks nothing.
 */
using NSSModel;
using System.Windows.Controls;

namespace DraveRia
{
    public class ImgItem
    {
        public ImgItem(Image icon, string name, Utility.eDataType type, object value, ImageButton img)
        {
            ImgIcon = icon;
            ItemName = name;
            ItemType = type;
            ItemData = value;
            ImgButton = img;
        }

        public Image ImgIcon { get; set; }
        public string ItemName { get; set; }
        public Utility.eDataType ItemType { get; set; }
        public object ItemData { get; set; }
        public ImageButton ImgButton { get; set; }

    }

}
