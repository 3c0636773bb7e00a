using System;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
using com.zalrenex.Windows.Forms;
using Xunit;

namespace Avelour.Tests
{
    // TextBoxHelper: validation and normalisation of a field's text by its TextType.
    public class TextBoxHelperTests
    {
        private static TextBoxHelper helper(TextType type)
        {
            TextBoxHelper h = new TextBoxHelper(new TextBox());
            h.TextType = type;
            return h;
        }

        [Fact]
        public void IntegerFieldRoundsTheNumber()
        {
            TextBoxHelper h = helper(TextType.Integer);
            h.Text = "2.6";
            Assert.Equal("3", h.Text);
        }

        [Fact]
        public void TimeFieldPadsHoursAndMinutes()
        {
            TextBoxHelper h = helper(TextType.Time);
            h.Text = "9:5";
            Assert.Equal("09:05", h.Text);
        }

        [Fact]
        public void IpFieldDropsLeadingZeros()
        {
            TextBoxHelper h = helper(TextType.IP);
            h.Text = "192.168.001.010";
            Assert.Equal("192.168.1.10", h.Text);
        }

        [Fact]
        public void BadNumberKeepsTheOldValue()
        {
            TextBoxHelper h = helper(TextType.Decimal);
            h.Text = "12.5";
            h.Text = "abc";
            Assert.Equal("12.5", h.Text);
        }

        [Fact]
        public void PastingTextIntoASignedNumberKeepsTheOldValue()
        {
            foreach (TextType type in new[] { TextType.Integer, TextType.Decimal })
            {
                TextBoxHelper h = helper(type);
                h.Text = "12";
                Clipboard.SetText("abc");
                Message paste = Message.Create(IntPtr.Zero, TextBoxHelper.WM_PASTE, IntPtr.Zero, IntPtr.Zero);
                Assert.True(h.WndProc(ref paste));
                Assert.Equal("12", h.Text);
            }
        }

        [Fact]
        public void FormatOnValidatingReadsTheInvariantTextUnderACommaCulture()
        {
            CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                TextBoxHelper h = helper(TextType.Decimal);
                h.FormatOnValidating = "0.00";
                h.Text = "1.5";
                h.OnValidating(new System.ComponentModel.CancelEventArgs());
                Assert.Equal("1.50", h.Text);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void EmptyNumberStaysEmptyWhenAllowed()
        {
            TextBoxHelper h = helper(TextType.Integer);
            h.AllowEmpty = true;
            h.Text = "";
            h.OnValidating(new System.ComponentModel.CancelEventArgs());
            Assert.Equal("", h.Text);
        }

        [Fact]
        public void EmptyNumberBecomesZeroWhenNotAllowed()
        {
            TextBoxHelper h = helper(TextType.Integer);
            h.AllowEmpty = false;
            h.Control.Text = "";
            h.OnValidating(new System.ComponentModel.CancelEventArgs());
            Assert.Equal("0", h.Text);
        }
    }

    // LookupComboBox: typing finds the item starting with the typed text.
    public class LookupComboBoxTests
    {
        private class TypedCombo : LookupComboBox
        {
            public void type(char c)
            {
                KeyPressEventArgs e = new KeyPressEventArgs(c);
                OnKeyPress(e);
            }
        }

        [Fact]
        public void TypingSelectsTheItemFoundByLookup()
        {
            using (Form f = new Form())
            {
                TypedCombo c = new TypedCombo();
                c.WriteValueOnItemChanged = true;
                c.Items.AddRange(new object[] { "apple", "banana", "blueberry" });
                f.Controls.Add(c);
                IntPtr unused = c.Handle;
                c.type('b');
                c.type('l');
                Assert.Equal(2, c.SelectedIndex);
                Assert.Equal("blueberry", c.Text);
            }
        }
    }

    // Localizer: a control gets the translation of its resource id.
    public class LocalizerTests
    {
        private class Translations : ResourceManager
        {
            public override string GetString(string name, CultureInfo culture)
            {
                return name == "Base_Refresh" ? "Rafraichir" : null;
            }
        }

        [Fact]
        public void ControlTextComesFromItsResourceId()
        {
            Button b = new Button();
            b.Text = "Refresh";
            Localizer.Localizer localizer = new Localizer.Localizer();
            localizer.SetResourceID(b, "Base_Refresh");
            localizer.ResourceManager = new Translations();
            Assert.Equal("Rafraichir", b.Text);
        }
    }
}
