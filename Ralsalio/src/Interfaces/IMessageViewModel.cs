/*
 * Bindable properties for one chat message: text, timestamp, incoming flag and attachment URL;
 * HasAttachement is read-only.
 */
using System;

namespace Ralsalio.Interfaces
{
    public interface IMessageViewModel
    {
        string AttachementUrl { get; set; }
        bool HasAttachement { get; }
        bool IsIncoming { get; set; }
        DateTime MessagDateTime { get; set; }
        string Text { get; set; }
    }
}
