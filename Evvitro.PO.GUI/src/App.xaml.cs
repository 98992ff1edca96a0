using System.Windows;

namespace Evvitro.PO.GUI
{
    /// <summary>
    /// Start of the program: it opens Login. Each screen shows the next one and closes itself, and
    /// the program ends when the last window closes.
    /// </summary>
    public partial class App : Application
    {
    }
}
