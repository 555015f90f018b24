/*
 * Provides an on-screen keyboard that turns button taps into input for the element holding
 * keyboard focus. The constructor collects the buttons from the rows of allKeysGrid, wires them
 * all to one click handler, and tags each one with either a Key or a one-character string.
 * Clicking a Key-tagged button injects a KeyDown event through the input manager, and clicking any
 * other button injects its Content as text. setFocusOn records the target element, and majSwitch
 * returns focus to that element after it rewrites the string tags to upper or lower case.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Management;
using System.ComponentModel;
using System.Windows.Forms.Integration;


namespace PlatinumView
{
    public partial class PrinerexOnScreenKeyboard : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Every PlatinumItemButton found in the rows; majSwitch walks this same list, so a button
        /// not added here is never re-cased.
        /// </summary>
        private List<PlatinumItemButton> keyCollection = new List<PlatinumItemButton>();
        /// <summary>
        /// Set only by setFocusOn and focused again after each caps-lock change.
        /// </summary>
        private IInputElement focusedInputElement;
        public event PropertyChangedEventHandler PropertyChanged;
        public static readonly DependencyProperty NumericOnlyProperty = DependencyProperty.Register("NumericOnly", typeof(bool), typeof(PrinerexOnScreenKeyboard));
        
        private void onPropertyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        //binding pour le "NumericOnly"
        public bool NumericOnly
        {
            get { return (bool)GetValue(NumericOnlyProperty); }
            set
            {
                SetValue(NumericOnlyProperty, value);
                onPropertyChanged("NumericOnly");
            }
        }        

        public PrinerexOnScreenKeyboard()
        {
            InitializeComponent();

            // Expects each direct child of allKeysGrid to be a Panel holding one row of keys; a
            // child of another type makes this cast throw outside the try block.
            foreach (System.Windows.Controls.Panel rowChildren in allKeysGrid.Children)
            {
                foreach (var button in rowChildren.Children)
                {
                    // A row child that is not a PlatinumItemButton makes the cast throw; the
                    // exception is swallowed, so that child is skipped.
                    try
                    {
                        PlatinumItemButton element = (PlatinumItemButton)button;
                        keyCollection.Add(element);
                        element.DataContext = button;
                    }
                    catch (Exception) { }
                }
            }

            foreach (var element in keyCollection)
            {
                element.Click += new RoutedEventHandler(buttonElement_Click);
                element.FontSize = 18;
            }

            // Buttons tagged with a Key are sent as key presses, and buttons tagged with a string
            // are the only ones majSwitch re-cases. Backspace, Delete and the arrow keys are
            // tagged twice, once more for the numeric buttons.
            backspaceButton.AttachedObject = Key.Back;
            spaceButton.AttachedObject = Key.Space;
            tabButton.AttachedObject = Key.Tab;
            suprButton.AttachedObject = Key.Delete;
            rightButton.AttachedObject = Key.Right;
            leftButton.AttachedObject = Key.Left;
            aButton.AttachedObject = "a";
            bButton.AttachedObject = "b";
            cButton.AttachedObject = "c";
            dButton.AttachedObject = "d";
            eButton.AttachedObject = "e";
            fButton.AttachedObject = "f";
            gButton.AttachedObject = "g";
            hButton.AttachedObject = "h";
            iButton.AttachedObject = "i";
            jButton.AttachedObject = "j";
            kButton.AttachedObject = "k";
            lButton.AttachedObject = "l";
            mButton.AttachedObject = "m";
            nButton.AttachedObject = "n";
            oButton.AttachedObject = "o";
            pButton.AttachedObject = "p";
            qButton.AttachedObject = "q";
            rButton.AttachedObject = "r";
            sButton.AttachedObject = "s";
            tButton.AttachedObject = "t";
            uButton.AttachedObject = "u";
            vButton.AttachedObject = "v";
            wButton.AttachedObject = "w";
            xButton.AttachedObject = "x";
            yButton.AttachedObject = "y";
            zButton.AttachedObject = "z";
            virguleButton.AttachedObject = ",";
            moinsButton.AttachedObject = "-";
            zeroButton.AttachedObject = "0";
            oneButton.AttachedObject = "1";
            twoButton.AttachedObject = "2";
            threeButton.AttachedObject = "3";
            fourButton.AttachedObject = "4";
            fiveButton.AttachedObject = "5";
            sixButton.AttachedObject = "6";
            sevenButton.AttachedObject = "7";
            eightButton.AttachedObject = "8";
            nineButton.AttachedObject = "9";
            pointButton.AttachedObject = ".";
            slashButton.AttachedObject = "/";
            antiSlashButton.AttachedObject = @"\";
            andButton.AttachedObject = "&";
            questionButton.AttachedObject = "?";
            underscoreButton.AttachedObject = "_";
            numericBackspaceButton.AttachedObject = Key.Back;
            numericRightButton.AttachedObject = Key.Right;
            numericLeftButton.AttachedObject = Key.Left;
            numericDeleteButton.AttachedObject = Key.Delete;
        }

        /// <summary>
        /// Stores the target, gives it keyboard focus and makes the keyboard visible; this method
        /// never hides it.
        /// </summary>
        public void setFocusOn(IInputElement elementToFocusOn)
        {
            focusedInputElement = elementToFocusOn;
            Keyboard.Focus(focusedInputElement);
            Visibility = Visibility.Visible;
        }

        private void buttonElement_Click(object sender, RoutedEventArgs e)
        {
            // Marks Click handled so it stops bubbling to the keyboard's ancestors.
            e.Handled = true;
            var button = (PlatinumItemButton)sender;

            if (button.AttachedObject is Key)
            {
                var key = (Key)button.AttachedObject;
                // Builds a KeyDown event with timestamp 0 from the primary keyboard's active
                // source and pushes it through the input pipeline, which routes it to the focused
                // element like a physical key press.
                var keyEventArgs = new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, key);
                keyEventArgs.RoutedEvent = Keyboard.KeyDownEvent;
                InputManager.Current.ProcessInput(keyEventArgs);
            }
            else
            {
                // The text comes from Content, not AttachedObject, and the cast requires Content
                // to be a string; a button whose Content is "A" inserts "A".
                var stringValue = (string)button.Content;
                var textEvent = new TextCompositionEventArgs(
                    Keyboard.PrimaryDevice,
                    new TextComposition(InputManager.Current, Keyboard.FocusedElement, stringValue));
                textEvent.RoutedEvent = TextInputEvent;
                InputManager.Current.ProcessInput(textEvent);
            }
        }

        /// <summary>
        /// The toggle button has already flipped IsChecked when Click fires, so only the re-casing
        /// is left to do.
        /// </summary>
        private void capsLockButton_Clicked(object sender, RoutedEventArgs e)
        {
            majSwitch();
        }

        public void switchCapsLock()
        {
            // Flips the toggle from code; a null IsChecked stays null under negation and is then
            // read as off.
            capsLockButton.IsChecked = (!capsLockButton.IsChecked);
            majSwitch();
        }

        private void majSwitch()
        {
            foreach (var element in keyCollection)
            {
                if (element.AttachedObject is String)
                {
                    String tempString = (String)element.AttachedObject;
                    String newValue = "";
                    // Convert.ToBoolean reads a null IsChecked as false. Digits and symbols such
                    // as "1" or "/" come back unchanged from ToUpper and ToLower, so only letters
                    // change.
                    bool isCapsLock = Convert.ToBoolean(capsLockButton.IsChecked);
                    if (isCapsLock == true)
                    {
                        newValue = tempString.ToUpper();
                    }
                    else
                    {
                        newValue = tempString.ToLower();
                    }
                    element.AttachedObject = newValue;
                }
            }
            //Force focus to look like new textBox
            Keyboard.Focus(focusedInputElement);
        }
    }
}
