/*
 * Runs a WPF desktop widget that shows an application's icon and name and starts that application,
 * configured from an ini file chosen by the widget ID. The constructor loads the file through
 * InitializeWidget. If the file's Type is not 3, the matching widget window opens at the stored
 * position and this one closes; otherwise size, visibility, launch path, icon, fonts and colours
 * are applied. One shared storyboard animates the icon border and name text: enter and mouse up
 * grow them, a press shrinks them, and leaving returns them to the baselines captured at setup.
 * Dragging and SetPosition write the position back to the same file, and on Loaded the window gets
 * the tool-window style through user32 interop.
 */
using BeSharp;
using FenleZa.Utility;
using FenleZa.Utility.Windows;
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using Utilities = FenleZa.Utility.MoreUtilities;

namespace FenleZa.Widgets
{
    public partial class AppShortcutWidget : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by MouseLeave, so the Completed handler can tell a finished leave animation
        /// from a hover or press one.
        /// </summary>
        private bool MouseLeft;
        /// <summary>
        /// Last window visibility applied from the settings; InitializeWidget compares the newly
        /// read value against it before overwriting it.
        /// </summary>
        private Visibility WidgetVisibility;
        /// <summary>
        /// Last name-text visibility applied from the settings, compared and then overwritten in
        /// InitializeWidget the same way as WidgetVisibility.
        /// </summary>
        private Visibility ShortcutNameVisibility;
        /// <summary>
        /// Last icon visibility applied from the settings, handled in InitializeWidget like the
        /// other two visibility fields.
        /// </summary>
        private Visibility AppIconVisibility;
        /// <summary>
        /// %APPDATA% with a trailing backslash. The settings live in
        /// FenleZa\Widgets\widget_&lt;ID&gt;.ini beneath it.
        /// </summary>
        private string AppDataURL = Environment.GetEnvironmentVariable("appdata") + @"\",
                       ApplicationURL;
        /// <summary>
        /// Baselines captured at the end of InitializeWidget. Hover targets add a fifteenth, a
        /// press subtracts a twelfth, and leaving returns to them; while they are still zero, every
        /// animation target is zero.
        /// </summary>
        private double DefaultIconSize, DefaultFontSize;
        /// <summary>
        /// Shared by the enter, leave, press and mouse-up handlers. Each one clears its children,
        /// adds three fresh animations and calls Begin.
        /// </summary>
        Storyboard ButtonAnimationStoryboard = new Storyboard();
        /// <summary>
        /// True lets a left press drag the window and save its position. False makes a left press
        /// on the shortcut launch the application instead.
        /// </summary>
        private bool CanMove = true;

        /// <summary>
        /// Forms the settings file name widget_&lt;ID&gt;.ini and is passed on unchanged to any
        /// other widget window this one opens in its place.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// ID is stored before InitializeWidget because the settings path is built from it.
        /// InitializeComponent runs first because InitializeWidget writes to the named XAML
        /// elements.
        /// </summary>
        public AppShortcutWidget(string ID)
        {
            // Binding expressions in the XAML resolve against the window itself.
            DataContext = this;
            this.ID = ID;
            InitializeComponent();
            InitializeWidget();
            // Aliased edge mode is applied to the icon brush, so its edges render without
            // anti-aliasing.
            RenderOptions.SetEdgeMode(ShortcutImage, EdgeMode.Aliased);
            // Hooked once here; because the storyboard object is reused, this handler fires after
            // every animation the widget plays.
            ButtonAnimationStoryboard.Completed += HoverAnimationStoryboard_Completed;
        }

        /// <summary>
        /// The storyboard is shared, so this runs after every hover, press and leave animation.
        /// Only after the leave animation are the Width, Height and FontSize animations removed.
        /// That lets the sizes read from the settings file apply again instead of the held end
        /// value.
        /// </summary>
        private void HoverAnimationStoryboard_Completed(object sender, EventArgs e){
            // The children are dropped so the next handler starts from an empty storyboard,
            // although the values they reached stay held on the elements.
            ButtonAnimationStoryboard.Children.Clear();
            if (MouseLeft){
                // Passing null removes the held animation, so Width falls back to its local value
                // from the settings instead of the last animated value.
                ShortcutImageBorder.BeginAnimation(WidthProperty, null);
                ShortcutImageBorder.BeginAnimation(HeightProperty, null);
                AppShortcutNameTextBlock.BeginAnimation(TextBlock.FontSizeProperty, null);
            }
            // Reset after every completion, so a later hover or press completion does not clear
            // the held sizes.
            MouseLeft = false;
        }

        /// <summary>
        /// Reads the widget's settings file and either hands this ID to another widget type or
        /// configures this window. The whole body sits in a catch that ignores every exception, so
        /// a parse error stops setup at that step. Every setting applied before it stays, and every
        /// setting after it keeps its XAML default.
        /// </summary>
        public void InitializeWidget()
        {
            try
            {
                // No settings file means there is nothing to show, so the window closes right
                // away.
                if (File.Exists(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini") == false)
                {
                    this.Close();
                }
                else
                {
                    IniFile widgetIni = new IniFile(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                    // Type selects the widget class. Any value other than 3 opens the matching
                    // window at the stored Left and Top and then closes this one. A value outside
                    // 0 to 5 opens nothing and still closes this window.
                    if (Convert.ToInt32(widgetIni.Read("Type", "Main")) != 3)
                    {
                        switch (Convert.ToInt32(widgetIni.Read("Type", "Main")))
                        {
                            case 0:
                                new TimeWidget(ID)
                                {
                                    Left = Convert.ToDouble(widgetIni.Read("Left", "Main")),
                                    Top = Convert.ToDouble(widgetIni.Read("Top", "Main"))
                                }.Show();
                                break;
                            case 1:
                                new DateWidget(ID)
                                {
                                    Left = Convert.ToDouble(widgetIni.Read("Left", "Main")),
                                    Top = Convert.ToDouble(widgetIni.Read("Top", "Main"))
                                }.Show();
                                break;
                            case 2:
                                new PhotosWidget(ID)
                                {
                                    Left = Convert.ToDouble(widgetIni.Read("Left", "Main")),
                                    Top = Convert.ToDouble(widgetIni.Read("Top", "Main"))
                                }.Show();
                                break;
                            case 3:
                                new AppShortcutWidget(ID)
                                {
                                    Left = Convert.ToDouble(widgetIni.Read("Left", "Main")),
                                    Top = Convert.ToDouble(widgetIni.Read("Top", "Main"))
                                }.Show();
                                break;
                            case 4:
                                new FinancesWidget(ID)
                                {
                                    Left = Convert.ToDouble(widgetIni.Read("Left", "Main")),
                                    Top = Convert.ToDouble(widgetIni.Read("Top", "Main"))
                                }.Show();
                                break;
                            case 5:
                                new WeatherWidget(ID)
                                {
                                    Left = Convert.ToDouble(widgetIni.Read("Left", "Main")),
                                    Top = Convert.ToDouble(widgetIni.Read("Top", "Main"))
                                }.Show();
                                break;
                        }
                        // Runs after whichever case was taken, so this window never stays open for
                        // a Type other than 3.
                        this.Close();
                    }
                    else
                    {
                        // bool.Parse accepts "true" or "True" in any casing. A missing key counts
                        // as movable, and any other text throws, ending setup through the outer
                        // catch.
                        CanMove = bool.Parse(widgetIni.KeyExists("CanMove", "Main") ? widgetIni.Read("CanMove", "Main") : "true");
                        // The key is compared against "True" exactly; a missing key counts as
                        // visible.
                        var isVisible = widgetIni.KeyExists("Visible", "Main") ? widgetIni.Read("Visible", "Main") == "True" ? Visibility.Visible : Visibility.Hidden : Visibility.Visible;
                        if (isVisible != this.WidgetVisibility)
                        {
                            // When the stored visibility differs from the last applied one, the
                            // window is hidden and shown once before the final value is set below.
                            this.Visibility = Visibility.Hidden;
                            this.Visibility = Visibility.Visible;
                        }
                        this.WidgetVisibility = widgetIni.KeyExists("Visible", "Main") ? bool.Parse(widgetIni.Read("Visible", "Main")) ? Visibility.Visible : Visibility.Hidden : Visibility.Visible;

                        this.Visibility = this.WidgetVisibility;
                        // A missing key gives 300, and a stored 0 is also turned into 300 on the
                        // next line. For example, Width=0 yields a window 300 wide.
                        int width = MoreUtilities.GetNumberFromIni("Width", "Main", 300, widgetIni);
                        this.Width = width == 0 ? 300 : width;
                        int height = MoreUtilities.GetNumberFromIni("Height", "Main", 150, widgetIni);
                        this.Height = height == 0 ? 150 : height;
                        // A movable widget keeps the arrow cursor. A fixed one shows a hand,
                        // because there a left press launches the application.
                        bool moveable = bool.Parse(widgetIni.KeyExists("CanMove", "Main") ? widgetIni.Read("CanMove", "Main") : "true");
                        if (moveable)
                        {
                            BackgroundBorder.Cursor = Cursors.Arrow;
                        }
                        else
                        {
                            BackgroundBorder.Cursor = Cursors.Hand;
                        }
                        // Missing AlwaysTop defaults to "false", so the window is not topmost
                        // unless the file says so.
                        Topmost = bool.Parse(widgetIni.KeyExists("AlwaysTop", "Main") ? widgetIni.Read("AlwaysTop", "Main") : "false");
                        bool unclickable = bool.Parse(widgetIni.KeyExists("Unclickable", "Main") ? widgetIni.Read("Unclickable", "Main") : "false");
                        if (unclickable)
                        {
                            // The handle is read through the dispatcher because during
                            // construction the window has no handle yet. The queued action runs
                            // after the current call returns, including a Show that follows
                            // construction, as in the switch above.
                            this.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                Win32.MakeTransparent(new WindowInteropHelper(this).Handle);
                            }));
                        }
                        else
                        {
                            // The same deferral applies to the normal case, so the Unclickable
                            // setting always picks exactly one of the two Win32 calls.
                            this.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                Win32.MakeNormal(new WindowInteropHelper(this).Handle);
                            }));
                        }
                        // The launch path used by both click handlers; a missing key leaves it
                        // empty, and an empty path makes launching fail into the error window.
                        ApplicationURL = widgetIni.KeyExists("AppURL", "Preferences") ? widgetIni.Read("AppURL", "Preferences") : "";
                        bool HasCustomIcon = bool.Parse(widgetIni.KeyExists("CustomAppIcon", "Preferences") ? widgetIni.Read("CustomAppIcon", "Preferences") : "false");
                        // A custom icon is used only when CustomAppIcon is true and its file
                        // exists. If the flag is true but the file is missing, the application's
                        // own icon is not used either, and the image stays as declared in XAML.
                        if (HasCustomIcon)
                        {
                            string CustomIconURL = widgetIni.KeyExists("CustomAppIconURL", "Preferences") ? widgetIni.Read("CustomAppIconURL", "Preferences") : "";
                            if (CustomIconURL != "" && File.Exists(CustomIconURL))
                            {
                                ShortcutImage.ImageSource = new BitmapImage(new Uri(CustomIconURL));
                            }
                        }
                        else if (ApplicationURL != "" && File.Exists(ApplicationURL))
                        {
                            // Without a custom icon, the icon associated with the application's
                            // file is extracted and converted into a WPF image source.
                            ShortcutImage.ImageSource = Utilities.IconToImageSource(System.Drawing.Icon.ExtractAssociatedIcon(ApplicationURL));
                        }
                        AppShortcutNameTextBlock.Text = widgetIni.KeyExists("AppName", "Preferences") ? widgetIni.Read("AppName", "Preferences") : "Application";
                        // Width and height both come from AppIconSize, so the icon border is
                        // always square, 70 by 70 when the key is absent.
                        ShortcutImageBorder.Width = MoreUtilities.GetNumberFromIni("AppIconSize", "Preferences", 70, widgetIni);
                        ShortcutImageBorder.Height = MoreUtilities.GetNumberFromIni("AppIconSize", "Preferences", 70, widgetIni);
                        // Name text visibility defaults to Visible; a hidden name is Collapsed, so
                        // it gives up its layout space to the icon.
                        var isShown = widgetIni.KeyExists("ShortcutNameVisible", "Preferences") ? widgetIni.Read("ShortcutNameVisible", "Preferences") == "True" ? Visibility.Visible : Visibility.Collapsed : Visibility.Visible;
                        // These assignments go to plain fields, so the Collapsed then Visible pair
                        // only changes the stored value before the final assignment below.
                        if (isShown != this.ShortcutNameVisibility)
                        {
                            this.ShortcutNameVisibility = Visibility.Collapsed;
                            this.ShortcutNameVisibility = Visibility.Visible;
                        }
                        this.ShortcutNameVisibility = widgetIni.KeyExists("ShortcutNameVisible", "Preferences") ? bool.Parse(widgetIni.Read("ShortcutNameVisible", "Preferences")) ? Visibility.Visible : Visibility.Collapsed : Visibility.Visible;

                        AppShortcutNameTextBlock.Visibility = this.ShortcutNameVisibility;
                        // Icon visibility follows the same pattern as the name: Collapsed when the
                        // setting is false, Visible when it is absent.
                        var isIconShown = widgetIni.KeyExists("AppIconVisible", "Preferences") ? widgetIni.Read("AppIconVisible", "Preferences") == "True" ? Visibility.Visible : Visibility.Collapsed : Visibility.Visible;
                        if (isIconShown != this.AppIconVisibility)
                        {
                            this.AppIconVisibility = Visibility.Collapsed;
                            this.AppIconVisibility = Visibility.Visible;
                        }
                        this.AppIconVisibility = widgetIni.KeyExists("AppIconVisible", "Preferences") ? bool.Parse(widgetIni.Read("AppIconVisible", "Preferences")) ? Visibility.Visible : Visibility.Collapsed : Visibility.Visible;

                        ShortcutImageBorder.Visibility = this.AppIconVisibility;
                        // The icon baseline is taken after the settings size is applied. With the
                        // default of 70, hover grows the icon to 70 + 70/15 ≈ 74.67 and a press
                        // shrinks it to 70 − 70/12 ≈ 64.17.
                        DefaultIconSize = ShortcutImageBorder.Width;
                        int nameFontSize = MoreUtilities.GetNumberFromIni("AppShortcutNameFontSize", "Appearance", 48, widgetIni);
                        // A stored 0 falls back to 45, while a missing key goes through
                        // GetNumberFromIni with 48 as its default.
                        AppShortcutNameTextBlock.FontSize = nameFontSize == 0 ? 45 : nameFontSize;
                        // A stored colour string is parsed by ColorConverter, which throws on text
                        // it cannot parse and so ends setup. Without the key, the background is
                        // black at alpha 120 out of 255.
                        BackgroundBorder.Background = widgetIni.KeyExists("Background", "Appearance") ?
                                                      new SolidColorBrush((Color)ColorConverter.ConvertFromString(
                                                                          widgetIni.Read("Background",
                                                                                         "Appearance"))) :
                                                      new SolidColorBrush(Color.FromArgb(120, 0, 0, 0));
                        // The icon corners come from IconCornerRadius with 0 as the default,
                        // giving square corners unless the file sets a radius.
                        ShortcutImageBorder.CornerRadius = new CornerRadius(
                            Utilities.GetNumberFromIni("IconCornerRadius", "Appearance",
                                                       0, 0, widgetIni)
                        );
                        // The name text is opaque white unless AppShortcutNameForeground holds a
                        // colour string.
                        AppShortcutNameTextBlock.Foreground = widgetIni.KeyExists("AppShortcutNameForeground", "Appearance") ?
                                                          new SolidColorBrush((Color)ColorConverter.ConvertFromString(
                                                                              widgetIni.Read("AppShortcutNameForeground",
                                                                                             "Appearance"))) :
                                                          new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                        AppShortcutNameTextBlock.FontFamily = new FontFamily(
                            widgetIni.KeyExists("AppShortcutNameFont", "Appearance") ?
                            widgetIni.Read("AppShortcutNameFont", "Appearance") :
                            "Segoe UI Variable Display");
                        // The background's corner radius defaults to 25, read through the same
                        // GetNumberFromIni overload as the icon radius.
                        BackgroundBorder.CornerRadius = new CornerRadius(
                            Utilities.GetNumberFromIni("CornerRadius", "Appearance", 25, 0, widgetIni)
                        );
                        // Style and weight names are turned into WPF values by the utility
                        // helpers, with "Normal" used when a key is absent.
                        AppShortcutNameTextBlock.FontStyle = Utilities.GetFontStyle(
                            widgetIni.KeyExists("AppShortcutNameFontStyle", "Appearance") ?
                            widgetIni.Read("AppShortcutNameFontStyle", "Appearance") : "Normal"
                        );
                        AppShortcutNameTextBlock.FontWeight = Utilities.GetFontWeight(
                            widgetIni.KeyExists("AppShortcutNameFontWeight", "Appearance") ?
                            widgetIni.Read("AppShortcutNameFontWeight", "Appearance") : "Normal"
                        );
                        // Taken last, after the font size is final. With a size of 48, hover
                        // animates to 48 + 3.2 = 51.2, and a press animates to 48 − 4 = 44.
                        DefaultFontSize = AppShortcutNameTextBlock.FontSize;
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Only a movable widget drags. DragMove returns once the button is released, so the Left
        /// and Top written afterwards are the final dropped position.
        /// </summary>
        private void AppShortcutWidgetWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed && CanMove)
            {
                this.DragMove();

                // The position goes to the same Main keys that InitializeWidget reads, so the
                // widget reopens where it was dropped.
                IniFile widgetIni = new IniFile(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                widgetIni.Write("Left", AppShortcutWidgetWindow.Left.ToString(), "Main");
                widgetIni.Write("Top", AppShortcutWidgetWindow.Top.ToString(), "Main");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling member's name, so callers can raise
        /// PropertyChanged without passing a string.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void AppShortcutWidgetWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// The press handler works only for a fixed widget, because on a movable one the same left
        /// press starts a drag. It starts the shrink animation first and then launches the
        /// application, so the feedback plays while the process starts.
        /// </summary>
        private void ShortcutClicked(object sender, MouseButtonEventArgs e)
        {
            if (!CanMove && e.LeftButton == MouseButtonState.Pressed)
            {
                try
                {
                    // Any running hover animation is replaced. From reads the current animated
                    // Width, so the shrink starts where the last animation left off.
                    ButtonAnimationStoryboard.Children.Clear();

                    DoubleAnimation widthAnimation = new DoubleAnimation();
                    widthAnimation.From = ShortcutImageBorder.Width;
                    widthAnimation.To = DefaultIconSize - DefaultIconSize / 12;
                    widthAnimation.AccelerationRatio = 0.3;
                    widthAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.1d));
                    ButtonAnimationStoryboard.Children.Add(widthAnimation);
                    Storyboard.SetTarget(widthAnimation, ShortcutImageBorder);
                    Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(WidthProperty));

                    DoubleAnimation heightAnimation = new DoubleAnimation();
                    heightAnimation.From = ShortcutImageBorder.Height;
                    heightAnimation.To = DefaultIconSize - DefaultIconSize / 12;
                    heightAnimation.AccelerationRatio = 0.3;
                    heightAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.1d));
                    ButtonAnimationStoryboard.Children.Add(heightAnimation);
                    Storyboard.SetTarget(heightAnimation, ShortcutImageBorder);
                    Storyboard.SetTargetProperty(heightAnimation, new PropertyPath(HeightProperty));

                    DoubleAnimation fontAnimation = new DoubleAnimation();
                    fontAnimation.From = AppShortcutNameTextBlock.FontSize;
                    fontAnimation.To = DefaultFontSize - DefaultFontSize / 12;
                    fontAnimation.AccelerationRatio = 0.3;
                    fontAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.1d));
                    ButtonAnimationStoryboard.Children.Add(fontAnimation);
                    Storyboard.SetTarget(fontAnimation, AppShortcutNameTextBlock);
                    Storyboard.SetTargetProperty(fontAnimation, new PropertyPath(TextBlock.FontSizeProperty));
                    ButtonAnimationStoryboard.Begin();
                    // Any exception from launching, for example from an empty or invalid path, is
                    // caught below and its message is shown in an error window.
                    Process.Start(ApplicationURL);
                }
                catch (Exception ex)
                {
                    ModernErrorWindow errorWindow = new ModernErrorWindow();
                    errorWindow.ShowErrorWindow(ex.Message);
                }
            }
        }

        /// <summary>
        /// Launches the application with no animation and no check on CanMove, using the same error
        /// window on failure.
        /// </summary>
        private void ShortcutClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(ApplicationURL);
            }
            catch (Exception ex)
            {
                ModernErrorWindow errorWindow = new ModernErrorWindow();
                errorWindow.ShowErrorWindow(ex.Message);
            }
        }

        /// <summary>
        /// After a press, the icon and text grow back to the hover size rather than the baseline,
        /// since the pointer is still over the widget.
        /// </summary>
        private void BackgroundBorder_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ButtonAnimationStoryboard.Children.Clear();

            DoubleAnimation widthAnimation = new DoubleAnimation();
            widthAnimation.From = ShortcutImageBorder.Width;
            widthAnimation.To = DefaultIconSize + DefaultIconSize / 15;
            widthAnimation.AccelerationRatio = 0.3;
            widthAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.1d));
            ButtonAnimationStoryboard.Children.Add(widthAnimation);
            Storyboard.SetTarget(widthAnimation, ShortcutImageBorder);
            Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(WidthProperty));

            DoubleAnimation heightAnimation = new DoubleAnimation();
            heightAnimation.From = ShortcutImageBorder.Height;
            heightAnimation.To = DefaultIconSize + DefaultIconSize / 15;
            heightAnimation.AccelerationRatio = 0.3;
            heightAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.1d));
            ButtonAnimationStoryboard.Children.Add(heightAnimation);
            Storyboard.SetTarget(heightAnimation, ShortcutImageBorder);
            Storyboard.SetTargetProperty(heightAnimation, new PropertyPath(HeightProperty));

            DoubleAnimation fontAnimation = new DoubleAnimation();
            fontAnimation.From = AppShortcutNameTextBlock.FontSize;
            fontAnimation.To = DefaultFontSize + DefaultFontSize / 15;
            fontAnimation.AccelerationRatio = 0.3;
            fontAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.1d));
            ButtonAnimationStoryboard.Children.Add(fontAnimation);
            Storyboard.SetTarget(fontAnimation, AppShortcutNameTextBlock);
            Storyboard.SetTargetProperty(fontAnimation, new PropertyPath(TextBlock.FontSizeProperty));
            ButtonAnimationStoryboard.Begin();

        }

        /// <summary>
        /// Grows the icon and name by a fifteenth over 0.1 s. The icon animations use a higher
        /// acceleration ratio (0.5) than the text (0.3).
        /// </summary>
        private void AppShortcutWidgetWindow_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ButtonAnimationStoryboard.Children.Clear(); 
            // A leave animation cut short by this one never completes, so its mark is cleared here.
            MouseLeft = false;

            DoubleAnimation widthAnimation = new DoubleAnimation();
            widthAnimation.From = ShortcutImageBorder.Width;
            widthAnimation.To = DefaultIconSize + DefaultIconSize / 15;
            widthAnimation.AccelerationRatio = 0.5;
            widthAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.1d));
            ButtonAnimationStoryboard.Children.Add(widthAnimation);
            Storyboard.SetTarget(widthAnimation, ShortcutImageBorder);
            Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(WidthProperty));

            DoubleAnimation heightAnimation = new DoubleAnimation();
            heightAnimation.From = ShortcutImageBorder.Height;
            heightAnimation.To = DefaultIconSize + DefaultIconSize / 15;
            heightAnimation.AccelerationRatio = 0.5;
            heightAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.1d));
            ButtonAnimationStoryboard.Children.Add(heightAnimation);
            Storyboard.SetTarget(heightAnimation, ShortcutImageBorder);
            Storyboard.SetTargetProperty(heightAnimation, new PropertyPath(HeightProperty));

            DoubleAnimation fontAnimation = new DoubleAnimation();
            fontAnimation.From = AppShortcutNameTextBlock.FontSize;
            fontAnimation.To = DefaultFontSize + DefaultFontSize / 15;
            fontAnimation.AccelerationRatio = 0.3;
            fontAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.1d));
            ButtonAnimationStoryboard.Children.Add(fontAnimation);
            Storyboard.SetTarget(fontAnimation, AppShortcutNameTextBlock);
            Storyboard.SetTargetProperty(fontAnimation, new PropertyPath(TextBlock.FontSizeProperty));
            ButtonAnimationStoryboard.Begin();
        }

        /// <summary>
        /// Returns the icon and name to the baselines from the settings. The Completed handler then
        /// removes these held animations so the local values apply again.
        /// </summary>
        private void AppShortcutWidgetWindow_MouseLeave(object sender, MouseEventArgs e)
        {
            ButtonAnimationStoryboard.Children.Clear();

            DoubleAnimation widthAnimation = new DoubleAnimation();
            widthAnimation.From = ShortcutImageBorder.Width;
            widthAnimation.To = DefaultIconSize;
            widthAnimation.AccelerationRatio = 0.5;
            widthAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.1d));
            ButtonAnimationStoryboard.Children.Add(widthAnimation);
            Storyboard.SetTarget(widthAnimation, ShortcutImageBorder);
            Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(WidthProperty));

            DoubleAnimation heightAnimation = new DoubleAnimation();
            heightAnimation.From = ShortcutImageBorder.Height;
            heightAnimation.To = DefaultIconSize;
            heightAnimation.AccelerationRatio = 0.5;
            heightAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.1d));
            ButtonAnimationStoryboard.Children.Add(heightAnimation);
            Storyboard.SetTarget(heightAnimation, ShortcutImageBorder);
            Storyboard.SetTargetProperty(heightAnimation, new PropertyPath(HeightProperty));

            DoubleAnimation fontAnimation = new DoubleAnimation();
            fontAnimation.From = AppShortcutNameTextBlock.FontSize;
            fontAnimation.To = DefaultFontSize;
            fontAnimation.AccelerationRatio = 0.3;
            fontAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.1d));
            ButtonAnimationStoryboard.Children.Add(fontAnimation);
            Storyboard.SetTarget(fontAnimation, AppShortcutNameTextBlock);
            Storyboard.SetTargetProperty(fontAnimation, new PropertyPath(TextBlock.FontSizeProperty));
            // Setting this marks the next completion as the leave animation. The Completed handler
            // resets it after any animation finishes, and MouseEnter when the pointer comes back.
            MouseLeft = true;
            ButtonAnimationStoryboard.Begin();
        }

        /// <summary>
        /// Moves the window to the given screen coordinates and saves them under the same keys used
        /// by dragging, so the new place survives a reload.
        /// </summary>
        public void SetPosition(int x, int y)
        {
            this.Left = x;
            this.Top = y;

            IniFile widgetIni = new IniFile(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
            widgetIni.Write("Left", AppShortcutWidgetWindow.Left.ToString(), "Main");
            widgetIni.Write("Top", AppShortcutWidgetWindow.Top.ToString(), "Main");
        }


        private void AppShortcutWidgetWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var windowHelper = new WindowInteropHelper(this);
            // GWL_EXSTYLE is read, WS_EX_TOOLWINDOW is OR-ed in and the result is
            // written back. A tool window is left out of the Alt+Tab switcher. This runs on Loaded
            // because the window handle does not exist before then.
            var exstyle = (int)GetWindowLong(windowHelper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE);
            // OR-ing keeps every other extended style bit already set on the window.
            exstyle |= (int)ExtendedWindowStyles.WS_EX_TOOLWINDOW;
            SetWindowLong(windowHelper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE, (IntPtr)exstyle);
        }

        /// <summary>
        /// Only the tool-window bit is defined, which is the one bit the Loaded handler adds.
        /// </summary>
        [Flags]
        public enum ExtendedWindowStyles
        {
            WS_EX_TOOLWINDOW = 0x00000080,
        }

        public enum GetWindowLongFields
        {
            /// <summary>
            /// The index passed to Get/SetWindowLong to read or write the extended style.
            /// </summary>
            GWL_EXSTYLE = (-20),
        }

        /// <summary>
        /// Returns the style value as IntPtr; the Loaded handler casts it to int before combining
        /// bits.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// Calls SetWindowLong in a 32-bit process and SetWindowLongPtr in a 64-bit one, and
        /// returns the previous value. A zero result is also a valid previous value, so it throws
        /// Win32Exception only when the result is zero and the last error is nonzero.
        /// </summary>
        public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            int error = 0;
            IntPtr result = IntPtr.Zero;
            // Win32 SetWindowLong doesn't clear error on success
            SetLastError(0);

            // IntPtr.Size is 4 only in a 32-bit process, where the value must be narrowed to Int32
            // for the older entry point.
            if (IntPtr.Size == 4)
            {
                // use SetWindowLong
                Int32 tempResult = IntSetWindowLong(hWnd, nIndex, IntPtrToInt32(dwNewLong));
                error = Marshal.GetLastWin32Error();
                result = new IntPtr(tempResult);
            }
            else
            {
                // use SetWindowLongPtr
                result = IntSetWindowLongPtr(hWnd, nIndex, dwNewLong);
                error = Marshal.GetLastWin32Error();
            }

            // A zero with error 0 means the previous value really was zero, so it is returned
            // instead of treated as a failure.
            if ((result == IntPtr.Zero) && (error != 0))
            {
                throw new System.ComponentModel.Win32Exception(error);
            }

            return result;
        }

        /// <summary>
        /// SetLastError = true makes the runtime keep the Win32 error, so Marshal.GetLastWin32Error
        /// can read it right after the call.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        private static extern IntPtr IntSetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
        private static extern Int32 IntSetWindowLong(IntPtr hWnd, int nIndex, Int32 dwNewLong);

        /// <summary>
        /// Keeps the low 32 bits of the pointer value. For example, 0x80 stays 0x80, while a value
        /// beyond the Int32 range wraps instead of throwing, because of unchecked.
        /// </summary>
        private static int IntPtrToInt32(IntPtr intPtr)
        {
            return unchecked((int)intPtr.ToInt64());
        }

        /// <summary>
        /// Called with 0 before the set call so that a stale error code cannot be mistaken for a
        /// failure of that call.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetLastError")]
        public static extern void SetLastError(int dwErrorCode);
    }
}
