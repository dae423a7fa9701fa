namespace Zallevia.Robotics.MotionObject
{
    using System;

    /// <summary> 	a view to create a motion object. </summary>
    public partial class MotionWizard
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ErrorProvider ErrorProvider;
        private System.Windows.Forms.TabControl MotionWizardTabControl;
        private System.Windows.Forms.TabPage MotionTabPage;
        private System.Windows.Forms.Label SelectedKinematicNameLabel;
        private System.Windows.Forms.Button SelectKinematicButton;
        private System.Windows.Forms.Label SelectedKinematicLabel;
        private System.Windows.Forms.TextBox RobotNameTextBox;
        private System.Windows.Forms.Label MotionNameLabel;

        /// <summary>
        ///     delete temporary objects as a result of object creation exceptions
        /// </summary>
        /// <param name="projectHandle"> current project handle </param>
        /// <param name="robotObject">   robot object </param>
        private delegate void CleanTempObjects(int projectHandle, Guid robotObject);

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MotionWizard));
            this.ErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.MotionTabPage = new System.Windows.Forms.TabPage();
            this.SelectedKinematicNameLabel = new System.Windows.Forms.Label();
            this.SelectKinematicButton = new System.Windows.Forms.Button();
            this.SelectedKinematicLabel = new System.Windows.Forms.Label();
            this.RobotNameTextBox = new System.Windows.Forms.TextBox();
            this.MotionNameLabel = new System.Windows.Forms.Label();
            this.MotionWizardTabControl = new System.Windows.Forms.TabControl();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).BeginInit();
            this.MotionTabPage.SuspendLayout();
            this.MotionWizardTabControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // ErrorProvider
            // 
            this.ErrorProvider.ContainerControl = this;
            this.ErrorProvider.DataMember = "";
            resources.ApplyResources(this.ErrorProvider, "ErrorProvider");
            this.ErrorProvider.Clear();
            // 
            // MotionTabPage
            // 
            resources.ApplyResources(this.MotionTabPage, "MotionTabPage");
            this.MotionTabPage.Controls.Add(this.SelectedKinematicNameLabel);
            this.MotionTabPage.Controls.Add(this.SelectKinematicButton);
            this.MotionTabPage.Controls.Add(this.SelectedKinematicLabel);
            this.MotionTabPage.Controls.Add(this.RobotNameTextBox);
            this.MotionTabPage.Controls.Add(this.MotionNameLabel);
            this.MotionTabPage.Name = "MotionTabPage";
            this.MotionTabPage.UseVisualStyleBackColor = true;
            // 
            // SelectedKinematicNameLabel
            // 
            resources.ApplyResources(this.SelectedKinematicNameLabel, "SelectedKinematicNameLabel");
            this.ErrorProvider.SetError(this.SelectedKinematicNameLabel, resources.GetString("SelectedKinematicNameLabel.Error"));
            this.ErrorProvider.SetIconAlignment(this.SelectedKinematicNameLabel, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("SelectedKinematicNameLabel.IconAlignment"))));
            this.ErrorProvider.SetIconPadding(this.SelectedKinematicNameLabel, ((int)(resources.GetObject("SelectedKinematicNameLabel.IconPadding"))));
            this.SelectedKinematicNameLabel.Name = "SelectedKinematicNameLabel";
            // 
            // SelectKinematicButton
            // 
            resources.ApplyResources(this.SelectKinematicButton, "SelectKinematicButton");
            this.ErrorProvider.SetError(this.SelectKinematicButton, resources.GetString("SelectKinematicButton.Error"));
            this.ErrorProvider.SetIconAlignment(this.SelectKinematicButton, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("SelectKinematicButton.IconAlignment"))));
            this.ErrorProvider.SetIconPadding(this.SelectKinematicButton, ((int)(resources.GetObject("SelectKinematicButton.IconPadding"))));
            this.SelectKinematicButton.Name = "SelectKinematicButton";
            this.SelectKinematicButton.UseVisualStyleBackColor = true;
            this.SelectKinematicButton.Click += this.SelectKinematicButton_Click;
            // 
            // SelectedKinematicLabel
            // 
            resources.ApplyResources(this.SelectedKinematicLabel, "SelectedKinematicLabel");
            this.ErrorProvider.SetError(this.SelectedKinematicLabel, resources.GetString("SelectedKinematicLabel.Error"));
            this.ErrorProvider.SetIconAlignment(this.SelectedKinematicLabel, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("SelectedKinematicLabel.IconAlignment"))));
            this.ErrorProvider.SetIconPadding(this.SelectedKinematicLabel, ((int)(resources.GetObject("SelectedKinematicLabel.IconPadding"))));
            this.SelectedKinematicLabel.Name = "SelectedKinematicLabel";
            // 
            // RobotNameTextBox
            // 
            resources.ApplyResources(this.RobotNameTextBox, "RobotNameTextBox");
            this.ErrorProvider.SetError(this.RobotNameTextBox, resources.GetString("RobotNameTextBox.Error"));
            this.ErrorProvider.SetIconAlignment(this.RobotNameTextBox, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("RobotNameTextBox.IconAlignment"))));
            this.ErrorProvider.SetIconPadding(this.RobotNameTextBox, ((int)(resources.GetObject("RobotNameTextBox.IconPadding"))));
            this.RobotNameTextBox.Name = "RobotNameTextBox";
            this.RobotNameTextBox.Validating += this.MotionNameTextBox_Validating_1;
            this.RobotNameTextBox.Validated += this.MotionNameTextBox_Validated;
            // 
            // MotionNameLabel
            // 
            resources.ApplyResources(this.MotionNameLabel, "MotionNameLabel");
            this.ErrorProvider.SetError(this.MotionNameLabel, resources.GetString("MotionNameLabel.Error"));
            this.ErrorProvider.SetIconAlignment(this.MotionNameLabel, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("MotionNameLabel.IconAlignment"))));
            this.ErrorProvider.SetIconPadding(this.MotionNameLabel, ((int)(resources.GetObject("MotionNameLabel.IconPadding"))));
            this.MotionNameLabel.Name = "MotionNameLabel";
            // 
            // MotionWizardTabControl
            // 
            resources.ApplyResources(this.MotionWizardTabControl, "MotionWizardTabControl");
            this.MotionWizardTabControl.Controls.Add(this.MotionTabPage);
            this.ErrorProvider.SetError(this.MotionWizardTabControl, resources.GetString("MotionWizardTabControl.Error"));
            this.ErrorProvider.SetIconAlignment(this.MotionWizardTabControl, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("MotionWizardTabControl.IconAlignment"))));
            this.ErrorProvider.SetIconPadding(this.MotionWizardTabControl, ((int)(resources.GetObject("MotionWizardTabControl.IconPadding"))));
            this.MotionWizardTabControl.Name = "MotionWizardTabControl";
            this.MotionWizardTabControl.SelectedIndex = 0;
            // 
            // MotionWizard
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.MotionWizardTabControl);
            this.DoubleBuffered = true;
            this.ErrorProvider.SetError(this, resources.GetString("$this.Error"));
            this.ErrorProvider.SetIconAlignment(this, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("$this.IconAlignment"))));
            this.ErrorProvider.SetIconPadding(this, ((int)(resources.GetObject("$this.IconPadding"))));
            this.Name = "MotionWizard";
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).EndInit();
            this.MotionTabPage.ResumeLayout(false);
            this.MotionTabPage.PerformLayout();
            this.MotionWizardTabControl.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
