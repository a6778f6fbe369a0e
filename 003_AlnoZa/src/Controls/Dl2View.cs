using System.Windows.Forms;

namespace AlnoZa.Controls
{
    /// <summary>The host's download list.</summary>
    public class Dl2View : ListView
    {
    }
}
