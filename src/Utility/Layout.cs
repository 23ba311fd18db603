using System.Windows.Media;

namespace FenleZa.Utility
{
    /// <summary>
    /// A row of SelectLayout's layout list; its folder is Layouts\&lt;LayoutIndex&gt;_&lt;ID&gt;.
    /// </summary>
    public class Layout
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public int LayoutIndex { get; set; }
        public Brush LayoutBackgroundColor { get; set; }
        public float LayoutShadowOpacity { get; set; }
    }
}
