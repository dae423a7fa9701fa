using _3S.CoDeSys.Controls.Controls;
using System.ComponentModel;

namespace Zallevia.Robotics.Robot.RobotVariables
{
    partial class RobotVariablesEditor
    {
        private IContainer components = null;

        private SynEdControl VariablesEditor;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.VariablesEditor = new _3S.CoDeSys.Controls.Controls.SynEdControl();
            this.SuspendLayout();
            // 
            // VariablesEditor
            // 
            this.VariablesEditor.AcceptsEnter = true;
            this.VariablesEditor.AcceptsEscape = true;
            this.VariablesEditor.AcceptsTab = true;
            this.VariablesEditor.CaretPosition = 0;
            this.VariablesEditor.ControlReturnForNewline = false;
            this.VariablesEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.VariablesEditor.FirstLine = 0;
            this.VariablesEditor.HorizontalOffset = 0;
            this.VariablesEditor.Location = new System.Drawing.Point(0, 0);
            this.VariablesEditor.MultiSelect = false;
            this.VariablesEditor.Name = "VariablesEditor";
            this.VariablesEditor.Overwrite = false;
            this.VariablesEditor.PaintReadOnlyState = true;
            this.VariablesEditor.SelectedText = null;
            this.VariablesEditor.Selection = new _3S.CoDeSys.Controls.Controls.Selection[0];
            this.VariablesEditor.ShowZoomButtons = true;
            this.VariablesEditor.SingleLine = false;
            this.VariablesEditor.SingleLineCueEvenIfFocused = true;
            this.VariablesEditor.SingleLineCueText = "";
            this.VariablesEditor.Size = new System.Drawing.Size(1344, 857);
            this.VariablesEditor.TabIndex = 1;
            this.VariablesEditor.ZoomFactor = 1F;
            this.VariablesEditor.ContentModifying += new _3S.CoDeSys.Controls.Controls.ContentModifyingEventHandler(this.VariablesEditor_ContentModifying);
            this.VariablesEditor.ContentInserted += new _3S.CoDeSys.Controls.Controls.ContentInsertedEventHandler(this.VariablesEditor_ContentInserted);
            this.VariablesEditor.ContentRemoved += new _3S.CoDeSys.Controls.Controls.ContentRemovedEventHandler(this.VariablesEditor_ContentRemoved);
            // 
            // RobotVariablesEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.VariablesEditor);
            this.Name = "RobotVariablesEditor";
            this.Size = new System.Drawing.Size(1344, 857);
            this.ResumeLayout(false);

        }
    }
}
