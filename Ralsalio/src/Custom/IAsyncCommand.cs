/*
 * Extends ICommand with an awaitable execute and a parameterless CanExecute.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace Ralsalio.Custom
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync();
        bool CanExecute();
    }
}
