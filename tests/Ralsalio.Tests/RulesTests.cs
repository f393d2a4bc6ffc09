/*
 * Checks rules that sit below the pages. The messages view model groups the conversation database
 * into one row per other person and can delete a thread; ObservableObject raises PropertyChanged
 * only when a value changes; StringNullOrEmptyBoolConverter gives true only for non-empty text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Ralsalio.Custom;
using Ralsalio.Interfaces;
using Ralsalio.IoC;
using Ralsalio.Models;
using Ralsalio.ViewModels;
using Xunit;

namespace Ralsalio.Tests
{
    [Collection("App")]
    public class RulesTests
    {
        [Fact]
        public async Task MessagesListHasOneRowPerPersonAndDeletesThreads()
        {
            Flows.SignedOut();
            var database = Ui.Run(() => App.ConversationDatabase);
            // The direction of a message follows inbound. Every id starts with "rules-", so rows
            // from this test can be picked out of a database the other tests also use.
            async Task Save(string other, string body, bool inbound, bool read) => await database.SaveChatMessagesAsync(new ChatItem
            {
                FromUserId = inbound ? other : "rules-me", ToUserId = inbound ? "rules-me" : other, OtherPartyUserId = other,
                ToUserName = other, FromUserName = "Me", ToAvatar = "http://127.0.0.1/" + other + ".png", FromAvatar = "http://127.0.0.1/me.png",
                Body = body, IsInbound = inbound, IsRead = read, When = DateTime.Now
            });
            await Save("rules-ann", "hi", true, false);
            await Save("rules-ann", "there?", true, false);
            await Save("rules-ann", "yes", false, true);
            await Save("rules-bob", "hello", true, true);

            var model = AppContainer.Container.Resolve<IMessagesViewModel>();
            var changed = new List<string>();
            ((ObservableObject)model).PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            await model.LoadDataAsync();

            // IsBusy notifies, so the list's refresh spinner starts and stops.
            Assert.Equal(new[] { "IsBusy", "Messages", "IsBusy" }, changed);
            var rows = model.Messages.Where(m => m.OtherPartyUserId.StartsWith("rules-")).OrderBy(m => m.OtherPartyUserId)
                .Select(m => (m.OtherPartyUserId, m.Body, m.ThreadCount)).ToList();
            // Worked example: ann's row shows her last saved message, "yes", with ThreadCount 2,
            // matching her two unread inbound messages. bob's single message is read, so his count
            // is 0.
            Assert.Equal(new[] { ("rules-ann", "yes", 2u), ("rules-bob", "hello", 0u) }, rows);

            model.DeleteMessageThread("rules-ann");
            Assert.DoesNotContain(model.Messages, m => m.OtherPartyUserId == "rules-ann");
            // The row leaves Messages at once, but the database delete finishes later, so the
            // count is polled.
            Ui.Until(() => database.GetConversationCount("rules-me", "rules-ann").Result == 0);
            Assert.Equal(1, await database.GetConversationCount("rules-me", "rules-bob"));
            // Empties the database so other tests do not see these conversations.
            await database.DeleteAllConversations();
        }

        [Fact]
        public void SetPropertyNotifiesOnlyOnChange()
        {
            var model = new ObservableObject();
            var changed = new List<string>();
            model.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Setting false, the starting value, raises nothing. Of the two sets to true, only the
            // first raises PropertyChanged.
            model.IsBusy = false;
            model.IsBusy = true;
            model.IsBusy = true;
            Assert.Equal(new[] { "IsBusy" }, changed);
        }

        [Fact]
        public void NoticeShowsOnlyWithText()
        {
            var converter = new StringNullOrEmptyBoolConverter();
            Assert.Equal(new object[] { false, false, true },
                new[] { null, "", "x" }.Select(v => converter.Convert(v, typeof(bool), null, null)));
        }
    }
}
