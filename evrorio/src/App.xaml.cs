/*
 * Application entry point that forwards startup, exit and unhandled UI-thread exceptions to a
 * single root object created along with the application.
 */
using GalaSoft.MvvmLight.Threading;
using System;
using System.Windows;
using System.Windows.Threading;
using evrorio.corelib.abstracts;

namespace evrorio
{
    public partial class App : Application
    {

        private readonly IRoot _root;

        public App()
        {
            _root = new Root();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // DispatcherHelper captures the UI dispatcher here, before root startup runs.
            DispatcherHelper.Initialize();

            DispatcherUnhandledException += (sender, error) =>
            {
                _root.OnUnhandledException(sender, error.Exception);
                // Marking the exception handled keeps the application running after the root has
                // seen it.
                error.Handled = true;
            };

            _root.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _root.OnExit(e);
            base.OnExit(e);
        }

    }

}
