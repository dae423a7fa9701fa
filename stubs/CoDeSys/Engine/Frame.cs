// Stand-in for CODESYS: the frame with its menu configuration store and UI-thread dispatcher.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Views;

namespace _3S.CoDeSys.Engine
{
    [SystemInterface("_3S.CoDeSys.Core.Views.IWinFormWrapper")]
    [TypeGuid("{5E8A1C1E-0B7A-4C43-9C7E-2E3F0A11D007}")]
    public sealed class Frame : IFrame7, IWinFormWrapper
    {
        /// <summary>The host's main window; delegates run on its thread when it is set, else directly.</summary>
        public Control MainWindow { get; set; }

        /// <summary>Raised when an editor asks for its caption to be refreshed.</summary>
        public event EventHandler<EditorEventArgs> CaptionUpdateRequested;

        public void UpdateCaption(IEditor editor) => CaptionUpdateRequested?.Invoke(this, new EditorEventArgs(editor));

        public IUIConfigurationService Configuration { get; } = new UIConfigurationService();

        public object Invoke(Delegate method, params object[] args)
        {
            var w = MainWindow;
            if (w != null && !w.IsDisposed && w.IsHandleCreated && w.InvokeRequired) return w.Invoke(method, args);
            return method.DynamicInvoke(args);
        }
    }

    public sealed class EditorEventArgs : EventArgs
    {
        public EditorEventArgs(IEditor editor) { Editor = editor; }
        public IEditor Editor { get; }
    }

    internal class MenuItem : IMenuItem
    {
        public string Text { get; set; }
        public override string ToString() => Text;
    }

    internal sealed class CommandMenuItem : MenuItem, ICommandMenuItem
    {
        public Guid CommandGuid { get; set; }
    }

    internal sealed class PopupMenuItem : MenuItem, IPopupMenuItem
    {
        public IList<IMenuItem> Items { get; } = new List<IMenuItem>();
    }

    internal sealed class MenuConfiguration : IMenuConfiguration
    {
        public IList<IMenuItem> Items { get; } = new List<IMenuItem>();

        public ICommandMenuItem FindCommandMenuItem(Guid commandGuid) => Find(Items, commandGuid);

        private static ICommandMenuItem Find(IEnumerable<IMenuItem> items, Guid g)
        {
            foreach (var i in items)
            {
                if (i is ICommandMenuItem c && c.CommandGuid == g) return c;
                if (i is IPopupMenuItem p && Find(p.Items, g) is ICommandMenuItem found) return found;
            }
            return null;
        }

        public IPopupMenuItem CreatePopupMenuItem(string stText) => new PopupMenuItem { Text = stText };
        public ICommandMenuItem CreateCommandMenuItem(Guid commandGuid) => new CommandMenuItem { CommandGuid = commandGuid, Text = commandGuid.ToString("B") };
    }

    /// <summary>Menu configurations per profile and user, kept in memory.</summary>
    public sealed class UIConfigurationService : IUIConfigurationService
    {
        private readonly Dictionary<string, IMenuConfiguration> _saved = new Dictionary<string, IMenuConfiguration>();

        public IMenuConfiguration LoadMenuConfiguration(string stProfileName, string stUserName)
        {
            _saved.TryGetValue(stProfileName + "|" + stUserName, out var c);
            var copy = new MenuConfiguration();
            foreach (var i in c?.Items ?? Enumerable.Empty<IMenuItem>()) copy.Items.Add(i);
            if (c == null) foreach (var t in new[] { "File", "Edit", "View", "Project", "Build", "Online", "Debug", "Tools", "Window", "Help" }) copy.Items.Add(new PopupMenuItem { Text = t });
            return copy;
        }

        public void SaveMenuConfiguration(string stProfileName, string stUserName, IMenuConfiguration configuration)
        {
            _saved[stProfileName + "|" + stUserName] = configuration;
        }
    }
}
