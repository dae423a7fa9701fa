// Stand-in for CODESYS: messages, message categories and the message storage contract.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace _3S.CoDeSys.Core.Messages
{
    public enum Severity
    {
        Text = 0,
        Information = 1,
        Warning = 2,
        Error = 3,
        FatalError = 4
    }

    public interface IMessage
    {
        int ProjectHandle { get; }
        Guid ObjectGuid { get; }
        long Position { get; }
        short PositionOffset { get; }
        short Length { get; }
        string Text { get; }
        Severity Severity { get; }
    }

    public interface IMessageCategory
    {
        string Text { get; }
        Icon Icon { get; }
    }

    public interface IMessageCategory2 : IMessageCategory
    {
        bool DeleteOnPrimaryProjectSwitch { get; }
    }

    public interface IMessageStorage
    {
        IMessageCategory[] Categories { get; }
        void AddMessage(IMessageCategory category, IMessage message);
        IMessage[] GetMessages(IMessageCategory category);
        void ClearMessages(IMessageCategory category);
    }

    public interface IMessageStorage2 : IMessageStorage
    {
        void RemoveMessages(IMessageCategory category, Predicate<IMessage> match);
    }

    /// <summary>The category of the messages of a build's precompile step.</summary>
    public sealed class PreCompileMessageCategory : IMessageCategory2
    {
        public static readonly PreCompileMessageCategory Instance = new PreCompileMessageCategory();
        private PreCompileMessageCategory() { }
        public string Text => "Precompile";
        public Icon Icon => null;
        public bool DeleteOnPrimaryProjectSwitch => true;
    }

    /// <summary>A plain message with a text, a severity and an optional object position.</summary>
    public sealed class SimpleMessage : IMessage
    {
        public SimpleMessage(Severity severity, string text, int projectHandle = -1, Guid objectGuid = default(Guid))
        {
            Severity = severity; Text = text; ProjectHandle = projectHandle; ObjectGuid = objectGuid;
        }
        public int ProjectHandle { get; }
        public Guid ObjectGuid { get; }
        public long Position => 0;
        public short PositionOffset => 0;
        public short Length => 0;
        public string Text { get; }
        public Severity Severity { get; }
    }
}
