using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace FenleZa.Views
{
    /// <summary>
    /// The content of MainWindow's "Follow our socials!" dialog: links that open in the browser.
    /// </summary>
    public partial class SocialsUserControl : UserControl
    {
        public SocialsUserControl()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
