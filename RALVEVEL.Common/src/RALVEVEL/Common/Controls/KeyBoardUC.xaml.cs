/*
 * An on-screen keyboard control that types into one outside TextBox or PasswordBox, chosen through
 * SetControlFocus and kept in ControlFocus until the next such call. Character keys all go through
 * Button_Click, which writes the button's Content at the caret or over the selection of a TextBox
 * but only appends to a PasswordBox, and the delete key works the same way in reverse. After each
 * edit CtrlContent mirrors the TextBox text and is emptied for a PasswordBox, while CtrlTitle
 * shows the target's Tag. Enter and Esc only raise the OnEnter and OnEsc events. Tab walks focus
 * to the next text or password box and makes it the target. Dispose unhooks and clears the
 * buttons, so it belongs at the end of the control's use.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RALVEVEL.Common.Controls
{
    public partial class KeyBoardUC: UserControl
    {
        #region VALUES
        /// <summary>
        /// The box the keys write into. It is set only by the SetControlFocus overloads, so until
        /// one is called every editing key returns at once.
        /// </summary>
        private Control ControlFocus;
        /// <summary>
        /// Used only by btnTab_Click, which clears it at the start of each press, to remember the
        /// element it last moved focus away from.
        /// </summary>
        private UIElement lastElementWithFocus = null;
        #endregion
        #region DELEGATES
        /// <summary>
        /// Parameterless, so subscribers read any typed value from their own box.
        /// </summary>
        public delegate void OnEnterEventHandler();
        #endregion
        #region  EVENTS 
        /// <summary>
        /// Raised only by btnEnter_Click.
        /// </summary>
        public event OnEnterEventHandler OnEnter;
        public delegate void OnEscEventHandler();
        /// <summary>
        /// Raised only by btnEsc_Click.
        /// </summary>
        public event OnEscEventHandler OnEsc;
        #endregion

        public KeyBoardUC()
        {
            // Builds the XAML content, which creates the btn fields, CtrlContent and CtrlTitle
            // that the handlers below use.
            InitializeComponent();
        }

        #region METODOS
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Stretches the control to the full work-area width, so the left margin on the next
            // line works out to zero.
            this.Width = SystemParameters.WorkArea.Width;
            // Top margin is WorkArea.Height - (Height - 35), measured from the parent's top. With
            // a work area 1040 high and Height 300 the top is 775, so the control ends 35 units
            // below the work area's bottom edge. The result relies on the Height value set on the
            // control.
            this.Margin = new Thickness((SystemParameters.WorkArea.Width / 2) - (this.Width / 2), SystemParameters.WorkArea.Height - (this.Height - 35), 0f, 0);
        }
        /// <summary>
        /// Handler for every character key. The key's Content is the text typed, so case changes
        /// made by btnLetterType_Click carry through here with no extra state.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (ControlFocus == null)
                return;

            if (ControlFocus is TextBox)
            {
                var control = (TextBox)ControlFocus;
                // Caret, selection and text are all read before any write, because assigning Text
                // moves the caret.
                int actualStart = control.SelectionStart;
                int actualLength = control.SelectionLength;
                string actualContent = control.Text;
                string textAfterInsertIndex;
                bool lastCharacter = false;
                string actualText;

                // True for an empty box with the caret at 0, or for a caret after the last
                // character with nothing selected. In that case the caret is later put at the end
                // instead of being computed from actualStart.
                if ((actualStart == 0 && actualLength == 0 && actualContent.Length == 0)
                    || (actualStart == actualContent.Length && actualLength == 0))
                    lastCharacter = true;

                // With no selection the key is inserted and nothing is removed. A null Content
                // adds nothing, since string concatenation treats null as empty.
                if (actualLength == 0)//SIN SELECCION DE TEXTO
                {
                    // Caret at the very start: the key goes in front, so "bc" with key X becomes
                    // "Xbc".
                    if (actualStart == 0)
                    {
                        if (ControlFocus is TextBox)
                            ((TextBox)ControlFocus).Text = ((Button)sender).Content?.ToString() + actualContent;
                        else if (ControlFocus is PasswordBox)
                            ((PasswordBox)ControlFocus).Password = ((Button)sender).Content?.ToString() + actualContent;
                    }
                    else if (actualStart > 0 && actualStart < actualContent.Length)
                    {
                        // Caret strictly inside the text: the text is split at the caret. For
                        // example, "abc" at 1 gives "a" and "bc", and becomes "aXbc" after
                        // inserting X.
                        var textBeforeInsertIndex = actualContent.Substring(0, actualStart);
                        textAfterInsertIndex = actualContent.Substring(actualStart);
                        actualText = textBeforeInsertIndex + ((Button)sender).Content?.ToString() + textAfterInsertIndex;

                        if (ControlFocus is TextBox)
                            ((TextBox)ControlFocus).Text = actualText;
                        else if (ControlFocus is PasswordBox)
                            ((PasswordBox)ControlFocus).Password = actualText;
                    }
                    else if (actualStart == actualContent.Length)
                    {
                        // Caret at the end: plain append.
                        if (ControlFocus is TextBox)
                            ((TextBox)ControlFocus).Text += ((Button)sender).Content?.ToString();
                        else if (ControlFocus is PasswordBox)
                            ((PasswordBox)ControlFocus).Password += ((Button)sender).Content?.ToString();
                    }
                }
                else //CON SELECCION DE TEXTO
                {
                    // A selection is replaced by the key. "abcd" with start 1 and length 2 keeps
                    // "a" and "d" and becomes "aXd", with the caret then moved to 2.
                    var textBeforeInsertIndex = actualContent.Substring(0, actualStart);
                    textAfterInsertIndex = actualContent.Substring(actualStart + actualLength);
                    actualText = textBeforeInsertIndex + ((Button)sender).Content?.ToString() + textAfterInsertIndex;

                    if (ControlFocus is TextBox)
                        ((TextBox)ControlFocus).Text = actualText;
                    else if (ControlFocus is PasswordBox)
                        ((PasswordBox)ControlFocus).Password = actualText;
                }

                ///Set Keyboard Control Focus Value
                CtrlContent.Text = ControlFocus is TextBox ? ((TextBox)ControlFocus).Text : ((PasswordBox)ControlFocus).Password;

                //CAMBIANDO LA POSICION DEL CURSOR A LA LETRA NUEVA 
                control.SelectionStart = lastCharacter ? (control.Text.Length + 1) : actualStart + (((Button)sender).Content?.ToString() ?? "").Length;
                // Replacing Text moves the caret, so it is set again after the write. Typing at
                // the end puts it past the new character; elsewhere it moves from actualStart to
                // just past the inserted character. For example, "ab" with the caret at 1 and key
                // X gives "aXb" with the caret at 2, so the next key follows the X.
                CtrlContent.SelectionStart = lastCharacter ? (CtrlContent.Text.Length + 1) : actualStart + (((Button)sender).Content?.ToString() ?? "").Length;
            }
            else if (ControlFocus is PasswordBox)
            {
                ((PasswordBox)ControlFocus).Password += ((Button)sender).Content?.ToString();
                // A PasswordBox exposes no caret, so keys are always appended there. The mirror
                // box is emptied instead of showing the password.
                CtrlContent.Text = string.Empty;
            }
        }
        /// <summary>
        /// Backspace-style delete. Without a selection it removes the character before the caret,
        /// and with one it removes the selection. It then places the caret through positionCursor.
        /// </summary>
        private void btnSupr_Click(object sender, RoutedEventArgs e)
        {
            if (ControlFocus == null)
                return;

            if (ControlFocus is TextBox)
            {
                var control = (TextBox)ControlFocus;
                int actualStart = control.SelectionStart;
                // Stays 0 when nothing is removed, for example with the caret at the start or an
                // empty box, so the caret then ends at the start.
                int positionCursor = 0;
                int actualLength = control.SelectionLength;
                string actualContent = control.Text;

                string textAfterInsertIndex;
                string actualText;

                if (actualLength == 0)//SIN SELECCION DE TEXTO
                {
                    // Caret inside the text: "abc" with the caret at 2 drops the "b" to give "ac"
                    // and leaves the caret at 1. A caret at 0 matches neither branch, so nothing
                    // is deleted.
                    if (actualStart > 0 && actualStart < actualContent.Length)
                    {
                        var textBeforeInsertIndex = actualContent.Substring(0, actualStart - 1);
                        textAfterInsertIndex = actualContent.Substring(actualStart);
                        actualText = textBeforeInsertIndex + textAfterInsertIndex;

                        positionCursor = (actualStart - 1);

                        if (ControlFocus is TextBox)
                            ((TextBox)ControlFocus).Text = actualText;
                        else if (ControlFocus is PasswordBox)
                            ((PasswordBox)ControlFocus).Password = actualText;
                    }
                    else if (actualContent.Length > 0 && actualStart == actualContent.Length)
                    {
                        // Caret at the end of non-empty text: the last character is dropped and
                        // the caret goes to the new end.
                        positionCursor = actualContent.Length - 1;
                        if (ControlFocus is TextBox)
                            ((TextBox)ControlFocus).Text = actualContent.Substring(0, actualContent.Length - 1);
                        else if (ControlFocus is PasswordBox)
                            ((PasswordBox)ControlFocus).Password = actualContent.Substring(0, actualContent.Length - 1);
                    }

                }
                else //CON SELECCION DE TEXTO
                {
                    // The selected range is cut out and the caret goes where it began, so "abcd"
                    // with start 1 and length 2 gives "ad" with the caret at 1.
                    var textBeforeInsertIndex = actualContent.Substring(0, actualStart);
                    textAfterInsertIndex = actualContent.Substring(actualStart + actualLength);
                    actualText = textBeforeInsertIndex + textAfterInsertIndex;

                    positionCursor = actualStart;
                    if (ControlFocus is TextBox)
                        ((TextBox)ControlFocus).Text = actualText;
                    else if (ControlFocus is PasswordBox)
                        ((PasswordBox)ControlFocus).Password = actualText;
                }
                // The mirror is refreshed before the caret is set on both boxes, since writing
                // Text moves the caret.
                CtrlContent.Text = ControlFocus is TextBox ? ((TextBox)ControlFocus).Text : ((PasswordBox)ControlFocus).Password;
                control.SelectionStart = positionCursor;
                CtrlContent.SelectionStart = positionCursor;
            }
            else if (ControlFocus is PasswordBox)
            {
                ((PasswordBox)ControlFocus).Password = ((PasswordBox)ControlFocus).Password.Length > 0 ? ((PasswordBox)ControlFocus).Password.Substring(0, ((PasswordBox)ControlFocus).Password.Length - 1) : "";
                // Password edits never reach the mirror box; an empty password simply stays empty.
                CtrlContent.Text = string.Empty;
            }
        }
        private void btnEnter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no subscriber the event is null and this call throws. That exception, like
                // any thrown by a subscriber, is caught and ignored, so the press then does
                // nothing.
                OnEnter();
            }
            catch(Exception ex)
            {

            }
        }
        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // With no target set there is nothing to clear.
            if (ControlFocus == null)
                return;

            // Empties the target. For a PasswordBox the mirror line below then also ends up empty,
            // so no password is shown.
            if (ControlFocus is TextBox)
                ((TextBox)ControlFocus).Text = "";
            else if (ControlFocus is PasswordBox)
                ((PasswordBox)ControlFocus).Password = "";
            ///Set Keyboard Control Focus Value
            CtrlContent.Text = ControlFocus is TextBox ? ((TextBox)ControlFocus).Text : ((PasswordBox)ControlFocus).Password;
        }
        private void btnTab_Click(object sender, RoutedEventArgs e)
        {
            // Moves focus forward until the focused element is exactly of type TextBox, or is a
            // PasswordBox. Subclasses do not stop the loop.
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            // Where focus was when Tab was pressed. Coming back to it means the walk has gone all
            // the way round.
            var startElement = Keyboard.FocusedElement;
            // Cleared on each press so that the previous press's element cannot stop this walk at
            // its first step.
            lastElementWithFocus = null;
        
            do
            {
                var focusedElement = Keyboard.FocusedElement as UIElement;
                // lastElementWithFocus keeps focus from being moved twice away from the same
                // element in one press. Focus that cannot move on, or that comes back round to
                // where the press started, ends the loop.
                if (focusedElement == null || focusedElement == lastElementWithFocus || !focusedElement.MoveFocus(tRequest) || Keyboard.FocusedElement == startElement)
                    break;
                lastElementWithFocus = focusedElement;
            }while (Keyboard.FocusedElement?.GetType() != typeof(TextBox) && !(Keyboard.FocusedElement is PasswordBox));

            // Uses "is" rather than the exact type, so a TextBox subclass on which the walk
            // stopped early still becomes the target. If focus ends on anything else, ControlFocus
            // keeps its old value.
            if (Keyboard.FocusedElement is TextBox)
            {
                // The cast selects the TextBox overload, so CtrlTitle shows that box's Tag.
                SetControlFocus((TextBox)Keyboard.FocusedElement);
                CtrlContent.Text = ((TextBox)ControlFocus).Text;
            }
            else if (Keyboard.FocusedElement is PasswordBox)
            {
                SetControlFocus((PasswordBox)Keyboard.FocusedElement);
                // As with the keys, the mirror box never shows a password.
                CtrlContent.Text = string.Empty;
            }
        }
        private void btnEsc_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same pattern as Enter: a null OnEsc or a failing subscriber is caught and
                // ignored.
                OnEsc();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// General overload for callers holding a Control. A non-null Tag is read through a TextBox
        /// or PasswordBox cast, so only those two types should be passed when a Tag is set.
        /// </summary>
        public void SetControlFocus(Control controlFocus)
        {
            ControlFocus = controlFocus;//ELEMENTO SELECCIONADO
            // Also asks for keyboard focus on the target, which gives btnTab_Click its starting
            // point.
            controlFocus.Focus();
            // The target's Tag text becomes the title shown with the keys; without a Tag the title
            // is blanked.
            if (ControlFocus.Tag != null)
                CtrlTitle.Content = (ControlFocus is TextBox ? ((TextBox)ControlFocus).Tag.ToString() : ((PasswordBox)ControlFocus).Tag.ToString());
            else
                CtrlTitle.Content = "";
        }
        /// <summary>
        /// Picked by overload resolution when the argument's static type is PasswordBox. It does
        /// what the Control overload does, without the type test.
        /// </summary>
        public void SetControlFocus(PasswordBox controlFocus)
        {
            ControlFocus = controlFocus;//ELEMENTO SELECCIONADO
            controlFocus.Focus();
            if (((PasswordBox)ControlFocus).Tag != null)
                CtrlTitle.Content = ((PasswordBox)ControlFocus).Tag.ToString();
            else
                CtrlTitle.Content = "";
        }
        /// <summary>
        /// Picked when the argument's static type is TextBox, as in btnTab_Click.
        /// </summary>
        public void SetControlFocus(TextBox controlFocus)
        {
            ControlFocus = controlFocus;//ELEMENTO SELECCIONADO
            controlFocus.Focus();
            if (((TextBox)ControlFocus).Tag != null)
                CtrlTitle.Content = ((TextBox)ControlFocus).Tag.ToString();
            else
                CtrlTitle.Content = "";
        }
        private void btnLetterType_Click(object sender, RoutedEventArgs e)
        {    
            // The case is read from btnA alone. If it shows "A", every letter is lowered;
            // otherwise every letter is raised, so one press flips the whole set, Ñ included.
            var typeChange = btnA.Content.ToString() == "A" ? "l" : "u"; ///l = lower, u = UPPER
            setLowerOrUpper(btnA, typeChange);
            setLowerOrUpper(btnB, typeChange);
            setLowerOrUpper(btnC, typeChange);
            setLowerOrUpper(btnD, typeChange);
            setLowerOrUpper(btnE, typeChange);
            setLowerOrUpper(btnF, typeChange);
            setLowerOrUpper(btnG, typeChange);
            setLowerOrUpper(btnH, typeChange);
            setLowerOrUpper(btnI, typeChange);
            setLowerOrUpper(btnJ, typeChange);
            setLowerOrUpper(btnK, typeChange);
            setLowerOrUpper(btnL, typeChange);
            setLowerOrUpper(btnM, typeChange);
            setLowerOrUpper(btnN, typeChange);
            setLowerOrUpper(btnÑ, typeChange);
            setLowerOrUpper(btnO, typeChange);
            setLowerOrUpper(btnP, typeChange);
            setLowerOrUpper(btnQ, typeChange);
            setLowerOrUpper(btnR, typeChange);
            setLowerOrUpper(btnS, typeChange);
            setLowerOrUpper(btnT, typeChange);
            setLowerOrUpper(btnU, typeChange);
            setLowerOrUpper(btnV, typeChange);
            setLowerOrUpper(btnW, typeChange);
            setLowerOrUpper(btnX, typeChange);
            setLowerOrUpper(btnY, typeChange);
            setLowerOrUpper(btnZ, typeChange);
        }
        private void setLowerOrUpper(Button button, string type)
        {
            // "l" lowers the caption and any other value raises it.
            button.Content = type == "l" ? button.Content.ToString().ToLower() : button.Content.ToString().ToUpper();
        }
        #endregion

        #region Destructor
        /// <summary>
        /// Unhooks each key's Click handler and clears most button fields. Afterwards the case
        /// toggle and other members that touch those fields can no longer run, so this call belongs
        /// at the end of the control's use.
        /// </summary>
        public void Dispose()
        {
            btnA.Click -= Button_Click; btnA = null;
            btnB.Click -= Button_Click; btnB = null;
            btnC.Click -= Button_Click; btnC = null;
            btnD.Click -= Button_Click; btnD = null;
            btnE.Click -= Button_Click; btnE = null;
            btnF.Click -= Button_Click; btnF = null;
            btnG.Click -= Button_Click; btnG = null;
            btnH.Click -= Button_Click; btnH = null;
            btnI.Click -= Button_Click; btnI = null;
            btnJ.Click -= Button_Click; btnJ = null;
            btnK.Click -= Button_Click; btnK = null;
            btnL.Click -= Button_Click; btnL = null;
            btnM.Click -= Button_Click; btnM = null;
            btnN.Click -= Button_Click; btnN = null;
            btnÑ.Click -= Button_Click; btnÑ = null;
            btnO.Click -= Button_Click; btnO = null;
            btnP.Click -= Button_Click; btnP = null;
            btnQ.Click -= Button_Click; btnQ = null;
            btnR.Click -= Button_Click; btnR = null;
            btnS.Click -= Button_Click; btnS = null;
            btnT.Click -= Button_Click; btnT = null;
            btnU.Click -= Button_Click; btnU = null;
            btnV.Click -= Button_Click; btnV = null;
            btnW.Click -= Button_Click; btnW = null;
            btnX.Click -= Button_Click; btnX = null;
            btnY.Click -= Button_Click; btnY = null;
            btnZ.Click -= Button_Click; btnZ = null;
            btnUnderscore.Click -= Button_Click; btnUnderscore = null;
            btnSlash.Click -= Button_Click; btnSlash = null;
            btnLetterType.Click -= btnLetterType_Click; btnLetterType = null;
            btnArr.Click -= Button_Click; btnArr = null;
            btn0.Click -= Button_Click; btn0 = null;
            btn1.Click -= Button_Click; btn1 = null;
            btn2.Click -= Button_Click; btn2 = null;
            btn3.Click -= Button_Click; btn3 = null;
            btn4.Click -= Button_Click; btn4 = null;
            btn5.Click -= Button_Click; btn5 = null;
            btn6.Click -= Button_Click; btn6 = null;
            btn7.Click -= Button_Click; btn7 = null;
            btn8.Click -= Button_Click; btn8 = null;
            btn9.Click -= Button_Click; btn9 = null;
            btnEsc.Click -= btnEsc_Click;
            btnSupr.Click -= btnSupr_Click; btnSupr = null;
            btnClear.Click -= btnClear_Click; btnClear = null;
            btnPoint.Click -= Button_Click; btnPoint = null;
            btnEnter.Click -= btnEnter_Click; btnEnter = null;
        }
        #endregion
    }
}
