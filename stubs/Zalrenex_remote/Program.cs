// Stand-in for Zalrenex_remote.exe, the after-sales remote control program (an outside program that cannot be had): a window saying what it is.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zalrenex_remote
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Form form = new Form { Text = "Zalrenex remote control", ClientSize = new Size(460, 130), StartPosition = FormStartPosition.CenterScreen };
            Label label = new Label
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(12),
                Text = "After-sales remote control.\n\nThis is a stand-in for the after-sales service's remote control program, "
                    + "which is not part of this installation: no connection is opened and nobody can take control of this computer.",
            };
            Button close = new Button { Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            form.Controls.Add(label);
            form.Controls.Add(close);
            form.AcceptButton = close;
            Application.Run(form);
        }
    }
}
