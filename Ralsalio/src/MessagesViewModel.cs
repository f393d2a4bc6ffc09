using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Ralsalio.Interfaces;
using Ralsalio.Models;

namespace Ralsalio
{
    /// <summary>
    /// The conversation list: one row per other party, read from the local conversation database.
    /// </summary>
    public class MessagesViewModel : ObservableObject, IMessagesViewModel
    {
        private readonly IFileService _fileService;
        private ObservableCollection<Message> _messages = new ObservableCollection<Message>();

        public MessagesViewModel(IFileService fileService)
        {
            _fileService = fileService;
        }

        public ObservableCollection<Message> Messages
        {
            get { return _messages; }
            set { SetProperty(ref _messages, value); }
        }

        /// <summary>
        /// IsBusy is bound to the list's refreshing state, so it is cleared when the load ends.
        /// </summary>
        public async Task LoadDataAsync()
        {
            IsBusy = true;
            Messages = new ObservableCollection<Message>(await _fileService.GetDistinctChatMessageListAsync());
            IsBusy = false;
        }

        public void DeleteMessageThread(string otherPartyUserId)
        {
            _fileService.DeleteChatMessageThread(otherPartyUserId);
            foreach (var message in Messages.Where(m => m.OtherPartyUserId == otherPartyUserId).ToList())
            {
                Messages.Remove(message);
            }
        }
    }
}
