using BeSharp;
using FenleZa.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
namespace FenleZa.Widgets
{
    public partial class PhotosWidget : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Raw user32 import used by the Loaded handler to read the extended window style; its
        /// result is cast to int there.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>
        /// 64-bit entry point, chosen by SetWindowLong when IntPtr.Size is not 4.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        private static extern IntPtr IntSetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        /// <summary>
        /// 32-bit entry point, used when IntPtr.Size is 4; the new value is narrowed to Int32
        /// before the call.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
        private static extern Int32 IntSetWindowLong(IntPtr hWnd, int nIndex, Int32 dwNewLong);

        /// <summary>
        /// Lets SetWindowLong reset the thread's last error before each call, so GetLastWin32Error
        /// afterwards reflects only that call.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetLastError")]
        public static extern void SetLastError(int dwErrorCode);

        /// <summary>
        /// Only the extended-style index is defined, which is the one the Loaded handler passes.
        /// </summary>
        public enum GetWindowLongFields
        {
            GWL_EXSTYLE = (-20),
        }


        [Flags]
        public enum ExtendedWindowStyles
        {
            /// <summary>
            /// Windows with this style are left out of the taskbar and the Alt+Tab list.
            /// </summary>
            WS_EX_TOOLWINDOW = 0x00000080,
        }

        /// <summary>
        /// Picks SetWindowLong or SetWindowLongPtr by pointer size and returns the field's previous
        /// value. A zero result counts as failure only when the last error is nonzero, because zero
        /// can also be a legitimate previous value; on failure a Win32Exception carrying the error
        /// code is thrown.
        /// </summary>
        public static IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            int error = 0;
            IntPtr result = IntPtr.Zero;
            // Win32 SetWindowLong doesn't clear error on success
            SetLastError(0);

            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one.
            if (IntPtr.Size == 4)
            {
                // use SetWindowLong
                Int32 tempResult = IntSetWindowLong(hWnd, nIndex, IntPtrToInt32(dwNewLong));
                // Read straight after the call, before any other call can overwrite the thread's
                // last error.
                error = Marshal.GetLastWin32Error();
                result = new IntPtr(tempResult);
            }
            else
            {
                // use SetWindowLongPtr
                result = IntSetWindowLongPtr(hWnd, nIndex, dwNewLong);
                error = Marshal.GetLastWin32Error();
            }
            if ((result == IntPtr.Zero) && (error != 0))
            {
                throw new System.ComponentModel.Win32Exception(error);
            }
            return result;
        }

        private static int IntPtrToInt32(IntPtr intPtr)
        {
            // Goes through Int64 and keeps the low 32 bits without an overflow check, e.g.
            // 0x1_0000_0080 becomes 0x80; in a 32-bit process the value already fits.
            return unchecked((int)intPtr.ToInt64());
        }

        /// <summary>
        /// Builds the settings file name widget_{ID}.ini used by every method that opens that file.
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// Compared with the stored setting so that a change forces the photo list to be rebuilt.
        /// </summary>
        private bool RandomSorting = false;
        /// <summary>
        /// Last applied window visibility, compared with the stored Visible key on each
        /// InitializeWidget call.
        /// </summary>
        Visibility WidgetVisibility = Visibility.Visible;
        int NumberOfPhotos = 0;
        /// <summary>
        /// Starts empty, so any nonempty stored or default folder counts as a change on the first
        /// InitializeWidget call and the list gets loaded.
        /// </summary>
        string PhotosFolder = "";
        /// <summary>
        /// Matched against "Cut", "Fade" and "Push Out"; any other value leaves the storyboard
        /// without children before Begin is called.
        /// </summary>
        string TransitionType = "Fade";
        /// <summary>
        /// Ends in a backslash so the FenleZa\Widgets\ relative path can be appended directly.
        /// </summary>
        string AppDataURL = Environment.GetEnvironmentVariable("appdata") + @"\";
        /// <summary>
        /// Used as a one-shot timer: PhotoDelay_Elapsed stops it and
        /// FadeAnimationStoryboard_Completed starts it again, so each delay counts from the end of
        /// the previous transition.
        /// </summary>
        DispatcherTimer PhotoDelay = new DispatcherTimer();
        /// <summary>
        /// Index into PhotoFiles of the next photo to load; it can equal PhotoFiles.Count, and the
        /// completion handler wraps it back to 0 before using it.
        /// </summary>
        int PhotoIndex = 0;
        bool CanMove = true;
        /// <summary>
        /// True when the next tick reveals the second layer and the following completion loads into
        /// ImageBackgroundBorder1; false for the opposite pair.
        /// </summary>
        bool Border1ToBorder2 = true;
        Visibility PhotoTextVisibility = Visibility.Visible;
        /// <summary>
        /// Seconds between transitions, turned into the timer interval in InitializeWidget.
        /// </summary>
        int TransitionDelay = 10;
        /// <summary>
        /// Length of each Fade or Push Out animation in seconds.
        /// </summary>
        int TransitionDuration = 5;
        List<string> PhotoFiles = new List<string>();
        /// <summary>
        /// Reused for every transition; its children are cleared and rebuilt each time, and its
        /// Completed event drives the loading of the next photo.
        /// </summary>
        Storyboard FadeAnimationStoryboard = new Storyboard();
        public PhotosWidget(string ID)
        {
            // Makes the window itself the binding source, so XAML bindings such as PhotoText
            // resolve to this instance's properties.
            DataContext = this;
            this.ID = ID;
            InitializeComponent();
            // Runs before the handlers below are attached and may start PhotoDelay; a tick can
            // only arrive through the dispatcher after the constructor returns, by which point the
            // handler is attached. It may also close the window right away.
            InitializeWidget();

            PhotoDelay.Tick += new EventHandler(PhotoDelay_Elapsed); // Everytime timer ticks, PhotoDelay_Elapsed will be called
            FadeAnimationStoryboard.Completed += new EventHandler(FadeAnimationStoryboard_Completed);

        }


        /// <summary>
        /// Reads the widget's INI file and applies it; being public, it can run again later, and
        /// most steps compare stored values with current ones so unchanged settings don't restart
        /// the slideshow. Any exception ends reading at that point and is ignored, leaving the
        /// later settings at their previous values.
        /// </summary>
        public void InitializeWidget()
        {
            try
            {
                // With no settings file there is nothing to show, so the timer and storyboard are
                // stopped and the window closes.
                if (!System.IO.File.Exists(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini"))
                {
                    StopPhotosWidget();
                    PhotoFiles.Clear();
                    Close();
                    return;
                }
                IniFile WidgetFile = new IniFile(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                // A stored type other than Photos opens a window of that type at the saved Left
                // and Top and closes this one, so the file's type decides which widget class is
                // shown for this ID.
                if (Convert.ToInt32(WidgetFile.Read("Type", "Main")) != (int)Widget.WidgetType.Photos)
                {
                    switch (Convert.ToInt32(WidgetFile.Read("Type", "Main")))
                    {
                        case (int)Widget.WidgetType.Time:
                            new TimeWidget(ID)
                            {
                                Left = Convert.ToDouble(WidgetFile.Read("Left", "Main")),
                                Top = Convert.ToDouble(WidgetFile.Read("Top", "Main"))
                            }.Show();
                            break;
                        case (int)Widget.WidgetType.Date:
                            new DateWidget(ID)
                            {
                                Left = Convert.ToDouble(WidgetFile.Read("Left", "Main")),
                                Top = Convert.ToDouble(WidgetFile.Read("Top", "Main"))
                            }.Show();

                            break;
                        case (int)Widget.WidgetType.Photos:
                            new PhotosWidget(ID)
                            {
                                Left = Convert.ToDouble(WidgetFile.Read("Left", "Main")),
                                Top = Convert.ToDouble(WidgetFile.Read("Top", "Main"))
                            }.Show();
                            break;
                        case (int)Widget.WidgetType.AppShortcut:
                            new AppShortcutWidget(ID)
                            {
                                Left = Convert.ToDouble(WidgetFile.Read("Left", "Main")),
                                Top = Convert.ToDouble(WidgetFile.Read("Top", "Main"))
                            }.Show();

                            break;
                        case (int)Widget.WidgetType.Finances:
                            new FinancesWidget(ID)
                            {
                                Left = Convert.ToDouble(WidgetFile.Read("Left", "Main")),
                                Top = Convert.ToDouble(WidgetFile.Read("Top", "Main"))
                            }.Show();
                            break;
                        case (int)Widget.WidgetType.Weather:
                            new WeatherWidget(ID)
                            {
                                Left = Convert.ToDouble(WidgetFile.Read("Left", "Main")),
                                Top = Convert.ToDouble(WidgetFile.Read("Top", "Main"))
                            }.Show();
                            break;
                    }
                    StopPhotosWidget();
                    PhotoFiles.Clear();
                    Close();
                    return;
                }

                // A missing key means the widget can be dragged; a value bool.Parse can't read
                // throws and ends the method through the catch below.
                CanMove = bool.Parse(WidgetFile.KeyExists("CanMove", "Main") ? WidgetFile.Read("CanMove", "Main") : "true");

                if ((WidgetFile.KeyExists("Visible", "Main") ? (WidgetFile.Read("Visible", "Main") == "True" ? Visibility.Visible : Visibility.Hidden) : Visibility.Visible) != WidgetVisibility)
                {
                    Visibility = Visibility.Hidden;
                    Visibility = Visibility.Visible;
                }
                // A missing Visible key shows the window; otherwise the stored text is parsed as a
                // bool.
                WidgetVisibility = WidgetFile.KeyExists("Visible", "Main") ? (bool.Parse(WidgetFile.Read("Visible", "Main")) ? Visibility.Visible : Visibility.Hidden) : Visibility.Visible;
                Visibility = WidgetVisibility;

                int newWidth = MoreUtilities.GetNumberFromIni("Width", "Main", 300, WidgetFile);
                // A zero read is replaced by the default, e.g. a stored 0 gives a 300-pixel-wide
                // window.
                Width = newWidth == 0 ? 300 : newWidth;

                int newHeight = MoreUtilities.GetNumberFromIni("Height", "Main", 150, WidgetFile);
                // Same rule as the width, with 150 as the default.
                Height = newHeight == 0 ? 150 : newHeight;

                // A missing AlwaysTop key leaves the window not topmost.
                Topmost = WidgetFile.KeyExists("AlwaysTop", "Main") ? bool.Parse(WidgetFile.Read("AlwaysTop", "Main")) : false;
                if (WidgetFile.KeyExists("Unclickable", "Main") ? bool.Parse(WidgetFile.Read("Unclickable", "Main")) : false)
                {

                    // Queued on the dispatcher rather than run at once; during construction
                    // WindowInteropHelper.Handle is still zero because the native window hasn't
                    // been created yet.
                    Dispatcher.BeginInvoke(new Action(delegate ()
                    {
                        Win32.MakeTransparent(new System.Windows.Interop.WindowInteropHelper(this).Handle);
                    }));
                }
                else
                {
                    // Unclickable false or missing takes the Win32.MakeNormal path, queued the
                    // same way.
                    Dispatcher.BeginInvoke(new Action(delegate ()
                    {
                        Win32.MakeNormal(new System.Windows.Interop.WindowInteropHelper(this).Handle);
                    }));
                }
                // Stored values 0 to 3 map in order to None, Fill, Uniform and UniformToFill,
                // matching the numeric values of the Stretch enum; both image layers get the same
                // stretch, and a value outside 0 to 3 changes neither.
                if (ImageBackgroundBorder1.Stretch != (Stretch)Convert.ToInt32(WidgetFile.KeyExists("Stretch", "Preferences") ? WidgetFile.Read("Stretch", "Preferences") : "0"))
                {
                    switch (Convert.ToInt32(WidgetFile.KeyExists("Stretch", "Preferences") ? WidgetFile.Read("Stretch", "Preferences") : "0"))
                    {
                        case 0:
                            ImageBackgroundBorder1.Stretch = Stretch.None;
                            ImageBackgroundBorder2.Stretch = Stretch.None;
                            break;

                        case 1:
                            ImageBackgroundBorder1.Stretch = Stretch.Fill;
                            ImageBackgroundBorder2.Stretch = Stretch.Fill;
                            break;

                        case 2:
                            ImageBackgroundBorder1.Stretch = Stretch.Uniform;
                            ImageBackgroundBorder2.Stretch = Stretch.Uniform;
                            break;

                        case 3:
                            ImageBackgroundBorder1.Stretch = Stretch.UniformToFill;
                            ImageBackgroundBorder2.Stretch = Stretch.UniformToFill;
                            break;

                    }
                }
                if ((WidgetFile.KeyExists("PhotoTextVisible", "Preferences") ? (WidgetFile.Read("PhotoTextVisible", "Preferences") == "True" ? Visibility.Visible : Visibility.Collapsed) : Visibility.Visible) != 
                    PhotoTextVisibility)
                {
                    PhotoTextVisibility = Visibility.Collapsed;
                    PhotoTextVisibility = Visibility.Visible;
                }
                    // A missing key shows the caption; Collapsed, unlike Hidden, also gives up the
                    // caption's layout space.
                    PhotoTextVisibility = WidgetFile.KeyExists("PhotoTextVisible", "Preferences") ? (bool.Parse(WidgetFile.Read("PhotoTextVisible", "Preferences")) ? Visibility.Visible : Visibility.Collapsed) : Visibility.Visible;
                PhotoTextTextBlock.Visibility = PhotoTextVisibility; 
                TransitionDuration = MoreUtilities.GetNumberFromIni("TransitionDuration", "Preferences", 5, WidgetFile);
                TransitionDelay = MoreUtilities.GetNumberFromIni("TransitionDelay", "Preferences", 10, WidgetFile);

                // Seconds to milliseconds, e.g. the default 10 gives 10,000 ms between the end of
                // one transition and the start of the next.
                PhotoDelay.Interval = TimeSpan.FromMilliseconds(TransitionDelay * 1000);

                // Changing the transition type cancels any running animation and restarts the
                // delay, so the new type applies from the next tick on.
                if (TransitionType != (WidgetFile.KeyExists("TransitionType", "Preferences") ? WidgetFile.Read("TransitionType", "Preferences") : "Fade"))
                {
                    PhotoDelay.Stop();
                    FadeAnimationStoryboard.Stop();
                    TransitionType = WidgetFile.KeyExists("TransitionType", "Preferences") ? WidgetFile.Read("TransitionType", "Preferences") : "Fade";
                    PhotoDelay.Start();
                }

                // The list is rebuilt only when the folder or the random-sorting choice differs
                // from what was last loaded; without a PhotosFolder key the user's Pictures folder
                // is used.
                if (PhotosFolder != (WidgetFile.KeyExists("PhotosFolder", "Preferences") ? WidgetFile.Read("PhotosFolder", "Preferences") : Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)) ||
                    RandomSorting != (bool.Parse(WidgetFile.KeyExists("RandomSorting", "Preferences") ? WidgetFile.Read("RandomSorting", "Preferences") : "false")))
                {
                    PhotosFolder = WidgetFile.KeyExists("PhotosFolder", "Preferences") ? WidgetFile.Read("PhotosFolder", "Preferences") : Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                    RandomSorting = bool.Parse(WidgetFile.KeyExists("RandomSorting", "Preferences") ? WidgetFile.Read("RandomSorting", "Preferences") : "false");
                    // An empty or missing folder stops the slideshow but leaves the current images
                    // and list in place.
                    if (PhotosFolder != "" && Directory.Exists(PhotosFolder))
                    {
                        // Searches every subfolder and keeps files ending in .png or .jpg in any
                        // letter case; other extensions such as .jpeg are left out.
                        List<string> PhotoFilesTemp = Directory.EnumerateFiles(PhotosFolder, "*.*", SearchOption.AllDirectories).Where(s => s.ToLower().EndsWith(".png") || s.ToLower().EndsWith(".jpg")).ToList();
                        // Random order is applied once per rebuild and then stays fixed until the
                        // list is rebuilt again.
                        if (RandomSorting) { PhotoFilesTemp.Shuffle(); }
                        // A folder with no matching files stops the timer and storyboard;
                        // PhotoFiles keeps its previous contents.
                        if (PhotoFilesTemp.Count == 0)
                        {
                            PhotoDelay.Stop();
                            FadeAnimationStoryboard.Stop();
                        }
                        else
                        {
                            // The two layers are filled with photos 0 and 1, so PhotoIndex ends at
                            // 2; a single photo fills both and PhotoIndex ends at 1.
                            // Border1ToBorder2 is true, so the first tick reveals the second layer.
                            PhotoDelay.Stop();
                            FadeAnimationStoryboard.Stop();
                            NumberOfPhotos = PhotoFilesTemp.Count;
                            PhotoFiles = PhotoFilesTemp;
                            PhotoIndex = 0;
                            var image = new BitmapImage();
                            image.BeginInit();
                            image.UriSource = new Uri(PhotoFiles[PhotoIndex]);
                            // OnLoad decodes the whole file during EndInit, so the file isn't held
                            // open afterwards and a load error is thrown here.
                            image.CacheOption = BitmapCacheOption.OnLoad;
                            image.EndInit();
                            ImageBackgroundBorder1.ImageSource = image;
                            PhotoIndex++;
                            PhotoIndex %= PhotoFiles.Count;

                            var image2 = new BitmapImage();
                            image2.BeginInit();
                            image2.UriSource = new Uri(PhotoFiles[PhotoIndex]);
                            image2.CacheOption = BitmapCacheOption.OnLoad;
                            image2.EndInit();
                            ImageBackgroundBorder2.ImageSource = image2;
                            PhotoIndex++;
                            Border1ToBorder2 = true;
                            PhotoDelay.Start();
                        }
                    }
                    else
                    {
                        PhotoDelay.Stop();
                        FadeAnimationStoryboard.Stop();
                    }
                }

                // Assigning through the property raises PropertyChanged so a bound caption
                // updates; a missing key gives "My Photos".
                PhotoText = WidgetFile.KeyExists("PhotoText", "Preferences") ? WidgetFile.Read("PhotoText", "Preferences") : "My Photos";
                int photoTextFontSize = MoreUtilities.GetNumberFromIni("PhotoTextFontSize", "Appearance", 48, WidgetFile);
                // A zero read falls back to 45, while 48 is the default passed for a missing key.
                PhotoTextTextBlock.FontSize = photoTextFontSize == 0 ? 45 : photoTextFontSize;
                // The colour string goes through ColorConverter, which accepts forms such as
                // "#FFFFFFFF" or a named colour; a missing key gives opaque white, and an
                // unreadable string throws into the catch below.
                PhotoTextTextBlock.Foreground = WidgetFile.KeyExists("PhotoTextForeground", "Appearance") ? new SolidColorBrush((Color)ColorConverter.ConvertFromString(WidgetFile.Read("PhotoTextForeground", "Appearance"))) : new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
                PhotoTextTextBlock.FontFamily = new FontFamily(WidgetFile.KeyExists("PhotoTextFont", "Appearance") ? WidgetFile.Read("PhotoTextFont", "Appearance") : "Segoe UI Variable Display");
                // Both background borders get the same corner radius so the two layers keep the
                // same shape.
                BackgroundBorder1.CornerRadius = new CornerRadius(MoreUtilities.GetNumberFromIni("CornerRadius", "Appearance", 25, 0, WidgetFile));
                BackgroundBorder2.CornerRadius = new CornerRadius(MoreUtilities.GetNumberFromIni("CornerRadius", "Appearance", 25, 0, WidgetFile));
                // MoreUtilities turns the stored names into FontStyle and FontWeight values, with
                // "Normal" as the fallback name.
                PhotoTextTextBlock.FontStyle = MoreUtilities.GetFontStyle(WidgetFile.KeyExists("TextFontStyle", "Appearance") ? WidgetFile.Read("TextFontStyle", "Appearance") : "Normal");
                PhotoTextTextBlock.FontWeight = MoreUtilities.GetFontWeight(WidgetFile.KeyExists("TextFontWeight", "Appearance") ? WidgetFile.Read("TextFontWeight", "Appearance") : "Normal");
            }
            catch (Exception) { }
        }

        private void PhotosWidgetWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be held, which is why the button state is checked
            // here. DragMove returns once the button is released, so the dropped position is saved.
            if (Mouse.LeftButton == MouseButtonState.Pressed && CanMove)
            {
                DragMove();
                // Saved under Main as Left and Top, the same keys InitializeWidget reads when this
                // ID is reopened as another widget type.
                IniFile WidgetFile = new IniFile(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
                WidgetFile.Write("Left", PhotosWidgetWindow.Left.ToString(), "Main");
                WidgetFile.Write("Top", PhotosWidgetWindow.Top.ToString(), "Main");
            }
        }

        string _PhotoText = "My Photos";
        /// <summary>
        /// The setter raises PropertyChanged only when the text actually changes, so reassigning
        /// the same caption on each InitializeWidget call doesn't notify bindings.
        /// </summary>
        public string PhotoText
        {
            get => _PhotoText;
            set
            {
                if (_PhotoText != value)
                {
                    _PhotoText = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // This method is called by the Set accessor of each property.  
        // The CallerMemberName attribute that is applied to the optional propertyName  
        // parameter causes the property name of the caller to be substituted as an argument.  
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void PhotosWidgetWindow_Closing(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// Starts the transition that reveals the second layer, animating BackgroundBorder2 alone.
        /// The work is queued on the dispatcher, and the storyboard's Completed event, or a direct
        /// call for Cut, then loads the next photo.
        /// </summary>
        private void StartFade_Border1ToBorder2()
        {
            Dispatcher.BeginInvoke(new Action(delegate ()
            {
                FadeAnimationStoryboard.Children.Clear();
                // Cut has no animation: opacity jumps to 1 and the completion handler is called
                // directly, so loading and the timer restart happen just as after an animated
                // transition.
                if (TransitionType == "Cut")
                {
                    BackgroundBorder2.Opacity = 1;
                    FadeAnimationStoryboard_Completed(new object(), new EventArgs());
                    return;
                }
                else if (TransitionType == "Fade")
                {
                    // Raises opacity from 0 to 1 over TransitionDuration seconds;
                    // AccelerationRatio 0.5 speeds up through the first half of the time and runs
                    // at constant speed for the second half.
                    DoubleAnimation myDoubleAnimation = new DoubleAnimation();
                    myDoubleAnimation.From = 0;
                    myDoubleAnimation.To = 1;
                    myDoubleAnimation.AccelerationRatio = 0.5;
                    myDoubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(TransitionDuration));
                    FadeAnimationStoryboard.Children.Add(myDoubleAnimation);
                    Storyboard.SetTarget(myDoubleAnimation, BackgroundBorder2);
                    Storyboard.SetTargetProperty(myDoubleAnimation, new PropertyPath(Border.OpacityProperty));
                }
                else if (TransitionType == "Push Out")
                {
                    BackgroundBorder2.Opacity = 1;
                    ThicknessAnimation myThicknessAnimation = new ThicknessAnimation();
                    // Starts the border one window height below its place (top margin +Height,
                    // bottom margin -Height) and slides it to zero margins, e.g. with Height 150
                    // the top margin goes from 150 to 0.
                    myThicknessAnimation.From = new Thickness(BackgroundBorder2.Margin.Left, Height, BackgroundBorder2.Margin.Right, Height * -1);
                    myThicknessAnimation.To = new Thickness(0, 0, 0, 0);
                    myThicknessAnimation.AccelerationRatio = 0.5;
                    myThicknessAnimation.Duration = new Duration(TimeSpan.FromSeconds(TransitionDuration));
                    FadeAnimationStoryboard.Children.Add(myThicknessAnimation);
                    Storyboard.SetTarget(myThicknessAnimation, BackgroundBorder2);
                    Storyboard.SetTargetProperty(myThicknessAnimation, new PropertyPath(FrameworkElement.MarginProperty));
                }

                FadeAnimationStoryboard.Begin();
            }));
        }
        /// <summary>
        /// Mirror of StartFade_Border1ToBorder2 that hides the second layer again, with the same
        /// queuing and completion path.
        /// </summary>
        private void StartFade_Border2ToBorder1()
        {
            Dispatcher.BeginInvoke(new Action(delegate ()
            {
                FadeAnimationStoryboard.Children.Clear();
                if (TransitionType == "Cut")
                {
                    // Cut hides the second layer at once and calls the completion handler
                    // directly.
                    BackgroundBorder2.Opacity = 0;
                    FadeAnimationStoryboard_Completed(new object(), new EventArgs());
                    return;
                }
                else if (TransitionType == "Fade")
                {
                    DoubleAnimation myDoubleAnimation = new DoubleAnimation();
                    // Lowers opacity from 1 to 0 with the same timing as the reveal.
                    myDoubleAnimation.From = 1;
                    myDoubleAnimation.To = 0;
                    myDoubleAnimation.AccelerationRatio = 0.5;
                    myDoubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(TransitionDuration));
                    FadeAnimationStoryboard.Children.Add(myDoubleAnimation);
                    Storyboard.SetTarget(myDoubleAnimation, BackgroundBorder2);
                    Storyboard.SetTargetProperty(myDoubleAnimation, new PropertyPath(Border.OpacityProperty));
                }
                else if (TransitionType == "Push Out")
                {
                    BackgroundBorder2.Opacity = 1;
                    ThicknessAnimation myThicknessAnimation = new ThicknessAnimation();
                    // Moves from wherever the margin currently is to one window height above, e.g.
                    // with Height 150 the top margin ends at -150 and the bottom at 150, so the
                    // layer slides out upward.
                    myThicknessAnimation.From = new Thickness(BackgroundBorder2.Margin.Left, BackgroundBorder2.Margin.Top, BackgroundBorder2.Margin.Right, BackgroundBorder2.Margin.Bottom);
                    myThicknessAnimation.To = new Thickness(0, Height * -1, 0, Height);
                    myThicknessAnimation.AccelerationRatio = 0.5;
                    myThicknessAnimation.Duration = new Duration(TimeSpan.FromSeconds(TransitionDuration));
                    FadeAnimationStoryboard.Children.Add(myThicknessAnimation);
                    Storyboard.SetTarget(myThicknessAnimation, BackgroundBorder2);
                    Storyboard.SetTargetProperty(myThicknessAnimation, new PropertyPath(FrameworkElement.MarginProperty));
                }

                FadeAnimationStoryboard.Begin();
            }));
        }
        /// <summary>
        /// Runs after each transition and loads exactly one photo on success: into
        /// ImageBackgroundBorder1 when Border1ToBorder2 is true, otherwise into
        /// ImageBackgroundBorder2, then flips the flag. The loading is queued on the dispatcher,
        /// while the timer restart at the end runs at once.
        /// </summary>
        private void FadeAnimationStoryboard_Completed(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(delegate ()
            {
                if (PhotoFiles.Count == 0)
                {
                    return;
                }
                int FailedPhotos = 0;
                while (true)
                {
                    // Wraps at the end of the list: with 3 photos, setup leaves the index at 2,
                    // the first completion loads photo 2 and moves it to 3, and the next resets 3
                    // to 0 here and loads photo 0.
                    if (PhotoFiles.Count == PhotoIndex)
                    {
                        PhotoIndex = 0;
                    }
                    if (Border1ToBorder2)
                    {
                        try
                        {
                            var image = new BitmapImage();
                            image.BeginInit();
                            image.UriSource = new Uri(PhotoFiles[PhotoIndex]);
                            image.CacheOption = BitmapCacheOption.OnLoad;
                            image.EndInit();
                            ImageBackgroundBorder1.ImageSource = image;
                        }
                        catch
                        {
                            // A file that fails to load is skipped, and the loop tries the next
                            // one. When every file has failed, this tick gives up and the next
                            // one tries again.
                            PhotoIndex++;
                            // After PhotoFiles.Count consecutive failures the attempt ends, so a
                            // list where no file loads cannot loop endlessly; the flag isn't
                            // flipped, so the same layer is tried again next time.
                            if (++FailedPhotos == PhotoFiles.Count) return;
                            continue;
                        }
                        // Success in this branch steps past the loaded photo and returns early,
                        // skipping the shared increment after the loop.
                        PhotoIndex++;
                        Border1ToBorder2 = false;
                        return;
                    }
                    else
                    {
                        try
                        {
                            var image = new BitmapImage();
                            image.BeginInit();
                            image.UriSource = new Uri(PhotoFiles[PhotoIndex]);
                            image.CacheOption = BitmapCacheOption.OnLoad;
                            image.EndInit();
                            ImageBackgroundBorder2.ImageSource = image;
                        }
                        catch
                        {
                            PhotoIndex++;
                            if (++FailedPhotos == PhotoFiles.Count) return;
                            continue;
                        }
                        // Success here leaves the loop, so the increment and flag flip below run
                        // instead.
                        break;
                    }
                }
                PhotoIndex++;
                Border1ToBorder2 = true;
            }));
            // Outside the queued action, so the next delay starts counting as soon as this handler
            // runs, before the photo above is loaded.
            PhotoDelay.Start();
        }

        /// <summary>
        /// The timer is stopped after the transition starts, so one transition runs per delay and
        /// the next waits for FadeAnimationStoryboard_Completed to restart the timer.
        /// </summary>
        private void PhotoDelay_Elapsed(object sender, EventArgs e)
        {
            if (Border1ToBorder2)
            {
                StartFade_Border1ToBorder2();
            }
            else
            {
                StartFade_Border2ToBorder1();
            }
            PhotoDelay.Stop();
        }

        private void OpenPhotosFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passes the folder path to Process.Start; any exception it throws is ignored.
                Process.Start(PhotosFolder);
            }
            catch { }
        }

        /// <summary>
        /// Halts both the running animation and the pending delay; InitializeWidget calls it before
        /// closing the window.
        /// </summary>
        public void StopPhotosWidget()
        {
            FadeAnimationStoryboard.Stop();
            PhotoDelay.Stop();
        }

        /// <summary>
        /// Moves the window and saves the new Left and Top under Main, just as after a drag.
        /// </summary>
        public void SetPosition(int x, int y)
        {
            Left = x;
            Top = y;
            IniFile WidgetFile = new IniFile(AppDataURL + @"FenleZa\Widgets\widget_" + ID + ".ini");
            WidgetFile.Write("Left", PhotosWidgetWindow.Left.ToString(), "Main");
            WidgetFile.Write("Top", PhotosWidgetWindow.Top.ToString(), "Main");
        }

        /// <summary>
        /// Runs after the window is loaded, when its native handle exists, and ORs WS_EX_TOOLWINDOW
        /// into the current extended style so the other style bits stay as they were.
        /// </summary>
        private void PhotosWidgetWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(this);
            int exStyle = (int)GetWindowLong(helper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE);

            exStyle |= (int)ExtendedWindowStyles.WS_EX_TOOLWINDOW; SetWindowLong(helper.Handle, (int)GetWindowLongFields.GWL_EXSTYLE, (IntPtr)exStyle);

        }
    }
}
