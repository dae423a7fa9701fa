// Stand-in for CODESYS: the message storage (messages by category) and the message service (user notifications).
using System;
using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Messages;

namespace _3S.CoDeSys.MessageService
{
    [SystemInterface("_3S.CoDeSys.Core.Messages.IMessageStorage")]
    [TypeGuid("{5E8A1C1E-0B7A-4C43-9C7E-2E3F0A11D003}")]
    public sealed class MessageStorage : IMessageStorage2
    {
        private readonly List<IMessageCategory> _categories = new List<IMessageCategory> { PreCompileMessageCategory.Instance };
        private readonly Dictionary<IMessageCategory, List<IMessage>> _messages = new Dictionary<IMessageCategory, List<IMessage>>();

        /// <summary>Raised after messages of a category were added or removed.</summary>
        public event EventHandler<MessagesChangedEventArgs> MessagesChanged;

        public IMessageCategory[] Categories { get { lock (_categories) return _categories.ToArray(); } }

        private List<IMessage> List(IMessageCategory category)
        {
            if (!_messages.TryGetValue(category, out var l))
            {
                _messages[category] = l = new List<IMessage>();
                if (!_categories.Contains(category)) _categories.Add(category);
            }
            return l;
        }

        public void AddMessage(IMessageCategory category, IMessage message)
        {
            lock (_categories) List(category).Add(message);
            MessagesChanged?.Invoke(this, new MessagesChangedEventArgs(category));
        }

        public IMessage[] GetMessages(IMessageCategory category)
        {
            lock (_categories) return _messages.TryGetValue(category, out var l) ? l.ToArray() : new IMessage[0];
        }

        public void ClearMessages(IMessageCategory category)
        {
            lock (_categories) if (_messages.TryGetValue(category, out var l)) l.Clear();
            MessagesChanged?.Invoke(this, new MessagesChangedEventArgs(category));
        }

        public void RemoveMessages(IMessageCategory category, Predicate<IMessage> match)
        {
            lock (_categories) if (_messages.TryGetValue(category, out var l)) l.RemoveAll(match);
            MessagesChanged?.Invoke(this, new MessagesChangedEventArgs(category));
        }

        /// <summary>Drops the messages of the categories that ask for it when the primary project changes.</summary>
        public void OnPrimaryProjectSwitched()
        {
            foreach (var c in Categories.OfType<IMessageCategory2>().Where(c => c.DeleteOnPrimaryProjectSwitch).ToList())
                ClearMessages(c);
        }
    }

    public sealed class MessagesChangedEventArgs : EventArgs
    {
        public MessagesChangedEventArgs(IMessageCategory category) { Category = category; }
        public IMessageCategory Category { get; }
    }

    /// <summary>Notifications to the user: each is kept, announced through <see cref="MessageShown"/> (the host shows it) and stored as a message.</summary>
    public sealed class MessageServiceImpl : IMessageService
    {
        public static readonly IMessageCategory Category = new NotificationCategory();
        private readonly IMessageStorage _storage;
        public MessageServiceImpl(IMessageStorage storage) { _storage = storage; }

        public event EventHandler<MessageShownEventArgs> MessageShown;
        public List<KeyValuePair<Severity, string>> History { get; } = new List<KeyValuePair<Severity, string>>();

        private void Show(Severity severity, string text)
        {
            lock (History) History.Add(new KeyValuePair<Severity, string>(severity, text));
            _storage?.AddMessage(Category, new SimpleMessage(severity, text));
            MessageShown?.Invoke(this, new MessageShownEventArgs(severity, text));
        }

        /// <summary>
        /// Unlike CODESYS, which shows these texts to the user in a message box, this stub only
        /// records them, stores them as messages and raises MessageShown.
        /// </summary>
        public void Information(string stMessage) => Show(Severity.Information, stMessage);
        public void Warning(string stMessage) => Show(Severity.Warning, stMessage);
        public void Error(string stMessage) => Show(Severity.Error, stMessage);

        private sealed class NotificationCategory : IMessageCategory
        {
            public string Text => "Notifications";
            public System.Drawing.Icon Icon => null;
        }
    }

    public sealed class MessageShownEventArgs : EventArgs
    {
        public MessageShownEventArgs(Severity severity, string text) { Severity = severity; Text = text; }
        public Severity Severity { get; }
        public string Text { get; }
    }
}
