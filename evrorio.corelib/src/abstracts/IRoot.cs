/*
 * Application lifecycle hooks for WPF startup, exit and unhandled exceptions, each receiving the
 * event's arguments.
 */
using System;
using System.Windows;

namespace evrorio.corelib.abstracts
{
    public interface IRoot
    {
        void OnStartup(StartupEventArgs e);

        void OnExit(ExitEventArgs e);

        void OnUnhandledException(object sender, Exception exception);
    }
}
