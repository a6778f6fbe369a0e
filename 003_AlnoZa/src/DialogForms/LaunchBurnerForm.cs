/*
 * A fixed-size dialog with three radio buttons and OK/Cancel, through which the caller sets and
 * reads the chosen action as Index. MessageBoxEx passes straight through to MessageBox.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace AlnoZa.DialogForms
{
    /// <summary>Asks what follows a finished DVD: Index 0 plays it, 1 burns it, 2 does nothing.</summary>
    public class LaunchBurnerForm : Form
    {
        private readonly RadioButton[] choices;

        public LaunchBurnerForm()
        {
            Text = "After the DVD is created";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 150);
            // The order of these texts fixes what each Index means; each button sits 25 px below
            // the one before it, at 15, 40 and 65.
            choices = new[] { "Play the DVD", "Burn the DVD", "Do nothing" }
                .Select((text, i) => new RadioButton { Text = text, AutoSize = true, Location = new Point(15, 15 + 25 * i) })
                .ToArray();
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(130, 110) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(210, 110) };
            // Enter closes with OK and Escape closes with Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(choices);
            Controls.AddRange(new Control[] { ok, cancel });
        }

        public int Index
        {
            // Returns -1 when no choice is checked, which is the case at start unless Index was
            // set.
            get { return Array.FindIndex(choices, choice => choice.Checked); }
            // Radio buttons that share a container uncheck one another; a value outside 0..2
            // throws.
            set { choices[value].Checked = true; }
        }
    }

    public static class MessageBoxEx
    {
        public static DialogResult Show(IWin32Window owner, string text)
        {
            return MessageBox.Show(owner, text);
        }
    }
}
