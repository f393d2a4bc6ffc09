/*
 * Declares the bindable state of a Xamarin.Forms chat screen: entry text, image stream, visibility
 * flags, a status notification and the observable message list.
 */
using System.Collections.ObjectModel;

using Xamarin.Forms;

using Ralsalio.Models;
using Ralsalio.Views;
using System.Threading.Tasks;
using System.IO;

namespace Ralsalio.Interfaces
{
    public interface IChatViewModel
    {
        string ChatServicesNotification { get; set; }
        Stream ImageStream { get; set; }
        ObservableCollection<ChatMessage> Messages { get; set; }
        string MessageText { get; set; }
        bool SendButtonEnabled { get; set; }
        /// <summary>
        /// Exposes only a getter, so implementers create the Command and a view binds a button to
        /// it.
        /// </summary>
        Command SendMessage { get; }
        bool ShowImage { get; set; }
        bool ShowMessageEntry { get; set; }

        Task ConnectToChatHub();

        /// <summary>
        /// Yields a single ChatMessage, unlike the Messages collection.
        /// </summary>
        Task<ChatMessage> LoadDataAsync();        
    }
}
