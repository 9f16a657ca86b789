/*
 * Command contract that adds an awaitable execute method accepting a null parameter.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using evrorio.annotations;

namespace evrorio.corelib.asyncex.command.abstracts
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync([CanBeNull]object parameter);
    }
}
