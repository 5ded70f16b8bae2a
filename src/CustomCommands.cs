/*
 * Declares keyboard-driven WPF routed commands, each carrying exactly one key gesture, so windows
 * can handle input through CommandBindings instead of raw key events. The arrow keys drive four
 * user-input commands, Return and Escape start and stop, and function keys reach the other views.
 * Each command is a static readonly instance created once, on first use of the class, and shared
 * by every binding that references it. Like any RoutedUICommand, it does nothing until an element
 * on the focus route registers a CommandBinding for it.
 */
using System.Windows.Input;

namespace ZentralAudiometer
{
    public static class CustomCommands
    {
        /// <summary>
        /// KeyGesture accepts arrow keys, function keys, Return and Escape without a modifier, but
        /// a plain letter or digit key would make the constructor throw NotSupportedException, so
        /// such a gesture needs a modifier added.
        /// </summary>
        public static readonly RoutedUICommand UserInputLeft = new RoutedUICommand(
            "UserInputLeft", "UserInputLeft", typeof(CustomCommands),
        new InputGestureCollection(){
                new KeyGesture(Key.Left)
            });

        public static readonly RoutedUICommand UserInputRight = new RoutedUICommand(
           "UserInputRight", "UserInputRight", typeof(CustomCommands),
        new InputGestureCollection(){
                new KeyGesture(Key.Right)
            });

        public static readonly RoutedUICommand UserInputMiddle = new RoutedUICommand(
            "UserInputMiddle", "UserInputMiddle", typeof(CustomCommands),
        new InputGestureCollection(){
                new KeyGesture(Key.Down)
            });

        public static readonly RoutedUICommand UserInputRepeat = new RoutedUICommand(
            "UserInputRepeat", "UserInputRepeat", typeof(CustomCommands),
        new InputGestureCollection(){
                new KeyGesture(Key.Up)
            });

        public static readonly RoutedUICommand Start = new RoutedUICommand(
            "Start", "Start", typeof(CustomCommands),
        new InputGestureCollection(){
                new KeyGesture(Key.Return)
            });

        public static readonly RoutedUICommand Stop = new RoutedUICommand(
            "Stop", "Stop", typeof(CustomCommands),
        new InputGestureCollection(){
                new KeyGesture(Key.Escape)
            });

        public static readonly RoutedUICommand Help = new RoutedUICommand(
            "Help", "Help", typeof(CustomCommands),
        new InputGestureCollection(){
                new KeyGesture(Key.F1)
            });

        /// <summary>
        /// Shares F1 with Help, and only the Control modifier tells them apart, so removing it
        /// would give two commands the same gesture.
        /// </summary>
        public static readonly RoutedUICommand ProblemReport = new RoutedUICommand(
            "ProblemReport", "ProblemReport", typeof(CustomCommands),
        new InputGestureCollection(){
                new KeyGesture(Key.F1, ModifierKeys.Control)
            });

        public static readonly RoutedUICommand ClientData = new RoutedUICommand(
            "ClientData", "ClientData", typeof(CustomCommands),
        new InputGestureCollection(){
                new KeyGesture(Key.F2)
            });

        public static readonly RoutedUICommand HeadphoneTest = new RoutedUICommand(
            "HeadphoneTest", "HeadphoneTest", typeof(CustomCommands),
        new InputGestureCollection(){
                new KeyGesture(Key.F3)
            });

        public static readonly RoutedUICommand OrderAuditiv = new RoutedUICommand(
            "OrderAuditiv", "OrderAuditiv", typeof(CustomCommands),
        new InputGestureCollection(){
                new KeyGesture(Key.F4)
            });

        /// <summary>
        /// F5 is skipped here, as are F7, F8, F10 and F11 further down, so those keys are free for
        /// new commands in this class.
        /// </summary>
        public static readonly RoutedUICommand Pitch = new RoutedUICommand(
            "Pitch", "Pitch", typeof(CustomCommands),
        new InputGestureCollection(){
                new KeyGesture(Key.F6)
            });

        public static readonly RoutedUICommand Sequence = new RoutedUICommand(
            "Sequence", "Sequence", typeof(CustomCommands),
        new InputGestureCollection(){
                new KeyGesture(Key.F9)
            });

        public static readonly RoutedUICommand Evaluation = new RoutedUICommand(
            "Evaluation", "Evaluation", typeof(CustomCommands),
        new InputGestureCollection(){
                new KeyGesture(Key.F12)
            });
    }
}
