using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms.Controls
{
    /// <summary>
    /// Control policé pour les titres dans les Formlayout 
    /// </summary>
    public class LabelName : Label
    {
        public LabelName(string text) : this()
        {
            Text = text;
        }

        public LabelName()
        {
            // 9 px top margin pushes the title text down from the top of its layout row.
            Margin = new Padding(0, 9, 0, 0);
            Padding = new Padding(0, 0, 0, 0);
            AutoSize = true;
        }
    }
}
