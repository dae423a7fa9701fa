namespace Zallevia.Robotics.SingleAxis
{
    using System;
    using _3S.CoDeSys;
    using _3S.CoDeSys.Core;
    using _3S.CoDeSys.Core.Components;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.Core.Views;
    using _3S.CoDeSys.ObjectManagerUtilities;
    using _3S.CoDeSys.OnlineUI;
    using _3S.CoDeSys.ProjectCompare;
    using System.Windows;
    using System.Windows.Forms;

    partial class SingleAxisEditor
    {
        #region Designer
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Windows.Forms.Control.OnHandleDestroyed implementation.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SingleAxisEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Name = "SingleAxisEditor";
            this.Size = new System.Drawing.Size(1215, 856);
            this.ResumeLayout(false);

        }

        #endregion
        #endregion
    }
}
