/*
 * A progress window that workers drive through IProgress: a step bar, an optional total bar and a
 * list of coloured log lines with optional icons. Each method that touches a control goes through
 * OnUi, which uses Invoke when called from another thread, so a background caller waits until the
 * change has been made. The constructor wires Cancel to the creator's stop handler and the Ready
 * button to Close, and sets Ready on the first Shown. DisplayMode chooses whether the total bar or
 * the Ready button is visible.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AlnoZa.Utils;

namespace AlnoZa.DialogForms
{
    /// <summary>
    /// The progress window: a step bar, a total bar and a log of lines. A worker reports to it from
    /// its background thread, so every report is carried out on the window's thread. Cancel calls
    /// the stop handler; in ShowReadyAndCancel mode a Ready button closes the window.
    /// </summary>
    public class FormProgress : Form, IProgress
    {
        /// <summary>
        /// Run by the Cancel button. The window does not close itself on cancel, so the handler
        /// decides what happens next.
        /// </summary>
        public delegate void StopProgressHandler();

        /// <summary>
        /// Each value is an index into the list's small image list: OK is 0, the information icon
        /// added first, and Error is 1.
        /// </summary>
        public enum CommonIcons { OK, Error }

        private readonly Form owner;
        private readonly ProgressBar progressBar = new ProgressBar { Dock = DockStyle.Top };
        private readonly ProgressBar totalBar = new ProgressBar { Dock = DockStyle.Top };
        /// <summary>
        /// Details view is needed for the single column and the small images; the header is hidden.
        /// </summary>
        private readonly ListView lines = new ListView { Dock = DockStyle.Fill, View = View.Details, HeaderStyle = ColumnHeaderStyle.None };
        private readonly Button btnReady = new Button { Text = "Ready", Visible = false };
        private ProgressDisplayMode displayMode;
        /// <summary>
        /// Kept apart from Text so that SetProgress can rebuild the caption without stacking
        /// percentages.
        /// </summary>
        private string title;

        public FormProgress(StopProgressHandler stopHandler, Form owner, ILogWriter log)
        {
            this.owner = owner;
            // Ready stays false until the Shown handler at the end of the constructor runs.
            Text = title = "";
            ClientSize = new Size(480, 300);
            StartPosition = FormStartPosition.CenterParent;
            lines.Columns.Add("", 455);
            lines.SmallImageList = new ImageList();
            lines.SmallImageList.Images.Add(SystemIcons.Information.ToBitmap());
            lines.SmallImageList.Images.Add(SystemIcons.Error.ToBitmap());
            var btnCancel = new Button { Text = "Cancel" };
            btnCancel.Click += delegate
            {
                log.Debug("Progress cancelled");
                stopHandler();
            };
            btnReady.Click += delegate { Close(); };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 35 };
            buttons.Controls.AddRange(new Control[] { btnCancel, btnReady });
            // Docking starts with the last control in the collection, so the buttons take the
            // bottom, progressBar takes the top, totalBar sits below it and the list fills what
            // remains.
            Controls.AddRange(new Control[] { lines, totalBar, progressBar, buttons });
            // Workers can test Ready before they report.
            Shown += delegate { Ready = true; };
        }

        public bool ShowProgressInCaption { get; set; }

        public bool Ready { get; private set; }

        public ProgressDisplayMode DisplayMode
        {
            get { return displayMode; }
            // The mode is stored at once, and the visibility is then applied on the window's
            // thread: SubProgressMode shows the total bar and hides Ready, and ShowReadyAndCancel
            // does the reverse.
            set
            {
                displayMode = value;
                OnUi(() =>
                {
                    totalBar.Visible = value == ProgressDisplayMode.SubProgressMode;
                    btnReady.Visible = value == ProgressDisplayMode.ShowReadyAndCancel;
                });
            }
        }

        /// <summary>Shows the window with the text as its caption, modal or not.</summary>
        public void ShowProgressForm(string text, bool modal)
        {
            // title is saved before showing so that later caption updates keep it.
            Text = title = text;
            // ShowDialog blocks until the window closes, while Show returns at once.
            if (modal)
                ShowDialog(owner);
            else
                Show(owner);
        }

        public void SetProgress(double percent)
        {
            OnUi(() =>
            {
                progressBar.Value = BarValue(percent);
                // For example, 42.6 with title "Convert" gives the caption "43% - Convert".
                if (ShowProgressInCaption)
                    Text = string.Format("{0:0}% - {1}", percent, title);
            });
        }

        public void SetTotalProgress(double percent)
        {
            OnUi(() => totalBar.Value = BarValue(percent));
        }

        private static int BarValue(double percent)
        {
            // Clamps to 0..100 and then truncates: 99.9 gives 99, -5 gives 0 and 150 gives 100.
            return (int)Math.Max(0, Math.Min(100, percent));
        }

        public void AddProcessString(ProcessingString line, bool replaceLast)
        {
            // Removing first lets a repeated status line update in place; on an empty list nothing
            // is removed.
            if (replaceLast)
                RemoveLastProcessString();
            AddLine(line.Text, line.Color, line.Bold, -1);
        }

        public void AddProcessString(string text)
        {
            // Icon -1 means the line shows no image.
            AddLine(text, GetColor(ProgressColorKind.Normal), false, -1);
        }

        public void AddProcessString(string text, CommonIcons icon, Color color)
        {
            AddLine(text, color, false, (int)icon);
        }

        private void AddLine(string text, Color color, bool bold, int icon)
        {
            OnUi(() =>
            {
                var item = new ListViewItem(text, icon) { ForeColor = color };
                // Each bold line gets its own Font built from the list's font.
                if (bold)
                    item.Font = new Font(lines.Font, FontStyle.Bold);
                lines.Items.Add(item);
            });
        }

        public Color GetColor(ProgressColorKind kind)
        {
            // Info is SteelBlue, Warning is Firebrick, and any other kind, Normal included, uses
            // the window text colour.
            return kind == ProgressColorKind.Info ? Color.SteelBlue : kind == ProgressColorKind.Warning ? Color.Firebrick : SystemColors.WindowText;
        }

        public void RemoveLastProcessString()
        {
            OnUi(() =>
            {
                if (lines.Items.Count > 0)
                    lines.Items.RemoveAt(lines.Items.Count - 1);
            });
        }

        public void HideAndClear()
        {
            OnUi(() =>
            {
                // The window is only hidden, so the same object can be shown again with an empty
                // log.
                Hide();
                lines.Items.Clear();
            });
        }

        private void OnUi(Action action)
        {
            if (InvokeRequired)
                Invoke(action);
            else
                action();
        }
    }
}
