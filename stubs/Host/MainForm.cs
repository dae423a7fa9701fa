// Stand-in for CODESYS (the host program): the main window (project tree, editors, commands, build, online, messages).
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using _3S.CoDeSys.Core.Commands;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.MessageService;

namespace CoDeSysHost
{
    public sealed class MainForm : Form
    {
        private readonly HostSession _session;
        private readonly TreeView _tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private readonly TabControl _editors = new TabControl { Dock = DockStyle.Fill };
        private readonly TextBox _output = Pane();
        private readonly TextBox _messages = Pane();
        private readonly ToolStripMenuItem _commands = new ToolStripMenuItem("&Commands");
        private readonly ToolStripStatusLabel _status = new ToolStripStatusLabel();

        public MainForm(HostSession session)
        {
            _session = session;
            Text = "CODESYS V3.5 SP17 (stand-in) - " + System.IO.Path.GetFileName(session.Project.Path);
            Size = new Size(1100, 750);

            var project = new ToolStripMenuItem("&Project");
            project.DropDownItems.AddRange(new ToolStripItem[]
            {
                Item("&Add Object...", AddObject), Item("&Open", () => OpenEditor(_session.SelectedGuid)),
                Item("&Remove", () => _session.Remove(_session.SelectedGuid)), Item("Re&name...", RenameObject),
                Item("&Close Editor", CloseEditor), new ToolStripSeparator(),
                Item("&Build", Build), Item("&Login", _session.Login), Item("Log&out", _session.Logout), new ToolStripSeparator(),
                Item("E&xit", Close)
            });
            var edit = new ToolStripMenuItem("&Edit");
            foreach (var command in _session.StandardCommands)
                edit.DropDownItems.Add(new ToolStripMenuItem(command.Name, null, (s, e) => Run(() => _session.Execute(command))) { Tag = command });
            edit.DropDownOpening += (s, e) =>
            {
                foreach (ToolStripItem item in edit.DropDownItems) item.Enabled = _session.IsEnabled((ICommand)item.Tag);
            };
            _commands.DropDownOpening += (s, e) => FillCommands();
            var menu = new MenuStrip();
            menu.Items.AddRange(new ToolStripItem[] { project, edit, _commands });
            FillCommands();

            var context = new ContextMenuStrip();
            context.Items.AddRange(new ToolStripItem[]
            {
                Item("Add Object...", AddObject), Item("Open", () => OpenEditor(_session.SelectedGuid)),
                Item("Remove", () => _session.Remove(_session.SelectedGuid)), Item("Rename...", RenameObject)
            });
            _tree.ContextMenuStrip = context;
            _tree.NodeMouseClick += (s, e) => { if (e.Button == MouseButtons.Right) _tree.SelectedNode = e.Node; };
            _tree.AfterSelect += (s, e) => { if (e.Node?.Tag is Guid g && g != _session.SelectedGuid) _session.Select(g); };
            _tree.NodeMouseDoubleClick += (s, e) => Run(() => OpenEditor((Guid)e.Node.Tag));

            var bottom = new TabControl { Dock = DockStyle.Fill };
            bottom.TabPages.Add(new TabPage("Output") { Controls = { _output } });
            bottom.TabPages.Add(new TabPage("Messages") { Controls = { _messages } });
            var right = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            right.Panel1.Controls.Add(_editors);
            right.Panel2.Controls.Add(bottom);
            var main = new SplitContainer { Dock = DockStyle.Fill };
            Load += (s, e) =>
            {
                main.SplitterDistance = 280;
                right.SplitterDistance = right.Height * 3 / 5;
            };
            main.Panel1.Controls.Add(_tree);
            main.Panel2.Controls.Add(right);
            var status = new StatusStrip();
            status.Items.Add(_status);

            Controls.Add(main);
            Controls.Add(status);
            Controls.Add(menu);
            MainMenuStrip = menu;

            _session.Engine.FrameImpl.MainWindow = this;
            _session.Engine.MessageServiceImpl.MessageShown += (s, e) => Ui(() => Log(e.Severity + ": " + e.Text));
            _session.Built += text => Log("------ Build: " + _session.NameOf(_session.ApplicationGuid) + " ------" + Environment.NewLine + text);
            if (_session.MessageStorage is MessageStorage storage) storage.MessagesChanged += (s, e) => Ui(RefreshMessages);
            FormClosing += (s, e) =>
            {
                foreach (var editor in _session.OpenEditors.ToList()) _session.Close(editor);
            };
            RefreshAll();
        }

        private static TextBox Pane() => new TextBox
        {
            Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false,
            Font = new Font(FontFamily.GenericMonospace, 9f)
        };

        private ToolStripMenuItem Item(string text, Action action) => new ToolStripMenuItem(text, null, (s, e) => Run(action));

        /// <summary>Runs a user action; a failure is shown, as CODESYS shows the exception of a command.</summary>
        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Log("Error: " + e.Message);
                MessageBox.Show(this, e.Message, e.GetType().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            RefreshAll();
        }

        private void Ui(Action action)
        {
            if (IsDisposed) return;
            if (InvokeRequired) BeginInvoke(action); else action();
        }

        public void Log(string line) => _output.AppendText(line.Replace("\n", Environment.NewLine) + Environment.NewLine);

        /// <summary>Shows the session's state: tree, open editors, messages, online state.</summary>
        public void RefreshAll()
        {
            _tree.BeginUpdate();
            _tree.Nodes.Clear();
            TreeNode selected = null;
            void Add(TreeNodeCollection nodes, Guid g)
            {
                var meta = _session.ObjectManager.GetMetaObjectStub(_session.ProjectHandle, g);
                var node = nodes.Add(meta.Name);
                node.Tag = g;
                node.ToolTipText = meta.ObjectType?.Name;
                if (g == _session.SelectedGuid) selected = node;
                foreach (var c in meta.SubObjectGuids) Add(node.Nodes, c);
            }
            foreach (var r in _session.RootObjects) Add(_tree.Nodes, r);
            _tree.ExpandAll();
            _tree.SelectedNode = selected;
            _tree.EndUpdate();

            foreach (var page in _editors.TabPages.Cast<TabPage>().Where(p => !_session.OpenEditors.Contains(p.Tag)).ToList())
            {
                page.Controls.Clear();
                _editors.TabPages.Remove(page);
            }
            foreach (var editor in _session.OpenEditors.Where(e => _editors.TabPages.Cast<TabPage>().All(p => p.Tag != e)))
                _editors.TabPages.Add(EditorPage(editor));
            var current = _editors.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Tag == _session.CurrentEditor);
            if (current != null) _editors.SelectedTab = current;
            foreach (TabPage p in _editors.TabPages) p.Text = _session.NameOf(((HostSession.OpenEditor)p.Tag).ObjectGuid);

            RefreshMessages();
            _status.Text = (_session.IsLoggedIn ? "Online" : "Offline") + " | " + _session.NameOf(_session.DeviceGuid);
        }

        private TabPage EditorPage(HostSession.OpenEditor editor)
        {
            var page = new TabPage(_session.NameOf(editor.ObjectGuid)) { Tag = editor };
            try
            {
                var control = editor.View.Control;
                control.Dock = DockStyle.Fill;
                page.Controls.Add(control);
            }
            catch (Exception e)
            {
                page.Controls.Add(new Label { Dock = DockStyle.Fill, Text = "The editor's control cannot be shown here: " + e.Message });
            }
            return page;
        }

        private void RefreshMessages()
        {
            _messages.Text = _session.DumpMessages().Replace("\n", Environment.NewLine);
        }

        private void OpenEditor(Guid objectGuid) => _session.Open(objectGuid);

        private void CloseEditor()
        {
            if (_editors.SelectedTab?.Tag is HostSession.OpenEditor editor) _session.Close(editor);
        }

        private void Build() => _session.Build();

        private void RenameObject()
        {
            var name = Prompt("Rename", "New name:", _session.NameOf(_session.SelectedGuid));
            if (name != null) _session.Rename(_session.SelectedGuid, name);
        }

        /// <summary>One entry per command; a list command gets its subcommands. Enabled and visible as the command says.</summary>
        private void FillCommands()
        {
            _commands.DropDownItems.Clear();
            foreach (var command in _session.Commands.OrderBy(c => c.Name))
            {
                var item = new ToolStripMenuItem(command.Name) { ToolTipText = command.ToolTipText };
                try
                {
                    item.Enabled = command.Enabled;
                    item.Visible = command.IsVisible(false);
                }
                catch (Exception)
                {
                    item.Enabled = false;
                }
                var subs = (command as IListCommand)?.Subcommands;
                if (subs != null && subs.Length > 0)
                    for (int i = 0; i < subs.Length; i++)
                    {
                        int index = i;
                        item.DropDownItems.Add(new ToolStripMenuItem(subs[i], null, (s, e) => Run(() => _session.Execute(command, index))));
                    }
                else
                    item.Click += (s, e) => Run(() => _session.Execute(command));
                _commands.DropDownItems.Add(item);
            }
        }

        /// <summary>The Add Object dialog: the factories that accept the selected node, the chosen one's wizard page, a name.</summary>
        private void AddObject()
        {
            var parent = _session.SelectedGuid;
            var factories = _session.FactoriesFor(parent);
            if (factories.Length == 0) throw new InvalidOperationException("No object can be added below '" + _session.NameOf(parent) + "'.");
            using (var dialog = new Form { Text = "Add Object below " + _session.NameOf(parent), Size = new Size(700, 520), StartPosition = FormStartPosition.CenterParent })
            {
                var list = new ListBox { Dock = DockStyle.Left, Width = 240, FormattingEnabled = true };
                list.Format += (s, e) => e.Value = ((IObjectFactory)e.ListItem).Name + " [" + ((IObjectFactory)e.ListItem).ObjectType?.Name + "]";
                list.Items.AddRange(factories.Cast<object>().ToArray());
                var host = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
                var name = new TextBox { Dock = DockStyle.Top };
                var nameLabel = new Label { Text = "Name:", Dock = DockStyle.Top };
                var ok = new Button { Text = "Add", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
                var buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
                buttons.Controls.AddRange(new Control[] { ok, cancel });
                dialog.Controls.AddRange(new Control[] { host, name, nameLabel, list, buttons });
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                Control page = null;
                // A page once shown stays in the dialog until it closes (the wizards hook its closing): the others are hidden.
                list.SelectedIndexChanged += (s, e) =>
                {
                    foreach (Control c in host.Controls) c.Visible = false;
                    var f = (IObjectFactory)list.SelectedItem;
                    page = _session.WizardPageOf(f, parent);
                    if (page != null)
                    {
                        page.Dock = DockStyle.Fill;
                        if (!host.Controls.Contains(page)) host.Controls.Add(page);
                        page.Visible = true;
                    }
                    name.Visible = nameLabel.Visible = f.ObjectNameControl == null;
                    name.Text = f.ObjectBaseName;
                    if (f.ObjectNameControl != null && string.IsNullOrEmpty(f.ObjectNameControl.Text)) f.ObjectNameControl.Text = f.ObjectBaseName;
                };
                list.SelectedIndex = 0;
                // The factories keep their wizard pages: they leave the dialog before it is disposed.
                dialog.FormClosing += (s, e) => host.Controls.Clear();
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                var factory = (IObjectFactory)list.SelectedItem;
                _session.AddObject(parent, factory, factory.ObjectNameControl?.Text ?? name.Text);
            }
        }

        private string Prompt(string caption, string label, string value)
        {
            using (var dialog = new Form { Text = caption, Size = new Size(360, 130), StartPosition = FormStartPosition.CenterParent })
            {
                var box = new TextBox { Text = value, Dock = DockStyle.Top };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                dialog.Controls.AddRange(new Control[] { box, new Label { Text = label, Dock = DockStyle.Top }, ok });
                dialog.AcceptButton = ok;
                return dialog.ShowDialog(this) == DialogResult.OK ? box.Text : null;
            }
        }
    }
}
