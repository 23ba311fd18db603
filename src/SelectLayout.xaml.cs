/*
 * Manages saved widget layouts. Each layout is a folder named "<index>_<ID>" under
 * %AppData%\FenleZa\Layouts that holds a LayoutConfig.ini and copies of widget files.
 * InitializeLayouts rebuilds the bound AllLayouts collection from those folders. Creating a layout
 * copies the current Widgets folder into a new layout folder. Selecting one empties Widgets,
 * copies that layout's files back and asks the open widget windows and the main window to reload.
 * Handlers convert the sender's Tag into an index into AllLayouts and rebuild the folder path from
 * that Layout's LayoutIndex and ID, while a 50 ms timer polls the theme and settings.ini and
 * recolors everything when the theme changes.
 */
using MicaWPF.Controls;
using ModernWpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using FenleZa.Utility;
using FenleZa.Utility.Windows;
using FenleZa.Widgets;

namespace FenleZa
{
    public partial class SelectLayout : MicaWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Theme most recently applied; the timer compares against it so brushes and shadows are
        /// only rebuilt when the actual theme differs.
        /// </summary>
        private ModernWpf.ApplicationTheme LastAppTheme;

        #region | Set Brushes |

        /// <summary>
        /// One storyboard reused by every new-layout click; its children are cleared before each
        /// use so it holds a single scroll animation.
        /// </summary>
        Storyboard SmoothScrollStoryboard = new Storyboard();

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first so a subscriber removed between the null check
        /// and the call cannot cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        Brush _BlackWhiteBackground;
        /// <summary>
        /// Raising the change notification lets XAML bindings to this brush update; the same brush
        /// is also copied into every Layout's LayoutBackgroundColor.
        /// </summary>
        public Brush BlackWhiteBackground
        {
            get { return _BlackWhiteBackground; }
            set
            {
                _BlackWhiteBackground = value;
                OnPropertyChanged("BlackWhiteBackground");
            }
        }

        #endregion

        /// <summary>
        /// Read-only view of the backing collection that the list binds to; items can be added and
        /// removed, but the collection itself is never replaced.
        /// </summary>
        public ObservableCollection<Layout> AllLayouts
        {
            get { return AllLayoutsGet; }
        }
        ObservableCollection<Layout> AllLayoutsGet = new ObservableCollection<Layout>();

        private MainWindow ParentMainWindow;

        /// <summary>
        /// Roaming AppData folder with a trailing backslash, so the relative "FenleZa\\..." paths
        /// below can be appended directly.
        /// </summary>
        string AppDataURL = Environment.GetEnvironmentVariable("appdata") + "\\";

        public SelectLayout(MainWindow mainWindow)
        {
            // Theming waits for the first render, when named elements such as
            // MainPanelShadowEffect and the list items exist; until then BlackWhiteBackground is
            // null and loaded layouts carry that null brush.
            ContentRendered += (sender, e) =>
            {
                InitializeWindow();
            };

            // Bindings in the XAML resolve against this window, which exposes AllLayouts and
            // BlackWhiteBackground.
            DataContext = this;

            ParentMainWindow = mainWindow;
            InitializeComponent();


            // Throws from the constructor if the Layouts folder is missing, since nothing here
            // creates it first.
            InitializeLayouts();

            // A System.Timers.Timer raises Elapsed on a thread-pool thread, which is why
            // CheckAppTheme_Elapsed marshals its work to the Dispatcher.
            System.Timers.Timer CheckAppThemeTimer = new()
            {
                Interval = 50
            };

            CheckAppThemeTimer.Elapsed += CheckAppTheme_Elapsed;
            CheckAppThemeTimer.Start();
            // Stopping on Closed ends the polling of settings.ini and the theme once the window is
            // gone.
            Closed += (sender, e) => CheckAppThemeTimer.Stop();

            LayoutImageFileDialog.FileOk += LayoutImageFileDialog_FileOk;
            LayoutImageFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            LayoutImageFileDialog.Filter = "Image files (*.png;*.jpg;*.jpeg;*.ico)|*.png;*.jpg;*.jpeg;*.ico";
        }

        Microsoft.Win32.OpenFileDialog LayoutImageFileDialog = new Microsoft.Win32.OpenFileDialog();
        /// <summary>
        /// The dialog's Tag holds "&lt;index&gt;$&lt;image path&gt;", set by
        /// ChangeLayoutImage_Click. The chosen file overwrites image.png in the layout folder, then
        /// the list is reloaded from disk.
        /// </summary>
        private void LayoutImageFileDialog_FileOk(object sender, CancelEventArgs e)
        {
            Layout tempLayout = AllLayouts[Convert.ToInt32(LayoutImageFileDialog.Tag.ToString().Split('$')[0])];

            File.Copy(LayoutImageFileDialog.FileName, LayoutImageFileDialog.Tag.ToString().Split('$')[1], true);

            InitializeLayouts();
        }

        /// <summary>
        /// Applies the current theme once after the first render: a white or translucent grey
        /// brush, shadow opacities of 0.20/0.30 for light or 0.50/0.70 for dark, window colors and
        /// a WindowChrome whose negative glass thickness extends the frame over the whole window.
        /// </summary>
        void InitializeWindow()
        {
            if (ModernWpf.ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Light)
            {
                BlackWhiteBackground = Brushes.White;
                LastAppTheme = ApplicationTheme.Light;

                MainPanelShadowEffect.Opacity = 0.20;

                MoreUtilities.SetWindowColors(this, MicaWPF.WindowsTheme.Light, MainScrollViewer);

                foreach (Layout tempLayout in AllLayouts)
                {
                    tempLayout.LayoutBackgroundColor = BlackWhiteBackground;
                    tempLayout.LayoutShadowOpacity = 0.30f;
                }

                // Refresh is needed because the list shows Layout objects whose properties were
                // changed in place rather than replaced.
                AllLayoutsListView.Items.Refresh();
            }
            else
            {
                BlackWhiteBackground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(30, 145, 145, 145));
                LastAppTheme = ApplicationTheme.Dark;

                MainPanelShadowEffect.Opacity = 0.50;

                MoreUtilities.SetWindowColors(this, MicaWPF.WindowsTheme.Dark, MainScrollViewer);

                foreach (Layout tempLayout in AllLayouts)
                {
                    tempLayout.LayoutBackgroundColor = BlackWhiteBackground;
                    tempLayout.LayoutShadowOpacity = 0.70f;
                }

                AllLayoutsListView.Items.Refresh();
            }

            WindowChrome.SetWindowChrome(this, new WindowChrome()
            {
                CaptionHeight = 20,
                ResizeBorderThickness = new Thickness(5),
                CornerRadius = new CornerRadius(0),
                GlassFrameThickness = new Thickness(-1),
                UseAeroCaptionButtons = true,
            });
        }

        /// <summary>
        /// AllLayouts is rebuilt from the folders on disk, so any in-memory change not yet written
        /// to a LayoutConfig.ini is lost.
        /// </summary>
        private void InitializeLayouts()
        {
            AllLayouts.Clear();

            // The Layouts folder must already exist here, because GetDirectories throws otherwise.
            // The constructor calls this without a try. The folders are taken in the order of
            // their number prefix, so "10_<ID>" comes after "9_<ID>".
            foreach (string directory in Directory.GetDirectories(AppDataURL + "FenleZa\\Layouts").OrderBy(d => Convert.ToInt32(Path.GetFileName(d).Split('_')[0])))
            {
                // When StopInit is set, it is reset and loading stops, leaving AllLayouts holding
                // only the folders read so far.
                if (StopInit == true)
                {
                    StopInit = false;
                    return;
                }

                IniFile Layouts = new IniFile(directory + "\\LayoutConfig.ini");

                // A folder whose LayoutConfig.ini has no ID key is deleted with all its contents
                // and skipped.
                if (Layouts.KeyExists("ID") == false)
                {
                    Directory.Delete(directory, true);
                    continue;
                }

                Layout tempLayout = new();

                tempLayout.ID = Layouts.Read("ID");
                tempLayout.Name = Layouts.Read("Name");
                tempLayout.LayoutBackgroundColor = BlackWhiteBackground;
                tempLayout.LayoutShadowOpacity = ModernWpf.ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Light ? 0.30f : 0.70f;
                // LayoutIndex is the position in AllLayouts, e.g. the third folder loaded gets 2,
                // which matches the index the handlers read from Tag.
                tempLayout.LayoutIndex = AllLayouts.Count;

                AllLayouts.Add(tempLayout);
            }
        }
        /// <summary>
        /// Checked and reset at the top of each InitializeLayouts loop pass.
        /// </summary>
        bool StopInit = false;
        /// <summary>
        /// Refreshed from settings.ini on every timer tick; while true, mouse-down on the window
        /// does not start a drag move.
        /// </summary>
        bool BetterTouchSupport;
        /// <summary>
        /// Every 50 ms it rereads BetterTouchSupport from the Preferences section, with a missing
        /// key giving false, and a value other than true/false makes bool.Parse throw. Only on a
        /// theme change does it redo the brush, shadow, list and chrome work.
        /// </summary>
        private void CheckAppTheme_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                IniFile MySettings = new IniFile(AppDataURL + "FenleZa/settings.ini");

                BetterTouchSupport = bool.Parse(MySettings.KeyExists("BetterTouchSupport", "Preferences") ? MySettings.Read("BetterTouchSupport", "Preferences") : "false");

                if (LastAppTheme != ThemeManager.Current.ActualApplicationTheme)
                {
                    if (ModernWpf.ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Light)
                    {
                        BlackWhiteBackground = Brushes.White;
                        LastAppTheme = ApplicationTheme.Light;

                        MainPanelShadowEffect.Opacity = 0.20;
                    }
                    else
                    {
                        BlackWhiteBackground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(30, 145, 145, 145));
                        LastAppTheme = ApplicationTheme.Dark;

                        MainPanelShadowEffect.Opacity = 0.50;
                    }

                    foreach (Layout tempLayout in AllLayouts)
                    {
                        tempLayout.LayoutBackgroundColor = BlackWhiteBackground;
                        // The layouts' shadow opacity follows LastAppTheme, which was just updated
                        // above, so it matches the new theme.
                        tempLayout.LayoutShadowOpacity = LastAppTheme == ApplicationTheme.Light ? 0.30f : 0.70f;
                    }

                    AllLayoutsListView.Items.Refresh();

                    WindowChrome.SetWindowChrome(this, new WindowChrome()
                    {
                        CaptionHeight = 20,
                        ResizeBorderThickness = new Thickness(5),
                        CornerRadius = new CornerRadius(0),
                        GlassFrameThickness = new Thickness(-1),
                        UseAeroCaptionButtons = true,
                    });
                }
            }));
        }

        #region | Titlebar Events |

        /// <summary>
        /// Snapshots the current widgets into a new layout. The new folder prefix is the count of
        /// existing folders, e.g. with 0_, 1_ and 2_ present the new folder is "3_&lt;ID&gt;" and
        /// its name is "NewLayout3".
        /// </summary>
        private void NewLayoutButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Directory.Exists(AppDataURL + "FenleZa\\Layouts") == false)
                {
                    Directory.CreateDirectory(AppDataURL + "FenleZa\\Layouts");
                }

                string ID = MoreUtilities.GenerateID();
                int LayoutIndex = Directory.GetDirectories(AppDataURL + "FenleZa\\Layouts").Length;

                string LayoutsFolderPath = AppDataURL + "FenleZa\\Layouts\\" + LayoutIndex + "_" + ID;

                Directory.CreateDirectory(LayoutsFolderPath);
                // The empty file is created and its handle closed before IniFile writes to it.
                File.Create(LayoutsFolderPath + "\\LayoutConfig.ini").Close();

                IniFile WidgetLayout = new IniFile(LayoutsFolderPath + "\\LayoutConfig.ini");

                WidgetLayout.Write("ID", ID);
                WidgetLayout.Write("Name", "NewLayout" + LayoutIndex);
                WidgetLayout.Write("ImageURL", LayoutsFolderPath + "\\image.png");

                // Every file in the Widgets folder is copied, overwriting, into the layout folder;
                // a missing Widgets folder throws here after the new folder and ini already exist.
                foreach (string file in Directory.GetFiles(AppDataURL + "FenleZa\\Widgets"))
                {
                    File.Copy(file, LayoutsFolderPath + "\\" + Path.GetFileName(file), true);
                }

                Layout tempLayout = new();

                tempLayout.ID = ID;
                tempLayout.Name = "NewLayout" + LayoutIndex;
                tempLayout.LayoutIndex = LayoutIndex;
                tempLayout.LayoutBackgroundColor = BlackWhiteBackground;
                tempLayout.LayoutShadowOpacity = ModernWpf.ThemeManager.Current.ActualApplicationTheme == ApplicationTheme.Light ? 0.30f : 0.70f;

                AllLayouts.Add(tempLayout);

                // Scrolls the list smoothly to its end over 0.35 s.
                SmoothScrollStoryboard.Children.Clear();

                DoubleAnimation AnimateScrollMenu = new DoubleAnimation();
                AnimateScrollMenu.From = MainScrollViewer.VerticalOffset;
                AnimateScrollMenu.To = MainStackPanel.ActualHeight;
                AnimateScrollMenu.AccelerationRatio = 0.5;

                TimeSpan AnimationTime = TimeSpan.FromSeconds(0.35);

                AnimateScrollMenu.Duration = AnimationTime;

                SmoothScrollStoryboard.Children.Add(AnimateScrollMenu);
                Storyboard.SetTarget(AnimateScrollMenu, MainScrollViewer);
                // ScrollViewer.VerticalOffset is read-only, so the animation targets the attached
                // ScrollAnimationBehavior.VerticalOffsetProperty on the viewer instead.
                Storyboard.SetTargetProperty(AnimateScrollMenu, new PropertyPath(ScrollAnimationBehavior.VerticalOffsetProperty));

                SmoothScrollStoryboard.Begin();
            }

            catch (Exception ex)
            {
                ModernErrorWindow wind = new();
                wind.ShowErrorWindow(ex.Message);
            }
        }

        /// <summary>
        /// DragMove throws unless the left button is down, hence the button check; clearing
        /// keyboard focus also takes focus out of a layout name box.
        /// </summary>
        private void SelectLayoutWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed && BetterTouchSupport == false) { DragMove(); }

            Keyboard.ClearFocus();
        }

        #endregion

        /// <summary>
        /// Activates the layout whose index is in the button's Tag, in this order: empty Widgets,
        /// call InitializeWidget on each open widget window of the six types, copy the layout's
        /// files into Widgets, then have the main window reinitialize its widgets.
        /// </summary>
        private void SelectLayoutButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button parentButton = sender as Button;
                Layout tempLayout = AllLayouts[Convert.ToInt32(parentButton.Tag)];

                foreach (string file in Directory.GetFiles(AppDataURL + "FenleZa\\Widgets"))
                {
                    File.Delete(file);
                }

                List<TimeWidget> TimeWidgetsList = Application.Current.Windows.OfType<TimeWidget>().ToList();
                foreach (TimeWidget timeWidget in TimeWidgetsList)
                {
                    timeWidget.InitializeWidget();
                }
                List<DateWidget> DateWidgetsList = Application.Current.Windows.OfType<DateWidget>().ToList();
                foreach (DateWidget dateWidget in DateWidgetsList)
                {
                    dateWidget.InitializeWidget();
                }
                List<PhotosWidget> PhotosWidgetsList = Application.Current.Windows.OfType<PhotosWidget>().ToList();
                foreach (PhotosWidget photosWidget in PhotosWidgetsList)
                {
                    photosWidget.InitializeWidget();
                }
                List<AppShortcutWidget> AppShortcutWidgetsList = Application.Current.Windows.OfType<AppShortcutWidget>().ToList();
                foreach (AppShortcutWidget appShortcutWidget in AppShortcutWidgetsList)
                {
                    appShortcutWidget.InitializeWidget();
                }
                List<FinancesWidget> FinancesWidgetsList = Application.Current.Windows.OfType<FinancesWidget>().ToList();
                foreach (FinancesWidget financesWidget in FinancesWidgetsList)
                {
                    financesWidget.InitializeWidget();
                }
                List<WeatherWidget> WeatherWidgetsList = Application.Current.Windows.OfType<WeatherWidget>().ToList();
                foreach (WeatherWidget weatherWidget in WeatherWidgetsList)
                {
                    weatherWidget.InitializeWidget();
                }

                // File.Copy is called without overwrite, which only works because Widgets was
                // emptied above. Every file except LayoutConfig.* is copied, including image.png.
                foreach (string File in Directory.GetFiles(AppDataURL + "FenleZa\\Layouts\\" + tempLayout.LayoutIndex + "_" + tempLayout.ID))
                {
                    if (Path.GetFileNameWithoutExtension(File) != "LayoutConfig")
                    {
                        System.IO.File.Copy(File, AppDataURL + "FenleZa\\Widgets\\" + Path.GetFileName(File));
                    }
                }

                ParentMainWindow.InitializeWidgets();
            }
            catch (Exception ex)
            {
                ModernErrorWindow wind = new();
                wind.ShowErrorWindow(ex.Message);
            }
        }

        /// <summary>
        /// Writes the name to the layout's LayoutConfig.ini on every text change, so each keystroke
        /// touches the file.
        /// </summary>
        private void LayoutNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox parentTextBox = sender as TextBox;
            Layout tempLayout = AllLayouts[Convert.ToInt32(parentTextBox.Tag)];

            // The folder path is rebuilt from LayoutIndex and ID, so it relies on LayoutIndex
            // matching the folder's number prefix.
            IniFile Layouts = new IniFile(AppDataURL + "FenleZa\\Layouts\\" + tempLayout.LayoutIndex + "_" + tempLayout.ID + "\\LayoutConfig.ini");

            Layouts.Write("Name", parentTextBox.Text);
        }

        /// <summary>
        /// Removes the layout from the list and disk, renumbers the remaining folders, then
        /// reloads. For example, with 0_A, 1_B and 2_C, removing 1_B moves 2_C to 1_C and rewrites
        /// its ImageURL.
        /// </summary>
        private void RemoveWidgetLayout_Click(object sender, RoutedEventArgs e)
        {
            MenuItem parentMenu = sender as MenuItem;
            Layout tempLayout = AllLayouts[Convert.ToInt32(parentMenu.Tag)];

            try
            {
                int tempLayoutIndex = tempLayout.LayoutIndex;
                string tempLayoutID = tempLayout.ID;

                AllLayouts.Remove(tempLayout);
                // The folder and its contents are deleted recursively.
                Directory.Delete(AppDataURL + "FenleZa\\Layouts\\" + tempLayoutIndex + "_" + tempLayoutID, true);

                List<string> allLayoutsList = Directory.GetDirectories(AppDataURL + "FenleZa\\Layouts").OrderBy(d => Convert.ToInt32(Path.GetFileName(d).Split('_')[0])).ToList();

                for (int i = 0; i < allLayoutsList.Count; i++)
                {
                    // Folders are renumbered so their prefixes run 0..n-1 again, in the order of
                    // their number prefix. NewLayoutButton_Click takes the folder count as
                    // the next prefix, so a gap would make a later new layout reuse an existing
                    // prefix. Only the text between the first and second underscore is kept as the
                    // ID.
                    if (Directory.Exists(AppDataURL + "FenleZa\\Layouts\\" + i + "_" + Path.GetFileName(allLayoutsList[i]).Split('_')[1]) == false)
                    {
                        // After the move, ImageURL in the moved folder's LayoutConfig.ini is
                        // rewritten so it points at the new folder's image.png.
                        Directory.Move(allLayoutsList[i], AppDataURL + "FenleZa\\Layouts\\" + i + "_" + Path.GetFileName(allLayoutsList[i]).Split('_')[1]);

                        IniFile renamedLayoutImageFile = new IniFile(AppDataURL + "FenleZa\\Layouts\\" + i + "_" + Path.GetFileName(allLayoutsList[i]).Split('_')[1] + "\\LayoutConfig.ini");
                        renamedLayoutImageFile.Write("ImageURL", AppDataURL + "FenleZa\\Layouts\\" + i + "_" + Path.GetFileName(allLayoutsList[i]).Split('_')[1] + "\\image.png");
                    }
                }

                // Reloading gives every Layout a LayoutIndex equal to its new position.
                InitializeLayouts();
            }
            catch (Exception ex)
            {
                ModernErrorWindow wind = new();
                wind.ShowErrorWindow(ex.Message);
            }
        }

        /// <summary>
        /// Every layout image is set to the bundled Images/Windows11.jpg resource, found through a
        /// pack URI built from the running application's assembly name.
        /// </summary>
        private void LayoutImage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Image parentImage = sender as Image;

                parentImage.Source = new BitmapImage(new Uri(@"pack://application:,,,/" + Application.Current.GetType().Assembly.GetName().Name + ";component/" + "Images/Windows11" + ".jpg"));
            }
            catch (Exception ex)
            {
                ModernErrorWindow wind = new();
                wind.ShowErrorWindow(ex.Message);
            }
        }

        /// <summary>
        /// Packs the layout index and the target image path into the dialog's Tag, e.g.
        /// "2$...\\Layouts\\2_&lt;ID&gt;\\image.png", for LayoutImageFileDialog_FileOk to split on
        /// '$'. ShowDialog blocks until the dialog closes.
        /// </summary>
        private void ChangeLayoutImage_Click(object sender, RoutedEventArgs e)
        {
            MenuItem parentMenu = sender as MenuItem;
            Layout tempLayout = AllLayouts[Convert.ToInt32(parentMenu.Tag)];

            LayoutImageFileDialog.Tag = tempLayout.LayoutIndex + "$" + AppDataURL + "FenleZa\\Layouts\\" + tempLayout.LayoutIndex + "_" + tempLayout.ID + "\\image.png";

            LayoutImageFileDialog.ShowDialog();
        }

        /// <summary>
        /// Clearing AllLayouts empties the bound list as the window closes.
        /// </summary>
        private void SelectLayoutWindow_Closing(object sender, CancelEventArgs e)
        {
            AllLayouts.Clear();
        }
    }
}
