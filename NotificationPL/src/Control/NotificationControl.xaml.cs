/*
 * A WPF user control that shows one toast. Its dependency properties hold the toast's kind, title,
 * message, button texts, button mask and checkbox state. The constructor creates the five commands
 * and sets defaults, then makes the control its own DataContext so that bindings in its markup
 * resolve against these members. A caller plugs callbacks into the On...Command properties and
 * sets a ToastController. Each command logs and runs its callback; for the body and both buttons
 * it then calls ExecuteClose, which hides the window and tells the controller. Two converters turn
 * a Notification kind into an accent brush and an icon path.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using MiteVelToolkit.APIs.Notification;
using MiteVelToolkit.BaseClasses;

namespace NotificationPL.Control
{
    /// <summary>
    /// Interaction logic for NotificationControl.xaml
    /// </summary>
    public partial class NotificationControl : UserControl
    {
        /// <summary>
        /// Parameterless callback. Inside this class the name hides System.Action, so the tool and
        /// button callback properties use this type, and method groups or lambdas convert to it
        /// directly.
        /// </summary>
        public delegate void Action();
        /// <summary>
        /// Callback for a click on the toast body; it receives the toast's Parameter string.
        /// </summary>
        public delegate void ActionParam(string action);

        /// <summary>
        /// Registered without metadata, so until set each property holds its type's default:
        /// Normal, false, 0u, or null for the strings.
        /// </summary>
        public static readonly DependencyProperty NotificationTypeProperty = DependencyProperty.Register(
            "NotificationType",
            typeof(Notification),
            typeof(NotificationControl));

        public static readonly DependencyProperty ShowToolProperty = DependencyProperty.Register(
            "ShowTool",
            typeof(bool),
            typeof(NotificationControl));

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            "Message",
            typeof(string),
            typeof(NotificationControl));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title",
            typeof(string),
            typeof(NotificationControl));

        /// <summary>
        /// Button mask that NotificationView builds as flags: 1 for the first button and 2 for the
        /// second, so 3 means both and 0 means none.
        /// </summary>
        public static readonly DependencyProperty ButtonSetProperty = DependencyProperty.Register(
            "ButtonSet",
            typeof(uint),
            typeof(NotificationControl));

        /// <summary>
        /// The constructor never sets the button texts, so they stay null unless the caller assigns
        /// them.
        /// </summary>
        public static readonly DependencyProperty Button1TextProperty = DependencyProperty.Register(
            "Button1Text",
            typeof(string),
            typeof(NotificationControl));

        public static readonly DependencyProperty Button2TextProperty = DependencyProperty.Register(
            "Button2Text",
            typeof(string),
            typeof(NotificationControl));

        public static readonly DependencyProperty ShowCheckboxProperty = DependencyProperty.Register(
            "ShowCheckbox",
            typeof(bool),
            typeof(NotificationControl));

        /// <summary>
        /// Checkbox state; NotificationView reads it when a button is clicked and reports it with
        /// that button's text.
        /// </summary>
        public static readonly DependencyProperty DoNotShowCheckedProperty = DependencyProperty.Register(
            "DoNotShowChecked",
            typeof(bool),
            typeof(NotificationControl));

        /// <summary>
        /// Callbacks supplied by the caller; while one is null, its command only writes the trace
        /// line and leaves the toast open.
        /// </summary>
        private Action _onToolCommand;
        private ActionParam _onClientAreaCommand;
        private Action _onButton1Command;
        private Action _onButton2Command;

        public DelegateCommand _clientAreaCommand;
        public DelegateCommand _button1Command;
        public DelegateCommand _button2Command;
        public DelegateCommand _toolCommand;
        public DelegateCommand _closeCommand;


        public NotificationControl()
        {
            InitializeComponent();

            _toolCommand = new DelegateCommand(ExecuteTool);
            _closeCommand = new DelegateCommand(ExecuteClose);

            // Every command exists before DataContext is assigned at the end, so bindings never
            // see a null command.
            _clientAreaCommand = new DelegateCommand(ExecuteClientArea);
            _button1Command = new DelegateCommand(ExecuteButton1);
            _button2Command = new DelegateCommand(ExecuteButton2);

            this.ButtonSet = 0;

            this.NotificationType = Notification.Normal;

            this.ShowTool = false;

            this.Message = string.Empty;
            // Default title. The callers in NotificationView build toasts without assigning Title,
            // so this is the text they show.
            this.Title = "PELVOVAN Care";

            this.ShowCheckbox = false;
            this.DoNotShowChecked = false;

            // Making the control its own DataContext lets bindings in its markup reach Message,
            // Title, the commands and the other properties by name.
            this.DataContext = this;
        }

        public Notification NotificationType
        {
            get { return (Notification)GetValue(NotificationTypeProperty); }
            set { SetValue(NotificationTypeProperty, value); }
        }
        public bool ShowTool
        {
            get { return (bool)GetValue(ShowToolProperty); }
            set { SetValue(ShowToolProperty, value); }
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public uint ButtonSet
        {
            get { return (uint)GetValue(ButtonSetProperty); }
            set { SetValue(ButtonSetProperty, value); }
        }

        public string Button1Text
        {
            get { return (string)GetValue(Button1TextProperty); }
            set { SetValue(Button1TextProperty, value); }
        }

        public string Button2Text
        {
            get { return (string)GetValue(Button2TextProperty); }
            set { SetValue(Button2TextProperty, value); }
        }

        public bool ShowCheckbox
        {
            get { return (bool)GetValue(ShowCheckboxProperty); }
            set { SetValue(ShowCheckboxProperty, value); }
        }

        public bool DoNotShowChecked
        {
            get { return (bool)GetValue(DoNotShowCheckedProperty); }
            set { SetValue(DoNotShowCheckedProperty, value); }
        }

        /// <summary>
        /// Plain CLR property, not a dependency property, passed to OnClientAreaCommand;
        /// NotificationView sets it to the action string together with that callback.
        /// </summary>
        public string Parameter { get; set; }

        public Action OnToolCommand
        {
            get { return _onToolCommand; }
            set { _onToolCommand = value;}
        }

        public ActionParam OnClientAreaCommand
        {
            get { return _onClientAreaCommand; }
            set { _onClientAreaCommand = value; }
        }

        public Action OnButton1Command
        {
            get { return _onButton1Command; }
            set { _onButton1Command = value; }
        }

        public Action OnButton2Command
        {
            get { return _onButton2Command; }
            set { _onButton2Command = value; }
        }

        /// <summary>
        /// The tool and close commands are exposed as ICommand and the other three as
        /// DelegateCommand; each getter returns the same instance every time.
        /// </summary>
        public ICommand ToolCommand
        {
            get { return _toolCommand; } 
        }

        public ICommand CloseCommand
        {
            get { return _closeCommand; }
        }

        public DelegateCommand ClientAreaCommand
        {
            get { return _clientAreaCommand; }
        }

        public DelegateCommand Button1Command
        {
            get { return _button1Command; }
        }

        public DelegateCommand Button2Command
        {
            get { return _button2Command; }
        }

        /// <summary>
        /// Optional: NotificationView passes its host, which may be null, and every use here is
        /// guarded, so closing and hovering simply skip the controller.
        /// </summary>
        public IToastController ToastController { get; set; }

        /// <summary>
        /// The toast closes only when a callback exists. The callback runs first with Parameter,
        /// then ExecuteClose hides the window; without a callback, a body click only logs.
        /// </summary>
        public void ExecuteClientArea()
        {
            Trace.WriteLine("NotificationControl: Execute Client area click");
            if (null != OnClientAreaCommand)
            {
                OnClientAreaCommand(this.Parameter);
                ExecuteClose();
            }
        }

        /// <summary>
        /// Unlike the body and button commands, the tool command never closes the toast, so the
        /// toast stays up after the tool callback runs.
        /// </summary>
        public void ExecuteTool()
        {
            Trace.WriteLine("NotificationControl: Execute Tool Command");
            if (null != OnToolCommand)
            {
                OnToolCommand();
            }
        }

        /// <summary>
        /// Runs the callback, then closes. With no callback the click runs nothing and does not
        /// close the toast; ExecuteButton2 follows the same pattern.
        /// </summary>
        public void ExecuteButton1()
        {
            Trace.WriteLine("NotificationControl: Execute Button1 Command");
            if (null != OnButton1Command)
            {
                OnButton1Command();
                ExecuteClose();
            }
        }

        public void ExecuteButton2()
        {
            Trace.WriteLine("NotificationControl: Execute Button2 Command");
            if (null != OnButton2Command)
            {
                OnButton2Command();
                ExecuteClose();
            }
        }

        /// <summary>
        /// Hides the hosting window at once, then lets its controller close it, so that the next
        /// toast may show. Hiding does nothing if the control is not yet inside a window.
        /// </summary>
        public void ExecuteClose()
        {
            Trace.WriteLine("NotificationControl: Execute Close Command");
            Window window = Window.GetWindow(this);
            if(null != window)
                window.Visibility = Visibility.Hidden;
            // The controller is told even when no window was found, so it can move on to the next
            // toast.
            if (null != ToastController)
                ToastController.ToastClosed();
        }

        /// <summary>
        /// Pairs with OnMouseLeave: entering asks the controller to stop the toast animation and
        /// leaving asks it to restart, so the animation is paused only while the pointer is over
        /// the control.
        /// </summary>
        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (null != ToastController)
            {
                ToastController.StopToastAnimation();
            }
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (null != ToastController)
            {
                ToastController.RestartToastAnimation();
            }
        }
    }

    #region Value Converters

    /// <summary>
    /// Warning and Error get an orange brush, RGB(246,146,30); every other kind (Normal,
    /// Information, Shield and Help) gets RGB(235,0,139). A new brush is made on each call.
    /// </summary>
    [ValueConversion(typeof(Notification), typeof(string))]
    public class NotificationToColorSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing throws if value is null or is not a Notification.
            Notification notification = (Notification)value;

            switch (notification)
            {
                case Notification.Warning:
                case Notification.Error:
                    {
                        return new SolidColorBrush(Color.FromRgb(246, 146, 30));
                    }
                default:
                    {
                        return new SolidColorBrush(Color.FromRgb(235, 0, 139));
                    }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both converters are one-way; converting back throws.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Maps Warning, Error, Information and Help to relative image paths; Normal and Shield match
    /// no case and return an empty string.
    /// </summary>
    [ValueConversion(typeof(Notification), typeof(string))]
    class NotificationToImageSourceConverter : IValueConverter
    {
        /// <summary>
        /// Explicit interface implementation, so on this internal class Convert can be reached only
        /// through an IValueConverter reference, which is how WPF bindings call it.
        /// </summary>
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Notification notification = (Notification)value;
            string source = string.Empty;

            switch (notification)
            {
                case Notification.Warning:
                    {
                        source = "../Assets/warning_16.png";
                        break;
                    }
                case Notification.Error:
                    {
                        source = "../Assets/Error_16.png";
                        break;
                    }
                case Notification.Information:
                    {
                        source = "../Assets/Information_16.png";
                        break;
                    }
                case Notification.Help:
                    {
                        source = "../Assets/question_16.png";
                        break;
                    }
            }

            return source;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    #endregion
}
