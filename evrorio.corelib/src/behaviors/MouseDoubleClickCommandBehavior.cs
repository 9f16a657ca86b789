/*
 * Runs DetectCommand each time the base behavior detects a double click.
 */
using System.Windows;
using System.Windows.Input;

namespace evrorio.corelib.behaviors
{
    public sealed class MouseDoubleClickCommandBehavior : evrorio.corelib.behaviors.abstracts.MouseDoubleClickBehavior
    {
        #region Public Properties

        /// <summary>
        /// Null by default, so the behavior does nothing until a command is bound.
        /// </summary>
        public static readonly DependencyProperty DetectCommandProperty =
            DependencyProperty.Register("DetectCommand", typeof(ICommand), typeof(evrorio.corelib.behaviors.abstracts.MouseDoubleClickBehavior),
                                        new FrameworkPropertyMetadata(null));

        public ICommand DetectCommand
        {
            get
            {
                return (ICommand)GetValue(DetectCommandProperty);
            }
            set
            {
                SetValue(DetectCommandProperty, value);
            }
        }

        #endregion

        #region Lifecycle

        protected override void OnDetect()
        {
            // Executes with a null parameter and without checking CanExecute; when no command is
            // bound, nothing happens.
            DetectCommand?.Execute(null);
        }

        #endregion

    }
}
