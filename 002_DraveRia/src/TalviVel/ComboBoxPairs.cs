/*
 * Pairs display text with an arbitrary object value, and both are stored exactly as passed and can
 * be reassigned later.
 */
namespace TalviVel
{
    public class ComboBoxPairs
    {
        public string ItemText
        {
            get;
            set;
        }

        public object ItemValue
        {
            get;
            set;
        }

        public ComboBoxPairs(string sItemText, object nItemValue)
        {
            this.ItemText = sItemText;
            this.ItemValue = nItemValue;
        }
    }
}
