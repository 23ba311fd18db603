// Stand-in for the ModernWpfUI package: a dialog with a title, content, a primary and a close
// button. Placed in a window's XAML it stays collapsed until ShowAsync and is then shown over that
// window; created in code with no parent it is shown in a small window of its own.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ModernWpf.Controls
{
    public enum ContentDialogButton
    {
        None,
        Primary,
        Close
    }

    public class ContentDialogButtonClickEventArgs : EventArgs
    {
    }

    [TemplatePart(Name = "PART_PrimaryButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_CloseButton", Type = typeof(Button))]
    public class ContentDialog : ContentControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(object), typeof(ContentDialog));
        public static readonly DependencyProperty PrimaryButtonTextProperty =
            DependencyProperty.Register(nameof(PrimaryButtonText), typeof(string), typeof(ContentDialog));
        public static readonly DependencyProperty CloseButtonTextProperty =
            DependencyProperty.Register(nameof(CloseButtonText), typeof(string), typeof(ContentDialog));
        public static readonly DependencyProperty DefaultButtonProperty =
            DependencyProperty.Register(nameof(DefaultButton), typeof(ContentDialogButton), typeof(ContentDialog));
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(nameof(CornerRadius), typeof(CornerRadius), typeof(ContentDialog));

        private Button PrimaryButton;
        private Button CloseButton;
        private Window HostWindow;
        private TaskCompletionSource<bool> Shown;

        static ContentDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ContentDialog), new FrameworkPropertyMetadata(typeof(ContentDialog)));
        }

        public ContentDialog()
        {
            Visibility = Visibility.Collapsed;
        }

        public object Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string PrimaryButtonText { get => (string)GetValue(PrimaryButtonTextProperty); set => SetValue(PrimaryButtonTextProperty, value); }
        public string CloseButtonText { get => (string)GetValue(CloseButtonTextProperty); set => SetValue(CloseButtonTextProperty, value); }
        public ContentDialogButton DefaultButton { get => (ContentDialogButton)GetValue(DefaultButtonProperty); set => SetValue(DefaultButtonProperty, value); }
        public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }

        /// <summary>
        /// The window a dialog created in code is centred on; one shown before that window waits
        /// until the window has been rendered.
        /// </summary>
        public Window Owner { get; set; }

        public event TypedEventHandler<ContentDialog, ContentDialogButtonClickEventArgs> PrimaryButtonClick;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (PrimaryButton != null) PrimaryButton.Click -= PrimaryButton_Click;
            if (CloseButton != null) CloseButton.Click -= CloseButton_Click;
            PrimaryButton = GetTemplateChild("PART_PrimaryButton") as Button;
            CloseButton = GetTemplateChild("PART_CloseButton") as Button;
            if (PrimaryButton != null) PrimaryButton.Click += PrimaryButton_Click;
            if (CloseButton != null) CloseButton.Click += CloseButton_Click;
            UpdateButtons();
        }

        /// <summary>
        /// Shows the dialog; the task completes when a button is pressed or Hide is called.
        /// </summary>
        public Task ShowAsync()
        {
            if (Shown == null || Shown.Task.IsCompleted)
            {
                Shown = new TaskCompletionSource<bool>();
            }
            if (Parent == null && HostWindow == null && Owner != null && !Owner.IsVisible)
            {
                // The owner is not shown yet: the dialog opens over it once it has been rendered.
                EventHandler rendered = null;
                rendered = (sender, e) =>
                {
                    Owner.ContentRendered -= rendered;
                    ShowAsync();
                };
                Owner.ContentRendered += rendered;
                return Shown.Task;
            }
            Foreground = ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Dark ? Brushes.White : Brushes.Black;
            UpdateButtons();
            Visibility = Visibility.Visible;
            if (Parent == null && HostWindow == null)
            {
                HostWindow = new Window
                {
                    Content = this,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Background = Brushes.Transparent,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
                if (Owner != null && Owner.IsVisible)
                {
                    HostWindow.Owner = Owner;
                    HostWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                HostWindow.Closed += (sender, e) =>
                {
                    HostWindow.Content = null;
                    HostWindow = null;
                    Shown.TrySetResult(true);
                };
                HostWindow.Show();
            }
            else if (Parent is Panel)
            {
                Panel.SetZIndex(this, int.MaxValue);
            }
            return Shown.Task;
        }

        public void Hide()
        {
            Visibility = Visibility.Collapsed;
            HostWindow?.Close();
            Shown?.TrySetResult(true);
        }

        private void UpdateButtons()
        {
            if (PrimaryButton == null || CloseButton == null) return;
            PrimaryButton.Visibility = string.IsNullOrEmpty(PrimaryButtonText) ? Visibility.Collapsed : Visibility.Visible;
            CloseButton.Visibility = string.IsNullOrEmpty(CloseButtonText) ? Visibility.Collapsed : Visibility.Visible;
            PrimaryButton.IsDefault = DefaultButton == ContentDialogButton.Primary;
            CloseButton.IsDefault = DefaultButton == ContentDialogButton.Close;
        }

        private void PrimaryButton_Click(object sender, RoutedEventArgs e)
        {
            PrimaryButtonClick?.Invoke(this, new ContentDialogButtonClickEventArgs());
            Hide();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }
    }
}
