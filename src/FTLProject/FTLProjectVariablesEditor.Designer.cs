using _3S.CoDeSys.Controls.Controls;
using System.ComponentModel;

namespace Zallevia.Robotics.FTLProject
{
    partial class FTLProjectVariablesEditor
    {
        private IContainer components = null;

        private SynEdControl ProjectVariablesEditor;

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
            this.ProjectVariablesEditor = new _3S.CoDeSys.Controls.Controls.SynEdControl();
            this.SuspendLayout();
            // 
            // ProjectVariablesEditor
            // 
            this.ProjectVariablesEditor.AcceptsEnter = true;
            this.ProjectVariablesEditor.AcceptsEscape = true;
            this.ProjectVariablesEditor.AcceptsTab = true;
            this.ProjectVariablesEditor.CaretPosition = 0;
            this.ProjectVariablesEditor.ControlReturnForNewline = false;
            this.ProjectVariablesEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ProjectVariablesEditor.FirstLine = 0;
            this.ProjectVariablesEditor.HorizontalOffset = 0;
            this.ProjectVariablesEditor.Location = new System.Drawing.Point(0, 0);
            this.ProjectVariablesEditor.MultiSelect = false;
            this.ProjectVariablesEditor.Name = "ProjectVariablesEditor";
            this.ProjectVariablesEditor.Overwrite = false;
            this.ProjectVariablesEditor.PaintReadOnlyState = true;
            this.ProjectVariablesEditor.SelectedText = null;
            this.ProjectVariablesEditor.Selection = new _3S.CoDeSys.Controls.Controls.Selection[0];
            this.ProjectVariablesEditor.ShowZoomButtons = true;
            this.ProjectVariablesEditor.SingleLine = false;
            this.ProjectVariablesEditor.SingleLineCueEvenIfFocused = true;
            this.ProjectVariablesEditor.SingleLineCueText = "";
            this.ProjectVariablesEditor.Size = new System.Drawing.Size(1344, 857);
            this.ProjectVariablesEditor.TabIndex = 1;
            this.ProjectVariablesEditor.ZoomFactor = 1F;
            this.ProjectVariablesEditor.ContentModifying += new _3S.CoDeSys.Controls.Controls.ContentModifyingEventHandler(this.VariablesEditor_ContentModifying);
            this.ProjectVariablesEditor.ContentInserted += new _3S.CoDeSys.Controls.Controls.ContentInsertedEventHandler(this.VariablesEditor_ContentInserted);
            this.ProjectVariablesEditor.ContentRemoved += new _3S.CoDeSys.Controls.Controls.ContentRemovedEventHandler(this.VariablesEditor_ContentRemoved);
            // 
            // FTLProjectVariablesEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ProjectVariablesEditor);
            this.Name = "FTLProjectVariablesEditor";
            this.Size = new System.Drawing.Size(1344, 857);
            this.ResumeLayout(false);

        }
    }
}
