/*
 * Holds a value, display text and tag for one picker choice. ToString returns Text, so a control
 * that shows items by their string form displays Text.
 */
namespace Titan.Models
{
    public class PickerItem
    {
        public string Value { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
        public string Tag { get; set; } = string.Empty;

        public PickerItem(string value = "", string text = "", string tag = "")
        {
            this.Value = value;
            this.Text = text;
            this.Tag = tag;
        }

        public override string ToString()
        {
            return this.Text;
        }
    }
}
