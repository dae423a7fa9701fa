// Stand-in for CODESYS (the host program): its window-less wiring, shared by the main window, the script mode and tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.AxisGroupEditor;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Commands;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Messages;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.Core.Views;
using _3S.CoDeSys.LanguageModel;
using _3S.CoDeSys.ObjectManager;
using _3S.CoDeSys.TaskConfiguration;
using Device = _3S.CoDeSys.DeviceObject.DeviceObject;
using EngineImpl = _3S.CoDeSys.Engine.Engine;
using Project = _3S.CoDeSys.Engine.Project;

namespace CoDeSysHost
{
    /// <summary>
    /// Loads the plug-in into the stand-in's ComponentManager, opens a primary project (device, application, task
    /// configuration) and does what the host's UI does: add objects through factories, open editors, run commands,
    /// build, log in and out, remove, rename, and list the tree and the messages.
    /// </summary>
    public sealed class HostSession : IDisposable
    {
        public const string PlugInAssemblyName = "Zallevia.Robotics";
        /// <summary>A Zallevia soft-motion controller (CPX-E-CEC-M1), as the plug-in checks the device identification.</summary>
        public const int DeviceType = 4102;
        public const string DeviceId = "103D 9C56";

        private readonly Dictionary<Guid, IEditorViewFactory> _editorFactories = new Dictionary<Guid, IEditorViewFactory>();
        private readonly Dictionary<Guid, ICommand> _commands = new Dictionary<Guid, ICommand>();
        private readonly List<OpenEditor> _editors = new List<OpenEditor>();

        private HostSession() { }

        /// <summary>
        /// Registers the plug-in assembly (its system instances are created and get OnAllSystemInstancesAvailable),
        /// opens the primary project and raises project-load-finished.
        /// </summary>
        public static HostSession Start(string plugInAssembly = PlugInAssemblyName)
        {
            ComponentManager.Singleton.RegisterAssembly(Assembly.Load(plugInAssembly));
            var session = new HostSession();
            session.OpenPrimaryProject();
            return session;
        }

        public InstanceFactory Instances => ComponentManager.Singleton.InstanceFactory;
        public IObjectManager ObjectManager => Instances.GetSystemInstance<IObjectManager>();
        private ObjectManagerService ObjectManagerService => (ObjectManagerService)ObjectManager;
        public EngineImpl Engine => (EngineImpl)Instances.GetSystemInstance<IEngine>();
        public LanguageModelManager LanguageModelManager => (LanguageModelManager)Instances.GetSystemInstance<ILanguageModelManager>();
        public IMessageStorage MessageStorage => Instances.GetSystemInstance<IMessageStorage>();
        public IOnlineDevice OnlineDevice => Instances.GetSystemInstance<IOnlineManager>().GetOnlineDevice(DeviceGuid);

        public Project Project { get; private set; }
        public int ProjectHandle => Project.Handle;
        public Guid DeviceGuid { get; private set; }
        public Guid ApplicationGuid { get; private set; }
        public Guid TaskConfigGuid { get; private set; }

        /// <summary>The node selected in the project tree (the parent of Add, the target of Open, Remove, Rename).</summary>
        public Guid SelectedGuid { get; private set; }

        /// <summary>The text of the last build: the language models that the objects put.</summary>
        public string LastBuildText { get; private set; } = "";

        private void OpenPrimaryProject()
        {
            var path = Path.Combine(Path.GetTempPath(), "CODESYS", "Project" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".project");
            Project = Engine.ProjectManager.CreateProject(path, true);
            var om = ObjectManager;
            DeviceGuid = om.AddObject(ProjectHandle, Guid.Empty, Guid.NewGuid(), new Device(DeviceType, DeviceId), "Device");
            ApplicationGuid = om.AddObject(ProjectHandle, DeviceGuid, Guid.NewGuid(), new ApplicationObject(), "Application");
            TaskConfigGuid = om.AddObject(ProjectHandle, ApplicationGuid, Guid.NewGuid(), new TaskConfigObject(), "Task Configuration");
            Project.ActiveApplication = ApplicationGuid;
            ObjectManagerService.RaiseProjectLoadFinished(ProjectHandle);
            Select(ApplicationGuid);
        }

        // ---- tree ----

        public void Select(Guid objectGuid)
        {
            SelectedGuid = objectGuid;
            Project.SelectNodes(objectGuid);
        }

        public Guid[] RootObjects => ObjectManagerService.GetRootObjects(ProjectHandle);

        public Guid[] Children(Guid objectGuid) => ObjectManager.GetMetaObjectStub(ProjectHandle, objectGuid).SubObjectGuids;

        public string NameOf(Guid objectGuid) => ObjectManager.GetMetaObjectStub(ProjectHandle, objectGuid).Name;

        public IObject ObjectOf(Guid objectGuid) => ObjectManager.GetObjectToRead(ProjectHandle, objectGuid).Object;

        public bool Exists(Guid objectGuid) => ObjectManager.ExistsObject(ProjectHandle, objectGuid);

        /// <summary>
        /// An object by its name or a path of names separated by '/' ("Application/X"; from the top when it starts
        /// with '/'): the first match, depth first. Guid.Empty when there is none.
        /// </summary>
        public Guid Find(string path)
        {
            var parts = path.Split('/');
            bool Matches(Guid g, int i)
            {
                if (!string.Equals(NameOf(g), parts[i], StringComparison.OrdinalIgnoreCase)) return false;
                var parent = ObjectManager.GetMetaObjectStub(ProjectHandle, g).ParentObjectGuid;
                if (i == 0 || parts[i - 1].Length == 0 && i == 1) return i == 0 || parent == Guid.Empty;
                return parent != Guid.Empty && Matches(parent, i - 1);
            }
            return ObjectManager.GetAllObjects(ProjectHandle).FirstOrDefault(g => Matches(g, parts.Length - 1));
        }

        public void Remove(Guid objectGuid)
        {
            ObjectManager.RemoveObject(ProjectHandle, objectGuid);
            foreach (var e in _editors.Where(e => !Exists(e.ObjectGuid)).ToList()) _editors.Remove(e);
            if (!Exists(SelectedGuid)) Select(ApplicationGuid);
        }

        public void Rename(Guid objectGuid, string newName) => ObjectManager.RenameObject(ProjectHandle, objectGuid, newName);

        // ---- object factories ----

        /// <summary>Every object factory that the registered assemblies offer, found by TypeGuid and interface.</summary>
        public IObjectFactory[] Factories => ObjectManager.ObjectFactoryManager.GetFactories();

        /// <summary>The factories whose AcceptsParentObject accepts the object and whose object type the object accepts as child.</summary>
        public IObjectFactory[] FactoriesFor(Guid parentGuid)
        {
            var parent = ObjectOf(parentGuid);
            return Factories.Where(f => Try(() => f.AcceptsParentObject(parent) && parent.AcceptsChildObject(f.ObjectType)))
                .OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase).ToArray();
        }

        /// <summary>A factory accepting the parent, by its name, its object type's name or its TypeGuid; a name that several share is refused.</summary>
        public IObjectFactory FindFactory(string key, Guid parentGuid)
        {
            var candidates = FactoriesFor(parentGuid);
            var matches = candidates.Where(f => Is(f, key) || string.Equals(f.Name, key, StringComparison.OrdinalIgnoreCase)).ToArray();
            if (matches.Length == 0) matches = candidates.Where(f => string.Equals(f.ObjectType?.Name, key, StringComparison.OrdinalIgnoreCase)).ToArray();
            if (matches.Length == 1) return matches[0];
            throw new ArgumentException(matches.Length == 0
                ? $"No object factory '{key}' accepts '{NameOf(parentGuid)}' as parent."
                : $"'{key}' names several factories ({string.Join(", ", matches.Select(Describe))}): give the object type or the TypeGuid.");
        }

        /// <summary>"Name [ObjectType] {TypeGuid}".</summary>
        public static string Describe(IObjectFactory f) => $"{f.Name} [{f.ObjectType?.Name}] {TypeGuidAttribute.Get(f.GetType())?.ToString("B")}";

        /// <summary>The factory's wizard page for that parent (IObjectFactory3) or its WizardPage; null when it has none.</summary>
        public Control WizardPageOf(IObjectFactory factory, Guid parentGuid)
        {
            return factory is IObjectFactory3 f3 ? f3.GetWizardPage(ProjectHandle, parentGuid) : factory.WizardPage;
        }

        /// <summary>
        /// Adds an object through a factory as the Add Object dialog does: the name goes into the factory's name control,
        /// the values into the wizard page's controls (by control Name); then Create, AddObject, ObjectCreated.
        /// </summary>
        public Guid Add(Guid parentGuid, string factoryName, string name, IEnumerable<KeyValuePair<string, string>> wizardValues = null)
        {
            var factory = FindFactory(factoryName, parentGuid);
            var page = WizardPageOf(factory, parentGuid);
            if (factory.ObjectNameControl != null) factory.ObjectNameControl.Text = name;
            Leave(factory.ObjectNameControl);
            // Mono finalizes a page at exit, when an error icon left on it can no longer be laid out.
            if (page != null) GC.SuppressFinalize(page);
            foreach (var v in wizardValues ?? Enumerable.Empty<KeyValuePair<string, string>>())
            {
                SetControl(page ?? throw new ArgumentException($"'{factory.Name}' has no wizard page."), v.Key, v.Value);
                Leave(page.Name == v.Key ? page : page.Controls.Find(v.Key, true).FirstOrDefault());
            }
            return AddObject(parentGuid, factory, name);
        }

        /// <summary>The user leaves an enabled control it typed into: Validating, then Validated; a cancel keeps the dialog open (Add is refused).</summary>
        private static void Leave(Control control)
        {
            if (control == null || !control.Enabled) return;
            var args = new System.ComponentModel.CancelEventArgs();
            typeof(Control).GetMethod("OnValidating", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
            if (args.Cancel) throw new ArgumentException($"The wizard refuses '{control.Text}' in '{control.Name}'.");
            typeof(Control).GetMethod("OnValidated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        /// <summary>Create, AddObject under the parent with the name, ObjectCreated (the wizard page holds the user's input).</summary>
        public Guid AddObject(Guid parentGuid, IObjectFactory factory, string name)
        {
            var obj = factory.Create();
            var guid = ObjectManager.AddObject(ProjectHandle, parentGuid, Guid.NewGuid(), obj, name);
            factory.ObjectCreated(ProjectHandle, guid);
            return guid;
        }

        // ---- editors ----

        public sealed class OpenEditor
        {
            internal OpenEditor(Guid objectGuid, IEditorView view) { ObjectGuid = objectGuid; View = view; }
            public Guid ObjectGuid { get; }
            public IEditorView View { get; }
        }

        public IReadOnlyList<OpenEditor> OpenEditors => _editors;

        /// <summary>The editor opened last (the target of the script's set).</summary>
        public OpenEditor CurrentEditor => _editors.LastOrDefault();

        /// <summary>The TypeGuids of the editor view factories that accept the object's type, after the object's own selection.</summary>
        public IList<Guid> EditorFactoriesFor(Guid objectGuid)
        {
            var meta = ObjectManager.GetObjectToRead(ProjectHandle, objectGuid);
            var types = meta.EmbeddedObjectTypes;
            var list = ComponentManager.Singleton.GetTypesImplementing(typeof(IEditorViewFactory))
                .Select(t => TypeGuidAttribute.Get(t).Value)
                .Where(g => Try(() => EditorFactory(g).AcceptsObjectType(meta.ObjectType, types))).ToList();
            (meta.Object as ICustomizedEditorViewFactorySelector)?.EditEditorViewFactoryList(list, meta.ObjectType, types);
            return list;
        }

        public IEditorViewFactory EditorFactory(Guid typeGuid)
        {
            if (!_editorFactories.TryGetValue(typeGuid, out var f))
                _editorFactories[typeGuid] = f = ComponentManager.Singleton.CreateInstance<IEditorViewFactory>(typeGuid);
            return f;
        }

        /// <summary>Opens (or brings up) the editor of the object: the first offered factory's Create, then SetObject and Reload.</summary>
        public OpenEditor Open(Guid objectGuid)
        {
            var open = _editors.FirstOrDefault(e => e.ObjectGuid == objectGuid);
            if (open != null)
            {
                _editors.Remove(open);
                _editors.Add(open);
                return open;
            }
            var factoryGuid = EditorFactoriesFor(objectGuid).Cast<Guid?>().FirstOrDefault()
                              ?? throw new InvalidOperationException($"No editor for '{NameOf(objectGuid)}'.");
            var view = EditorFactory(factoryGuid).Create();
            view.Editor.SetObject(ProjectHandle, objectGuid);
            view.Editor.Reload();
            open = new OpenEditor(objectGuid, view);
            _editors.Add(open);
            return open;
        }

        /// <summary>Closes an editor: Save(true), as CODESYS does when an editor is closed, then disposes the view.</summary>
        public void Close(OpenEditor editor)
        {
            _editors.Remove(editor);
            try
            {
                if (Exists(editor.ObjectGuid)) editor.View.Editor.Save(true);
            }
            finally
            {
                (editor.View as IDisposable)?.Dispose();
            }
        }

        // ---- commands ----

        /// <summary>Every command of the registered assemblies, found by TypeGuid and interface (one instance each).</summary>
        public ICommand[] Commands
        {
            get
            {
                foreach (var t in ComponentManager.Singleton.GetTypesImplementing(typeof(ICommand)))
                {
                    var g = TypeGuidAttribute.Get(t).Value;
                    if (!_commands.ContainsKey(g)) _commands[g] = ComponentManager.Singleton.CreateInstance<ICommand>(g);
                }
                return _commands.Values.ToArray();
            }
        }

        /// <summary>The host's own standard commands of the Edit menu: Cut, Copy, Paste.</summary>
        public ICommand[] StandardCommands => _standardCommands ?? (_standardCommands = new ICommand[] { new CutCommand(this), new CopyCommand(this), new PasteCommand(this) });
        private ICommand[] _standardCommands;

        /// <summary>What Cut or Copy keeps for Paste.</summary>
        internal Clip Clipboard { get; set; }

        /// <summary>The registered ICustomizedStandardCommand whose OriginalCommandGuid is the command's TypeGuid (one instance each), or null.</summary>
        public ICustomizedStandardCommand CustomizationOf(ICommand command)
        {
            if (_customizations == null)
                _customizations = ComponentManager.Singleton.GetTypesImplementing(typeof(ICustomizedStandardCommand))
                    .Select(t => ComponentManager.Singleton.CreateInstance<ICustomizedStandardCommand>(TypeGuidAttribute.Get(t).Value)).ToList();
            return _customizations.FirstOrDefault(c => c.OriginalCommandGuid == TypeGuidAttribute.Get(command.GetType()));
        }
        private List<ICustomizedStandardCommand> _customizations;

        /// <summary>Whether the command is enabled: its customization's GetEnabled where one is registered, else its own Enabled.</summary>
        public bool IsEnabled(ICommand command) => CustomizationOf(command)?.GetEnabled(command) ?? command.Enabled;

        /// <summary>A command by its name or its TypeGuid.</summary>
        public ICommand FindCommand(string nameOrGuid)
        {
            return Commands.Concat(StandardCommands).FirstOrDefault(c => Is(c, nameOrGuid) || string.Equals(c.Name, nameOrGuid, StringComparison.OrdinalIgnoreCase))
                   ?? throw new ArgumentException($"No command '{nameOrGuid}'.");
        }

        /// <summary>Index of a list command's subcommand, by its text or its number.</summary>
        public static int SubcommandIndex(ICommand command, string subcommand)
        {
            if (string.IsNullOrEmpty(subcommand)) return 0;
            var subs = (command as IListCommand)?.Subcommands ?? new string[0];
            var i = Array.FindIndex(subs, s => string.Equals(s, subcommand, StringComparison.OrdinalIgnoreCase));
            if (i >= 0) return i;
            if (int.TryParse(subcommand, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
            throw new ArgumentException($"'{command.Name}' has no subcommand '{subcommand}'.");
        }

        /// <summary>
        /// Runs a command as CODESYS does: ExecuteBatch(CreateBatchArguments(index)) for a list command, else ExecuteBatch(CreateBatchArguments());
        /// a standard command that a registered customization names as its original runs through the customization.
        /// </summary>
        public void Execute(ICommand command, int subcommandIndex = 0)
        {
            if (command is IStandardCommand original && CustomizationOf(command) is ICustomizedStandardCommand customized)
            {
                customized.ExecuteBatch(customized.CreateBatchArguments(false, original), original);
                return;
            }
            switch (command)
            {
                case IListCommand list:
                    list.ExecuteBatch(list.CreateBatchArguments(subcommandIndex));
                    break;
                case IStandardCommand2 standard2:
                    standard2.ExecuteBatch(standard2.CreateBatchArguments(false));
                    break;
                case IStandardCommand standard:
                    standard.ExecuteBatch(standard.CreateBatchArguments());
                    break;
                default:
                    command.ExecuteBatch(new string[0]);
                    break;
            }
        }

        // ---- build, online ----

        public event Action<string> Built;

        /// <summary>Builds the application (BeforeCompile, the objects put their language models) and returns the models as text.</summary>
        public string Build()
        {
            LastBuildText = LanguageModelManager.Build(ProjectHandle, ApplicationGuid);
            Built?.Invoke(LastBuildText);
            return LastBuildText;
        }

        public bool IsLoggedIn => OnlineDevice.IsConnected;

        public void Login() => OnlineDevice.Connect();

        public void Logout() => OnlineDevice.Disconnect();

        // ---- listing ----

        /// <summary>The project tree, one object a line, indented by depth: "Name [ObjectType]".</summary>
        public string DumpTree()
        {
            var sb = new StringBuilder();
            void Walk(Guid g, int depth)
            {
                var meta = ObjectManager.GetMetaObjectStub(ProjectHandle, g);
                sb.Append(' ', depth * 2).Append(meta.Name).Append(" [").Append(meta.ObjectType?.Name).AppendLine("]");
                foreach (var c in meta.SubObjectGuids) Walk(c, depth + 1);
            }
            foreach (var r in RootObjects) Walk(r, 0);
            return sb.ToString();
        }

        /// <summary>The message storage by category: "[Category] Severity: text".</summary>
        public string DumpMessages()
        {
            var sb = new StringBuilder();
            foreach (var category in MessageStorage.Categories)
                foreach (var m in MessageStorage.GetMessages(category))
                    sb.Append('[').Append(category.Text).Append("] ").Append(m.Severity).Append(": ").AppendLine(m.Text);
            return sb.ToString();
        }

        // ---- helpers ----

        /// <summary>Sets a control found by Name below the root: a check box or radio button to a checked state, a list to an item, a button is clicked, else its text.</summary>
        public static void SetControl(Control root, string controlName, string value)
        {
            var control = root.Controls.Find(controlName, true).FirstOrDefault() ?? (root.Name == controlName ? root : null)
                          ?? throw new ArgumentException($"No control '{controlName}'.");
            switch (control)
            {
                case CheckBox box:
                    box.Checked = ParseBool(value);
                    break;
                case RadioButton radio:
                    radio.Checked = ParseBool(value);
                    break;
                case NumericUpDown number:
                    number.Value = decimal.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case ListControl list when list is ComboBox || list is ListBox:
                    var items = list is ComboBox combo ? (System.Collections.IList)combo.Items : ((ListBox)list).Items;
                    var index = items.Cast<object>().ToList().FindIndex(i => string.Equals(list.GetItemText(i), value, StringComparison.OrdinalIgnoreCase));
                    if (index >= 0) list.SelectedIndex = index;
                    else if (list is ComboBox c && c.DropDownStyle != ComboBoxStyle.DropDownList) c.Text = value;
                    else throw new ArgumentException($"'{controlName}' has no item '{value}'.");
                    break;
                case Button button:
                    Click(button, value);
                    break;
                default:
                    control.Text = value;
                    break;
            }
        }

        /// <summary>
        /// Clicks the button as the user does (Mono's PerformClick does nothing on a page that is not shown). The value
        /// names, separated by commas, the kinematic blocks that the selectors opened by the click take in order; a
        /// selector past the names is cancelled.
        /// </summary>
        private static void Click(Button button, string value)
        {
            var names = new Queue<string>(value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            var missing = new List<string>();
            var choose = ControlCreation.Choose;
            ControlCreation.Choose = (offered, isTool) =>
            {
                if (names.Count == 0) return null;
                var name = names.Dequeue();
                var chosen = offered.FirstOrDefault(k => string.Equals(k.ToString(), name, StringComparison.OrdinalIgnoreCase)
                                                        || k.ToString().EndsWith("." + name, StringComparison.OrdinalIgnoreCase));
                if (chosen == null) missing.Add(name);
                return chosen;
            };
            try
            {
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });
            }
            finally
            {
                ControlCreation.Choose = choose;
            }
            if (missing.Count > 0) throw new ArgumentException($"No selector opened by '{button.Name}' offered {string.Join(", ", missing)}.");
        }

        private static bool ParseBool(string value)
        {
            switch ((value ?? "").ToLowerInvariant())
            {
                case "1": case "true": case "checked": case "on": case "yes": return true;
                case "0": case "false": case "unchecked": case "off": case "no": return false;
                default: throw new ArgumentException($"'{value}' is not a checked state.");
            }
        }

        /// <summary>Whether the key is the TypeGuid of the component.</summary>
        private static bool Is(object component, string key) => Guid.TryParse(key, out var g) && TypeGuidAttribute.Get(component.GetType()) == g;

        private static bool Try(Func<bool> f)
        {
            try { return f(); }
            catch (Exception) { return false; }
        }

        /// <summary>Closes the open editors and the project.</summary>
        public void Dispose()
        {
            foreach (var e in _editors.ToList())
                try { Close(e); } catch (Exception) { }
            if (OnlineDevice.IsConnected) Logout();
            Engine.ProjectManager.CloseProject(Project);
        }
    }
}
