using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace RALVEVEL.Common.Windows
{
    /// <summary>
    /// Fades the owner window while a dialog is open over it, and back when the dialog closes.
    /// </summary>
    public static class StoryBoardHelper
    {
        public static void BeginFadeOut(Window window)
        {
            window.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0.5, TimeSpan.FromMilliseconds(200)));
        }

        public static void BeginFadeIn(Window window)
        {
            window.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(1, TimeSpan.FromMilliseconds(200)));
        }
    }
}
