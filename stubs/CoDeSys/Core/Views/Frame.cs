// Stand-in for CODESYS: the frame (main window) contract, its UI configuration (menus) and the form wrapper.
using System;
using System.Collections.Generic;
using _3S.CoDeSys.Core.Objects;

namespace _3S.CoDeSys.Core.Views
{
    public interface IFrame
    {
        void UpdateCaption(IEditor editor);
    }

    public interface IFrame7 : IFrame
    {
        IUIConfigurationService Configuration { get; }
    }

    /// <summary>Runs delegates on the UI thread of the main window.</summary>
    public interface IWinFormWrapper
    {
        object Invoke(Delegate method, params object[] args);
    }

    public interface IMenuItem
    {
        string Text { get; }
    }

    public interface ICommandMenuItem : IMenuItem
    {
        Guid CommandGuid { get; }
    }

    public interface IPopupMenuItem : IMenuItem
    {
        IList<IMenuItem> Items { get; }
    }

    public interface IMenuConfiguration
    {
        IList<IMenuItem> Items { get; }
        ICommandMenuItem FindCommandMenuItem(Guid commandGuid);
        IPopupMenuItem CreatePopupMenuItem(string stText);
        ICommandMenuItem CreateCommandMenuItem(Guid commandGuid);
    }

    public interface IUIConfigurationService
    {
        IMenuConfiguration LoadMenuConfiguration(string stProfileName, string stUserName);
        void SaveMenuConfiguration(string stProfileName, string stUserName, IMenuConfiguration configuration);
    }
}
