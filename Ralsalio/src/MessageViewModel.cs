using System;
using Ralsalio.Interfaces;

namespace Ralsalio
{
    /// <summary>
    /// One message for display; it has an attachment when it carries an attachment URL.
    /// </summary>
    public class MessageViewModel : IMessageViewModel
    {
        public string AttachementUrl { get; set; }
        public bool HasAttachement => !string.IsNullOrEmpty(AttachementUrl);
        public bool IsIncoming { get; set; }
        public DateTime MessagDateTime { get; set; }
        public string Text { get; set; }
    }
}
