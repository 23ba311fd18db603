using System.Windows.Media;

namespace FenleZa.Utility
{
    /// <summary>
    /// A row of MainWindow's widget list.
    /// </summary>
    public class Widget
    {
        /// <summary>
        /// The widget types, numbered as the Type key of a widget file and the type list of
        /// MainWindow.
        /// </summary>
        public enum WidgetType
        {
            Time,
            Date,
            Photos,
            AppShortcut,
            Finances,
            Weather
        }

        public string ID { get; set; }
        public string Name { get; set; }
        public bool CanConfig { get; set; }
        public int TypeINT { get; set; }

        /// <summary>
        /// TypeINT as a WidgetType: only TypeINT is set from the widget file.
        /// </summary>
        public WidgetType Type
        {
            get { return (WidgetType)TypeINT; }
            set { TypeINT = (int)value; }
        }

        public int WidgetIndex { get; set; }
        public string WidgetImageSource { get; set; }
        public float WidgetShadowOpacity { get; set; }
        public Brush WidgetBackgroundColor { get; set; }
    }
}
