/*
 * A user control that holds a panel of option buttons and four edge rectangles. When its grid
 * loads, it shows the rectangle that matches subMenuOrientation. Callers fill and empty the panel
 * with AddOption and ClearOptions, and can hide btnPop and epPopup. The orientation must be set
 * before the grid loads, because it is read only at that point.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Evvitro.POS.GUI.Controls
{
    /// <summary>
    /// Lógica de interacción para SubMenuUC.xaml
    /// </summary>
    public partial class SubMenuUC : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Read only in SubMenuGrid_Loaded, so setting it after load does not change which edge is
        /// visible.
        /// </summary>
        public SubMenuOrientation subMenuOrientation { get; set; }

        public SubMenuUC()
        {
            InitializeComponent();
        }

        public SubMenuUC(SubMenuOrientation subMenuOrientation)
        {
            InitializeComponent();
            this.subMenuOrientation = subMenuOrientation;
        }

        /// <summary>
        /// Sets exactly one rectangle to Visible and hides none, so the other three keep their
        /// visibility from the markup.
        /// </summary>
        private void SubMenuGrid_Loaded(object sender, RoutedEventArgs e)
        {
            switch (subMenuOrientation)
            {
                case SubMenuOrientation.Top:
                    recTop.Visibility = Visibility.Visible;
                    break;
                case SubMenuOrientation.Bottom:
                    recBottom.Visibility = Visibility.Visible;
                    break;
                case SubMenuOrientation.Left:
                    recLeft.Visibility = Visibility.Visible;
                    break;
                case SubMenuOrientation.Right:
                    recRight.Visibility = Visibility.Visible;
                    break;
                // Any value outside the four named cases, such as one cast from an undefined
                // number, falls back to the top rectangle.
                default:
                    recTop.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Appends to the end of PnlOptions, so options appear in the order they were added.
        /// </summary>
        public void AddOption(Button button)
        {
            PnlOptions.Children.Add(button);
        }

        public void ClearOptions()
        {
            PnlOptions.Children.Clear();
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so both elements keep their space in the layout.
        /// </summary>
        public void AddButtonHide()
        {
            btnPop.Visibility = Visibility.Hidden;
            epPopup.Visibility = Visibility.Hidden;
        }

        private void dataGrid_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            
        }
    }
}
