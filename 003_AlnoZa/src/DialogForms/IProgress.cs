using System.Drawing;

namespace AlnoZa.DialogForms
{
    public enum ProgressColorKind { Info, Normal, Warning }

    public enum ProgressDisplayMode { SubProgressMode, ShowReadyAndCancel }

    /// <summary>A line of the progress window's log.</summary>
    public class ProcessingString
    {
        public ProcessingString(string text, Color color, bool bold = false)
        {
            Text = text;
            Color = color;
            Bold = bold;
        }

        public string Text { get; private set; }
        public Color Color { get; private set; }
        public bool Bold { get; private set; }
    }

    /// <summary>What a worker reports to: progress bars and a log of lines.</summary>
    public interface IProgress
    {
        /// <summary>True once the window is shown and can take reports.</summary>
        bool Ready { get; }
        ProgressDisplayMode DisplayMode { get; set; }
        /// <summary>The current step's progress, in percent.</summary>
        void SetProgress(double percent);
        void SetTotalProgress(double percent);
        void AddProcessString(ProcessingString line, bool replaceLast);
        void AddProcessString(string text);
        Color GetColor(ProgressColorKind kind);
        void RemoveLastProcessString();
        void HideAndClear();
    }
}
