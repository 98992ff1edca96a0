using System.Windows;
using System.Windows.Controls;

namespace RALVEVEL.Common
{
    /// <summary>
    /// Busy indicator over a screen: shown while IsLoading is true and hidden otherwise, whatever
    /// Visibility the markup gave it.
    /// </summary>
    public class LoadingSpinner : UserControl
    {
        public static readonly DependencyProperty IsLoadingProperty = DependencyProperty.Register("IsLoading", typeof(bool), typeof(LoadingSpinner),
            new FrameworkPropertyMetadata(false, (d, e) => ((LoadingSpinner)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        public LoadingSpinner()
        {
            Content = new TextBlock { Text = "Cargando...", FontSize = 18, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        }
    }
}
