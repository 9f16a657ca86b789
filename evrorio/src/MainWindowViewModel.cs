/*
 * View model for the main window that builds its title, exposes menu commands and owns the quit
 * sequence. The Close command binding starts a shutdown animation through a messenger
 * notification, then runs QuitCommand. MainWindow checks that command's Execution to decide
 * whether closing may finish. The dialogs it opens are modal and owned by the application's main
 * window.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using evrorio.configuration;
using evrorio.corelib.asyncex.command;
using evrorio.workspace.abstracts;

namespace evrorio
{

    public sealed class MainWindowViewModel : WorkspaceViewModel
    {

        /// <summary>
        /// Adds an About command on top of the base workspace commands, bound to the parent's
        /// handler.
        /// </summary>
        public sealed class CommandCollection : WorkspaceViewModel.CommandCollection
        {

            public ICommand About { get; }

            public CommandCollection(MainWindowViewModel parent) : base(parent)
            {
                About = new RelayCommand(parent.Command_About);
            }

        }

        public static class Notifications
        {

            /// <summary>
            /// A fresh GUID per run, compared by value in MainWindow when the notification arrives.
            /// </summary>
            public static readonly string RequestBeginQuitAnimation = Guid.NewGuid().ToString();

        }

        public CommandBindingCollection CommandBindings { get; }

        private string _title;
        /// <summary>
        /// The title is built once. For a 64-bit process with version V it reads "EVRORIO(64bit) - View
        /// View View [V] (Trial)".
        /// </summary>
        public string Title
        {
            get
            {
                if (_title == null)
                {
                    _title = "EVRORIO";

                    if (Environment.Is64BitProcess)
                    {
                        _title += "(64bit)";
                    }

                    _title += " - View View View";
                    _title += string.Format(" [{0}]", AppInfo.ProductInfo.Version);

                    _title += " (Trial)";
                }
                return _title;
            }
        }

        public MainWindowViewModel()
        {
            // http://stackoverflow.com/questions/1025977/global-command-binding-hotkey-in-wpf
            CommandManager.RegisterClassCommandBinding(typeof(MainWindowViewModel), CloseCommandBinding);

            // Exposed so a view can copy it onto an element, for example through
            // AttachedProperties.CommandBindings.
            CommandBindings = new CommandBindingCollection
            {
                CloseCommandBinding
            };

            Commands = new CommandCollection(this);
        }
        private AsyncCommand<bool> _quitCommand;
        public AsyncCommand<bool> QuitCommand
        {
            get
            {
                // Created on first access and reused, so MainWindow always inspects the same
                // command object.
                return _quitCommand ?? (_quitCommand = AsyncCommand.Create(QuitAsync));
            }
        }

        private async Task<bool> QuitAsync()
        {
            // Waits one second, then reports success.
            await Task.Delay(TimeSpan.FromSeconds(1));
            return true;
        }

        private void BeginQuitAnimation()
        {
            MessengerInstance.Send(new NotificationMessage(Notifications.RequestBeginQuitAnimation));
        }

        private void CanCloseCommandHandler(object sender, CanExecuteRoutedEventArgs e)
        {
            // Close is allowed exactly when QuitCommand can execute.
            e.CanExecute = QuitCommand.CanExecute(null);
        }

        private void CloseCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // The animation is requested before the quit work starts. Its completion handler in
            // MainWindow closes the window only if the work has finished by then.
            BeginQuitAnimation();
            QuitCommand.Execute(null);
        }

        private CommandBinding _closeCommandBinding;
        public CommandBinding CloseCommandBinding
        {
            get
            {
                return _closeCommandBinding ?? (_closeCommandBinding = new CommandBinding(ApplicationCommands.Close, CloseCommandHandler, CanCloseCommandHandler));
            }
        }

        private RelayCommand _configCommand;
        public RelayCommand ConfigCommand
        {
            get
            {
                // Opens the configuration dialog modally, owned by the main window.
                return _configCommand ?? (_configCommand = new RelayCommand(() =>
                {
                    var dialog = new AppConfigDialog
                    {
                        Owner = Application.Current.MainWindow
                    };
                    dialog.ShowDialog();
                }));
            }
        }

        public CommandCollection Commands { get; }

        private void Command_About()
        {
            // Shown modally, so this returns only after the dialog closes.
            var dialog = new AboutDialog
            {
                Owner = Application.Current.MainWindow
            };
            dialog.ShowDialog();
        }

    }

}
