/*
 * Builds the header buttons as user controls that each wrap one padded Button, and the subclasses
 * only fix its caption. A click on the inner button is raised again as CustomClick with the
 * control itself as sender, so handlers get the header control and not the Button.
 */
using System.Windows;
using System.Windows.Controls;

namespace RALVEVEL.Common.Controls
{
    /// <summary>
    /// Header button of the screens; CustomClick tells the screen that it was pressed.
    /// </summary>
    public abstract class ButtonHeaderUC : UserControl
    {
        public event RoutedEventHandler CustomClick;

        protected ButtonHeaderUC(string text)
        {
            var button = new Button { Content = text, Padding = new Thickness(10, 5, 10, 5) };
            // When nothing has subscribed, the null-conditional call does nothing.
            button.Click += (sender, e) => CustomClick?.Invoke(this, e);
            Content = button;
        }
    }

    public class ButtonMenuUC : ButtonHeaderUC
    {
        public ButtonMenuUC() : base("Menú") { }
    }

    public class ButtonSubsidiaryMenuUC : ButtonHeaderUC
    {
        public ButtonSubsidiaryMenuUC() : base("Sucursales") { }
    }

    public class ButtonLogoutUC : ButtonHeaderUC
    {
        public ButtonLogoutUC() : base("Cerrar sesión") { }
    }
}
