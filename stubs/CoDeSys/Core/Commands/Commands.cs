// Stand-in for CODESYS: commands (standard, list and customized commands) and batch argument exceptions.
using System;
using System.Drawing;

namespace _3S.CoDeSys.Core.Commands
{
    public interface ICommand
    {
        Guid Category { get; }
        string Name { get; }
        string Description { get; }
        string ToolTipText { get; }
        Icon SmallIcon { get; }
        Icon LargeIcon { get; }
        bool Enabled { get; }
        string[] BatchCommand { get; }
        void AddedToUI();
        void RemovedFromUI();
        void ExecuteBatch(string[] arguments);
        bool IsVisible(bool bContextMenu);
    }

    public interface IStandardCommand : ICommand
    {
        string[] CreateBatchArguments();
    }

    public interface IStandardCommand2 : IStandardCommand
    {
        string[] CreateBatchArguments(bool bInvokedByContextMenu);
    }

    public interface IListCommand : ICommand
    {
        string[] Subcommands { get; }
        string[] CreateBatchArguments(int nIndex);
    }

    /// <summary>Replaces the behaviour of the standard command whose guid is <see cref="OriginalCommandGuid"/>.</summary>
    public interface ICustomizedStandardCommand
    {
        Guid OriginalCommandGuid { get; }
        void AddedToUI(ICommand originalCommand);
        void RemovedFromUI(ICommand originalCommand);
        Guid GetCategory(ICommand originalCommand);
        string GetName(ICommand originalCommand);
        string GetDescription(ICommand originalCommand);
        string GetToolTipText(ICommand originalCommand);
        Icon GetSmallIcon(ICommand originalCommand);
        Icon GetLargeIcon(ICommand originalCommand);
        bool GetEnabled(ICommand originalCommand);
        bool IsVisible(bool bContextMenu, ICommand originalCommand);
        string[] GetBatchCommand(ICommand originalCommand);
        void ExecuteBatch(string[] arguments, ICommand originalCommand);
        string[] CreateBatchArguments(bool bInvokedByContextMenu, IStandardCommand originalCommand);
    }

    public class BatchArgumentsException : ArgumentException
    {
        public BatchArgumentsException(string message) : base(message) { }
    }

    public class BatchTooManyArgumentsException : BatchArgumentsException
    {
        public BatchTooManyArgumentsException(string[] batchCommand, int actual, int expected)
            : base($"{string.Join(" ", batchCommand)}: too many arguments ({actual}, expected {expected})") { }
    }

    public class BatchTooFewArgumentsException : BatchArgumentsException
    {
        public BatchTooFewArgumentsException(string[] batchCommand, int actual, int expected)
            : base($"{string.Join(" ", batchCommand)}: too few arguments ({actual}, expected {expected})") { }
    }
}
