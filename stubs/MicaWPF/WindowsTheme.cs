// Stand-in for the MicaWPF package: the light and dark themes a window is coloured for.
namespace MicaWPF
{
    public enum WindowsTheme
    {
        Light,
        Dark
    }
}
