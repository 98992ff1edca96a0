// Stand-in of the icon library's image control, with the members that Menu sets; it draws a blank
// placeholder of its size.
using System.Windows;
using System.Windows.Controls;

namespace FontAwesome5
{
    public enum EFontAwesomeIcon
    {
        None,
        Regular_StickyNote,
        Solid_ExchangeAlt,
        Solid_Undo,
        Solid_Tasks,
        Solid_Paperclip
    }

    public class ImageAwesome : Control
    {
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(EFontAwesomeIcon), typeof(ImageAwesome), new FrameworkPropertyMetadata(EFontAwesomeIcon.None));

        public EFontAwesomeIcon Icon
        {
            get { return (EFontAwesomeIcon)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }
    }
}
