/*
 * On-screen numeric keypad that edits whichever TextBox or PasswordBox is assigned to
 * ControlFocus. The digit and point buttons share Button_Click, which appends the button's content
 * or, when IsReplaceAtFirstTime is set, replaces the whole value once. The other buttons delete
 * the last character, empty the value or raise OnEnter. Settings are read when the control loads,
 * and Dispose detaches the button handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RALVEVEL.Common.Controls
{
    public partial class NumPadUC : UserControl, IDisposable
    {
        public delegate void OnEnterEventHandler();
        /// <summary>
        /// Raised by the Enter button with no arguments; the keypad changes nothing on Enter, so
        /// subscribers decide what to do with the edited value.
        /// </summary>
        public event OnEnterEventHandler OnEnter;


        /// <summary>
        /// Read at load to show or hide the point button, and on each press to refuse a second
        /// decimal point.
        /// </summary>
        public bool ShowPointButton { get; set; }
        public bool IsCenterNumPad { get; set; }
        /// <summary>
        /// When true, the next key press overwrites the target's whole value instead of appending,
        /// and Button_Click then sets it back to false.
        /// </summary>
        public bool IsReplaceAtFirstTime { get; set; }
        /// <summary>
        /// Target of every edit; only TextBox and PasswordBox are handled, so with any other
        /// control or null the buttons change nothing.
        /// </summary>
        public Control ControlFocus;

        public NumPadUC()
        {
            this.InitializeComponent();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Hidden rather than Collapsed, so the point button keeps its space in the layout.
            BtnPoint.Visibility = ShowPointButton ? Visibility.Visible : Visibility.Hidden;

            if (IsCenterNumPad)
            {
                // The pad is at least 300 by 300 and grows only if MinHeight or MinWidth ask for
                // more.
                Height = MinHeight > 300 ? MinHeight : 300;
                Width = MinWidth > 300 ? MinWidth : 300;

                // Centres the pad horizontally and sets its top from the work area height; for a
                // 1920 by 1040 work area and a 300 by 300 pad, left is 960 - 150 = 810 and top is
                // 1040 - 265 = 775.
                Margin = new Thickness((SystemParameters.WorkArea.Width / 2) - (Width / 2), SystemParameters.WorkArea.Height - (Height - 35), 0, 0);
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var btnSender = (Button)sender;
            var buttonContent = btnSender.Content;
            // Stays empty when the target is neither a TextBox nor a PasswordBox, and is used only
            // for the decimal point check.
            var value = string.Empty;

            if (ControlFocus is TextBox)
            {
                value = ((TextBox)ControlFocus).Text;
            }
            if (ControlFocus is PasswordBox)
            {
                value = ((PasswordBox)ControlFocus).Password;
            }

            // With the text "12.5", pressing "." does nothing; the check is skipped in replace
            // mode because the point then replaces the value.
            if (ShowPointButton && Convert.ToString(buttonContent) == "." && value.Contains(".") && !IsReplaceAtFirstTime)
            {
                return;
            }

            if (IsReplaceAtFirstTime)
            {
                // Cleared before the type checks, so one press uses up replace mode even when
                // there is no target to write to.
                IsReplaceAtFirstTime = false;

                if (ControlFocus is TextBox)
                {
                    ((TextBox)ControlFocus).Text = Convert.ToString(buttonContent);
                    return;
                }

                if (ControlFocus is PasswordBox)
                {
                    ((PasswordBox)ControlFocus).Password = Convert.ToString(buttonContent);
                    return;
                }
                return;
            }

            if (ControlFocus is TextBox)
            {
                ((TextBox)ControlFocus).Text += buttonContent == null ? null : buttonContent.ToString();
                return;
            }

            if (ControlFocus is PasswordBox)
            {
                ((PasswordBox)ControlFocus).Password += buttonContent == null ? null : buttonContent.ToString();
            }
        }
        private void BtnSupr_Click(object sender, RoutedEventArgs e)
        {
            if (ControlFocus is TextBox)
            {
                ((TextBox)ControlFocus).Text = ((TextBox)ControlFocus).Text.Length > 0 ? ((TextBox)ControlFocus).Text.Substring(0, ((TextBox)ControlFocus).Text.Length - 1) : "";
                return;
            }
            if (ControlFocus is PasswordBox)
            {
                ((PasswordBox)ControlFocus).Password = ((PasswordBox)ControlFocus).Password.Length > 0 ? ((PasswordBox)ControlFocus).Password.Substring(0, ((PasswordBox)ControlFocus).Password.Length - 1) : "";
            }
        }
        private void BtnEnter_Click(object sender, RoutedEventArgs e)
        {
            if (OnEnter != null)
            {
                OnEnter();
            }
        }
        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            if (ControlFocus is TextBox)
            {
                ((TextBox)ControlFocus).Text = "";
                return;
            }
            if (ControlFocus is PasswordBox)
            {
                ((PasswordBox)ControlFocus).Password = "";
            }
        }

        /// <summary>
        /// Detaches the click handlers from all fourteen buttons and drops this control's
        /// references to them, so later clicks no longer reach these methods.
        /// </summary>
        public void Dispose()
        {
            btn0.Click -= Button_Click;
            btn1.Click -= Button_Click;
            btn2.Click -= Button_Click;
            btn3.Click -= Button_Click;
            btn4.Click -= Button_Click;
            btn5.Click -= Button_Click;
            btn6.Click -= Button_Click;
            btn7.Click -= Button_Click;
            btn8.Click -= Button_Click;
            btn9.Click -= Button_Click;
            BtnSupr.Click -= BtnSupr_Click;
            BtnClear.Click -= BtnClear_Click;
            BtnPoint.Click -= Button_Click;
            BtnEnter.Click -= BtnEnter_Click;

            btn0 = null;
            btn1 = null;
            btn2 = null;
            btn3 = null;
            btn4 = null;
            btn5 = null;
            btn6 = null;
            btn7= null;
            btn8= null;
            btn9= null;
            BtnSupr= null;
            BtnClear= null;
            BtnPoint= null;
            BtnEnter = null;
        }
    }
}
