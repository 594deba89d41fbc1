/*
 * Button that can be clicked by touch. A touch down arms it; a touch up while armed raises Click
 * and runs Command with a null parameter, marking both touch events handled.
 */
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace MiteVel.Controls
{
    public class TouchPushButton : Button
    {
        /// <summary>
        /// A touch up with no touch down before it on this button does nothing.
        /// </summary>
        private bool _isButtonDown;

        public TouchPushButton()
        {
            TouchUp += OnTouchUp;
            TouchDown += OnTouchDown;
        }

        private void OnTouchUp(object sender, TouchEventArgs e)
        {
            if (_isButtonDown)
            {
                _isButtonDown = false;
                e.Handled = true;
                this.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));

                if (Command != null)
                {
                    // Executes with null rather than CommandParameter.
                    Command.Execute(null);
                }
            }
        }

        private void OnTouchDown(object sender, TouchEventArgs e)
        {
            _isButtonDown = true;
            e.Handled = true;
        }
    }
}
