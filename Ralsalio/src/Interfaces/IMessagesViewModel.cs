/*
 * Observable Message list for binding, with synchronous thread deletion by the other party's id
 * and asynchronous loading.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Ralsalio.Models;

namespace Ralsalio.Interfaces
{
    public interface IMessagesViewModel
    {
        ObservableCollection<Message> Messages { get; set; }
        void DeleteMessageThread(string otherPartyUserId);
        Task LoadDataAsync();
    }
}
