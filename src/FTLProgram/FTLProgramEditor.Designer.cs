using System.Windows.Forms;

namespace Zallevia.Robotics.FTLProgram
{
    partial class FTLProgramEditor
    {
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        private _3S.CoDeSys.Controls.Controls.SplitContainerEx SplitContainer;
        private _3S.CoDeSys.Controls.Controls.SynEdControl VariablesEditor;
        private _3S.CoDeSys.Controls.Controls.SynEdControl CodeEditor;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            SplitContainer = new _3S.CoDeSys.Controls.Controls.SplitContainerEx();
            VariablesEditor = new _3S.CoDeSys.Controls.Controls.SynEdControl();
            CodeEditor = new _3S.CoDeSys.Controls.Controls.SynEdControl();
            ((System.ComponentModel.ISupportInitialize)SplitContainer).BeginInit();
            SplitContainer.Panel1.SuspendLayout();
            SplitContainer.Panel2.SuspendLayout();
            SplitContainer.SuspendLayout();
            SuspendLayout();
            // 
            // SplitContainer
            // 
            SplitContainer.Dock = DockStyle.Fill;
            SplitContainer.Location = new System.Drawing.Point(0, 0);
            SplitContainer.Name = "splitContainerEx1";
            SplitContainer.Orientation = Orientation.Horizontal;
            // 
            // SplitContainer.Panel1
            // 
            SplitContainer.Panel1.Controls.Add(VariablesEditor);
            SplitContainer.Panel1MinSize = 0;
            // 
            // SplitContainer.Panel2
            // 
            SplitContainer.Panel2.Controls.Add(CodeEditor);
            SplitContainer.Panel2MinSize = 0;
            SplitContainer.RestoredSplitterRatio = 0.3057176196032672;
            SplitContainer.Size = new System.Drawing.Size(1344, 857);
            SplitContainer.SplitterDistance = 262;
            SplitContainer.SplitterWidth = 6;
            SplitContainer.TabIndex = 0;
            // 
            // VariablesEditor
            // 
            VariablesEditor.AcceptsEnter = true;
            VariablesEditor.AcceptsEscape = true;
            VariablesEditor.AcceptsTab = true;
            VariablesEditor.CaretPosition = 0;
            VariablesEditor.ControlReturnForNewline = false;
            VariablesEditor.Dock = DockStyle.Fill;
            VariablesEditor.FirstLine = 0;
            VariablesEditor.HorizontalOffset = 0;
            VariablesEditor.Location = new System.Drawing.Point(0, 0);
            VariablesEditor.MultiSelect = false;
            VariablesEditor.Name = "VariablesEditor";
            VariablesEditor.Overwrite = false;
            VariablesEditor.PaintReadOnlyState = true;
            VariablesEditor.SelectedText = null;
            VariablesEditor.Selection = new _3S.CoDeSys.Controls.Controls.Selection[0];
            VariablesEditor.ShowZoomButtons = true;
            VariablesEditor.SingleLine = false;
            VariablesEditor.SingleLineCueEvenIfFocused = true;
            VariablesEditor.SingleLineCueText = "";
            VariablesEditor.Size = new System.Drawing.Size(1344, 262);
            VariablesEditor.TabIndex = 0;
            VariablesEditor.ZoomFactor = 1F;
            VariablesEditor.ContentModifying += this.VariablesEditor_ContentModifying;
            VariablesEditor.ContentInserted += this.VariablesEditor_ContentInserted;
            VariablesEditor.ContentRemoved += this.VariablesEditor_ContentRemoved;
            // 
            // CodeEditor
            // 
            CodeEditor.AcceptsEnter = true;
            CodeEditor.AcceptsEscape = true;
            CodeEditor.AcceptsTab = true;
            CodeEditor.CaretPosition = 0;
            CodeEditor.ControlReturnForNewline = false;
            CodeEditor.Dock = DockStyle.Fill;
            CodeEditor.FirstLine = 0;
            CodeEditor.HorizontalOffset = 0;
            CodeEditor.Location = new System.Drawing.Point(0, 0);
            CodeEditor.MultiSelect = false;
            CodeEditor.Name = "CodeEditor";
            CodeEditor.Overwrite = false;
            CodeEditor.PaintReadOnlyState = true;
            CodeEditor.SelectedText = null;
            CodeEditor.Selection = new _3S.CoDeSys.Controls.Controls.Selection[0];
            CodeEditor.ShowZoomButtons = true;
            CodeEditor.SingleLine = false;
            CodeEditor.SingleLineCueEvenIfFocused = true;
            CodeEditor.SingleLineCueText = "";
            CodeEditor.Size = new System.Drawing.Size(1344, 589);
            CodeEditor.TabIndex = 0;
            CodeEditor.ZoomFactor = 1F;
            CodeEditor.ContentModifying += this.CodeEditor_ContentModifying;
            CodeEditor.ContentInserted += this.CodeEditor_ContentInserted;
            CodeEditor.ContentRemoved += this.CodeEditor_ContentRemoved;
            // 
            // FTLProgramEditor
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(SplitContainer);
            Name = "FTLProgramEditor";
            Size = new System.Drawing.Size(1344, 857);
            SplitContainer.Panel1.ResumeLayout(false);
            SplitContainer.Panel1.PerformLayout();
            SplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)SplitContainer).EndInit();
            SplitContainer.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
    }
}
