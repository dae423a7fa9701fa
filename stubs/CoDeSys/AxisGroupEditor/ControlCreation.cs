// Stand-in for CODESYS: the axis group editor's controls (kinematics selector, configurator, axis mapping, online control, task page).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using _3S.CoDeSys.AxisGroupObject;
using _3S.CoDeSys.Core.Components;

namespace _3S.CoDeSys.AxisGroupEditor
{
    [TypeGuid("{19F2F5CA-2F83-43D9-AF53-39573EACB5BE}")]
    public class ControlCreation : IControlCreation
    {
        /// <summary>
        /// Answers in place of the selector dialog: gets the offered blocks and whether a tool kinematic is chosen, returns the
        /// choice or null for Cancel. Unset, the selector dialog is shown.
        /// </summary>
        public static Func<IList<IKinematicFB>, bool, IKinematicFB> Choose { get; set; }

        public IEnumerable<IKinematicFB> LookupKinematics(ICustomEditorObject editor)
        {
            return KinematicsCatalogue.All;
        }

        public void CreateKinematicsSelector(ICustomEditorObject editor, bool bToolKinematics)
        {
            if (editor == null) throw new ArgumentNullException(nameof(editor));
            var offered = KinematicsCatalogue.All.Where(k => k.IsToolKinematics == bToolKinematics).Cast<IKinematicFB>().ToList();
            var choice = Choose != null ? Choose(offered, bToolKinematics) : Select(offered, bToolKinematics);
            if (!(choice is KinematicFB fb)) return;

            var axisGroup = editor.GetAxisGroupObject(true);
            if (axisGroup == null) return;
            var config = axisGroup.CreateKinematicsConfig(fb.QualifiedName);
            foreach (var unused in fb.AxisNames) config.AxisMapping.Add("");
            uint id = 0;
            foreach (var p in fb.Parameters) config.ParameterValues.Add(config.CreateParameterValue(p, id++, "0"));
            if (bToolKinematics) axisGroup.ToolKinematics = config;
            else axisGroup.MainKinematics = config;
        }

        /// <summary>The selector dialog: the offered blocks in a list; OK takes the selected one, Cancel none.</summary>
        private static IKinematicFB Select(IList<IKinematicFB> offered, bool bToolKinematics)
        {
            using (var dialog = new Form
            {
                Text = bToolKinematics ? "Select tool kinematic" : "Select kinematic", Size = new Size(360, 300),
                StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false
            })
            {
                var list = new ListBox { Dock = DockStyle.Fill };
                list.Items.AddRange(offered.Cast<object>().ToArray());
                if (list.Items.Count > 0) list.SelectedIndex = 0;
                list.DoubleClick += (s, e) => dialog.DialogResult = DialogResult.OK;
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
                var buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
                buttons.Controls.AddRange(new Control[] { ok, cancel });
                dialog.Controls.AddRange(new Control[] { list, buttons });
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                return dialog.ShowDialog() == DialogResult.OK ? (IKinematicFB)list.SelectedItem : null;
            }
        }

        public IKinematicsConfigurator CreateKinematicConfigurator(ICustomEditorObject editor, bool bToolKinematics)
        {
            var config = bToolKinematics ? editor.GetToolKinematics(false) : editor.GetMainKinematics(false);
            if (config == null) throw new InvalidOperationException("No kinematics configured");
            return new KinematicsConfigurator(editor, bToolKinematics);
        }

        /// <summary>Without the kinematic, the mapping's constructor fails with a NullReferenceException.</summary>
        public I3SControl CreateAxisMapping(ICustomEditorObject editor, bool bToolKinematics)
        {
            return new AxisMappingControl(editor, bToolKinematics);
        }

        public UserControl CreateOnlineControl(ICustomEditorObject editor)
        {
            var config = editor.GetMainKinematics(false) ?? throw new InvalidOperationException("No kinematics configured");
            var fb = KinematicsCatalogue.Find(config.FBName);
            var control = new UserControl();
            control.Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                Text = config.FBName + ": " + string.Join(", ", fb?.AxisNames ?? new string[0])
            });
            return control;
        }

        public ITaskConfig CreateTaskConfig(ICustomEditorObject editor)
        {
            return new TaskConfigControl(editor);
        }
    }

    /// <summary>A table of name and value rows, one value box per row.</summary>
    public abstract class RowsControl : UserControl
    {
        private readonly TableLayoutPanel _table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
        protected readonly List<TextBox> Boxes = new List<TextBox>();

        protected RowsControl() { Controls.Add(_table); }

        protected void SetRows(IEnumerable<KeyValuePair<string, string>> rows, EventHandler changed)
        {
            _table.Controls.Clear();
            Boxes.Clear();
            foreach (var row in rows)
            {
                var box = new TextBox { Text = row.Value, Tag = row.Key, Width = 150 };
                box.TextChanged += changed;
                _table.Controls.Add(new Label { Text = row.Key, AutoSize = true });
                _table.Controls.Add(box);
                Boxes.Add(box);
            }
        }

        /// <summary>Sets the value of a row as the user types it.</summary>
        public void SetValue(string name, string value)
        {
            var box = Boxes.FirstOrDefault(b => (string)b.Tag == name) ?? throw new ArgumentException(name);
            box.Text = value;
        }

        public string GetValue(string name) => Boxes.FirstOrDefault(b => (string)b.Tag == name)?.Text;
    }

    public class KinematicsConfigurator : RowsControl, IKinematicsConfigurator
    {
        private readonly ICustomEditorObject _editor;
        private readonly bool _tool;
        private bool _loading;

        public KinematicsConfigurator(ICustomEditorObject editor, bool bToolKinematics)
        {
            _editor = editor;
            _tool = bToolKinematics;
        }

        public event EventHandler ConfigChanged;

        public Control Control => this;

        private IKinematicsConfig Config(bool toModify) => _tool ? _editor.GetToolKinematics(toModify) : _editor.GetMainKinematics(toModify);

        public void Reload()
        {
            _loading = true;
            var config = Config(false);
            SetRows((config?.ParameterValues ?? new IParameterValue[0]).Select(p => new KeyValuePair<string, string>(p.Name, p.Value)),
                (s, e) => { if (!_loading) ConfigChanged?.Invoke(this, EventArgs.Empty); });
            _loading = false;
        }

        /// <summary>Writes the values, and checks the object out for it, only when one differs from the stored value.</summary>
        public void Save(bool bCommit)
        {
            var stored = Config(false);
            if (stored == null || !Boxes.Any(b => stored.ParameterValues.Any(p => p.Name == (string)b.Tag && p.Value != b.Text))) return;
            var config = Config(true);
            if (config == null) return;
            foreach (var box in Boxes)
            {
                var p = config.ParameterValues.FirstOrDefault(v => v.Name == (string)box.Tag);
                if (p != null) p.Value = box.Text;
            }
        }
    }

    /// <summary>Maps each axis of the kinematic to an axis object name; an edit is written to the axis group at once.</summary>
    public class AxisMappingControl : RowsControl, I3SControl
    {
        public AxisMappingControl(ICustomEditorObject editor, bool bToolKinematics)
        {
            var config = bToolKinematics ? editor.GetToolKinematics(false) : editor.GetMainKinematics(false);
            var axes = KinematicsCatalogue.Find(config.FBName)?.AxisNames
                       ?? Enumerable.Range(1, config.AxisMapping.Count).Select(i => "Axis" + i).ToArray();
            SetRows(axes.Select((a, i) => new KeyValuePair<string, string>(a, i < config.AxisMapping.Count ? config.AxisMapping[i] : "")),
                (s, e) =>
                {
                    var target = bToolKinematics ? editor.GetToolKinematics(true) : editor.GetMainKinematics(true);
                    var i = Boxes.IndexOf((TextBox)s);
                    if (target == null) return;
                    while (target.AxisMapping.Count <= i) target.AxisMapping.Add("");
                    target.AxisMapping[i] = ((TextBox)s).Text;
                });
        }
    }

    public class TaskConfigControl : UserControl, ITaskConfig
    {
        private readonly Label _label = new Label { Dock = DockStyle.Fill };
        private readonly string _planningTask;

        public TaskConfigControl(ICustomEditorObject editor)
        {
            _planningTask = editor.GetAxisGroupObject(false)?.Tasks?.PlanningTaskName ?? "";
            Controls.Add(_label);
            SetBusTaskName("");
        }

        public string BusTaskName { get; private set; }

        public void SetBusTaskName(string stName)
        {
            BusTaskName = stName;
            _label.Text = "Bus task: " + stName + Environment.NewLine + "Planning task: " + _planningTask;
        }
    }
}
