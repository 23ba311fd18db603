using System.Windows;

namespace FenleZa
{
    /// <summary>
    /// Opens MainWindow through StartupUri. The program ends only through the tray's Exit item,
    /// never because a window closed.
    /// </summary>
    public partial class App : Application
    {
    }
}
