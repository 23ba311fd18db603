// Stand-in for the MicaWPF package: the window base class the program's windows derive from.
// It draws no Mica backdrop; the program colours each window itself (MoreUtilities.SetWindowColors).
using System.Windows;

namespace MicaWPF.Controls
{
    public class MicaWindow : Window
    {
    }
}
