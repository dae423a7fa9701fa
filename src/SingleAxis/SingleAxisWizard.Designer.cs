namespace Zallevia.Robotics.SingleAxis
{
    partial class SingleAxisWizard
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TabPage SingleAxisTabPage;
        private System.Windows.Forms.TextBox DelayBreakReleaseTextBox;
        private System.Windows.Forms.Label DelayBreakReleaseLabel;
        private System.Windows.Forms.TabControl SingleAxisWizardTabControl;
        private System.Windows.Forms.ErrorProvider ErrorProvider;
        private System.Windows.Forms.TextBox ProgramStopFactorTextBox;
        private System.Windows.Forms.TextBox TimeoutPowerOnTextBox;
        private System.Windows.Forms.Label ProgramStopFactorLabel;
        private System.Windows.Forms.Label TimeoutPowerOnLabel;
        private System.Windows.Forms.TextBox HomingAccelerationTextBox;
        private System.Windows.Forms.TextBox HomingVelocityZeroTextBox;
        private System.Windows.Forms.Label HomingAccelerationLabel;
        private System.Windows.Forms.TextBox HomingVelocitySwitchTextBox;
        private System.Windows.Forms.Label HomingVelocityZeroLabel;
        private System.Windows.Forms.TextBox HomingOffsetTextBox;
        private System.Windows.Forms.Label HomingVelocitySwitchLabel;
        private System.Windows.Forms.TextBox HomingMethodTextBox;
        private System.Windows.Forms.Label HomingOffsetLabel;
        private System.Windows.Forms.TextBox HomingTimeoutTextBox;
        private System.Windows.Forms.Label HomingMethodLabel;
        private System.Windows.Forms.Label HomingTimeoutLabel;
        private System.Windows.Forms.TextBox AxisNameTextBox;
        private System.Windows.Forms.Label AxisNameLabel;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(SingleAxisWizard));
            this.SingleAxisTabPage = new System.Windows.Forms.TabPage();
            this.HomingAccelerationTextBox = new System.Windows.Forms.TextBox();
            this.HomingVelocityZeroTextBox = new System.Windows.Forms.TextBox();
            this.HomingAccelerationLabel = new System.Windows.Forms.Label();
            this.HomingVelocitySwitchTextBox = new System.Windows.Forms.TextBox();
            this.HomingVelocityZeroLabel = new System.Windows.Forms.Label();
            this.HomingOffsetTextBox = new System.Windows.Forms.TextBox();
            this.HomingVelocitySwitchLabel = new System.Windows.Forms.Label();
            this.HomingMethodTextBox = new System.Windows.Forms.TextBox();
            this.HomingOffsetLabel = new System.Windows.Forms.Label();
            this.HomingTimeoutTextBox = new System.Windows.Forms.TextBox();
            this.HomingMethodLabel = new System.Windows.Forms.Label();
            this.ProgramStopFactorTextBox = new System.Windows.Forms.TextBox();
            this.HomingTimeoutLabel = new System.Windows.Forms.Label();
            this.TimeoutPowerOnTextBox = new System.Windows.Forms.TextBox();
            this.ProgramStopFactorLabel = new System.Windows.Forms.Label();
            this.DelayBreakReleaseTextBox = new System.Windows.Forms.TextBox();
            this.TimeoutPowerOnLabel = new System.Windows.Forms.Label();
            this.AxisNameTextBox = new System.Windows.Forms.TextBox();
            this.DelayBreakReleaseLabel = new System.Windows.Forms.Label();
            this.AxisNameLabel = new System.Windows.Forms.Label();
            this.SingleAxisWizardTabControl = new System.Windows.Forms.TabControl();
            this.ErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.SingleAxisTabPage.SuspendLayout();
            this.SingleAxisWizardTabControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // SingleAxisTabPage
            // 
            this.SingleAxisTabPage.Controls.Add(this.HomingAccelerationTextBox);
            this.SingleAxisTabPage.Controls.Add(this.HomingVelocityZeroTextBox);
            this.SingleAxisTabPage.Controls.Add(this.HomingAccelerationLabel);
            this.SingleAxisTabPage.Controls.Add(this.HomingVelocitySwitchTextBox);
            this.SingleAxisTabPage.Controls.Add(this.HomingVelocityZeroLabel);
            this.SingleAxisTabPage.Controls.Add(this.HomingOffsetTextBox);
            this.SingleAxisTabPage.Controls.Add(this.HomingVelocitySwitchLabel);
            this.SingleAxisTabPage.Controls.Add(this.HomingMethodTextBox);
            this.SingleAxisTabPage.Controls.Add(this.HomingOffsetLabel);
            this.SingleAxisTabPage.Controls.Add(this.HomingTimeoutTextBox);
            this.SingleAxisTabPage.Controls.Add(this.HomingMethodLabel);
            this.SingleAxisTabPage.Controls.Add(this.ProgramStopFactorTextBox);
            this.SingleAxisTabPage.Controls.Add(this.HomingTimeoutLabel);
            this.SingleAxisTabPage.Controls.Add(this.TimeoutPowerOnTextBox);
            this.SingleAxisTabPage.Controls.Add(this.ProgramStopFactorLabel);
            this.SingleAxisTabPage.Controls.Add(this.DelayBreakReleaseTextBox);
            this.SingleAxisTabPage.Controls.Add(this.TimeoutPowerOnLabel);
            this.SingleAxisTabPage.Controls.Add(this.AxisNameTextBox);
            this.SingleAxisTabPage.Controls.Add(this.DelayBreakReleaseLabel);
            this.SingleAxisTabPage.Controls.Add(this.AxisNameLabel);
            resources.ApplyResources(this.SingleAxisTabPage, "SingleAxisTabPage");
            this.SingleAxisTabPage.Name = "SingleAxisTabPage";
            this.SingleAxisTabPage.UseVisualStyleBackColor = true;
            // 
            // HomingAccelerationTextBox
            // 
            this.ErrorProvider.SetIconPadding(this.HomingAccelerationTextBox, ((int)(resources.GetObject("HomingAccelerationTextBox.IconPadding"))));
            resources.ApplyResources(this.HomingAccelerationTextBox, "HomingAccelerationTextBox");
            this.HomingAccelerationTextBox.Name = "HomingAccelerationTextBox";
            this.HomingAccelerationTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.Value_Validating);
            // 
            // HomingVelocityZeroTextBox
            // 
            this.ErrorProvider.SetIconPadding(this.HomingVelocityZeroTextBox, ((int)(resources.GetObject("HomingVelocityZeroTextBox.IconPadding"))));
            resources.ApplyResources(this.HomingVelocityZeroTextBox, "HomingVelocityZeroTextBox");
            this.HomingVelocityZeroTextBox.Name = "HomingVelocityZeroTextBox";
            this.HomingVelocityZeroTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.Value_Validating);
            // 
            // HomingAccelerationLabel
            // 
            resources.ApplyResources(this.HomingAccelerationLabel, "HomingAccelerationLabel");
            this.HomingAccelerationLabel.Name = "HomingAccelerationLabel";
            // 
            // HomingVelocitySwitchTextBox
            // 
            this.ErrorProvider.SetIconPadding(this.HomingVelocitySwitchTextBox, ((int)(resources.GetObject("HomingVelocitySwitchTextBox.IconPadding"))));
            resources.ApplyResources(this.HomingVelocitySwitchTextBox, "HomingVelocitySwitchTextBox");
            this.HomingVelocitySwitchTextBox.Name = "HomingVelocitySwitchTextBox";
            this.HomingVelocitySwitchTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.Value_Validating);
            // 
            // HomingVelocityZeroLabel
            // 
            resources.ApplyResources(this.HomingVelocityZeroLabel, "HomingVelocityZeroLabel");
            this.HomingVelocityZeroLabel.Name = "HomingVelocityZeroLabel";
            // 
            // HomingOffsetTextBox
            // 
            this.ErrorProvider.SetIconPadding(this.HomingOffsetTextBox, ((int)(resources.GetObject("HomingOffsetTextBox.IconPadding"))));
            resources.ApplyResources(this.HomingOffsetTextBox, "HomingOffsetTextBox");
            this.HomingOffsetTextBox.Name = "HomingOffsetTextBox";
            this.HomingOffsetTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.Value_Validating);
            // 
            // HomingVelocitySwitchLabel
            // 
            resources.ApplyResources(this.HomingVelocitySwitchLabel, "HomingVelocitySwitchLabel");
            this.HomingVelocitySwitchLabel.Name = "HomingVelocitySwitchLabel";
            // 
            // HomingMethodTextBox
            // 
            this.ErrorProvider.SetIconPadding(this.HomingMethodTextBox, ((int)(resources.GetObject("HomingMethodTextBox.IconPadding"))));
            resources.ApplyResources(this.HomingMethodTextBox, "HomingMethodTextBox");
            this.HomingMethodTextBox.Name = "HomingMethodTextBox";
            this.HomingMethodTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.Value_Validating);
            // 
            // HomingOffsetLabel
            // 
            resources.ApplyResources(this.HomingOffsetLabel, "HomingOffsetLabel");
            this.HomingOffsetLabel.Name = "HomingOffsetLabel";
            // 
            // HomingTimeoutTextBox
            // 
            this.ErrorProvider.SetIconPadding(this.HomingTimeoutTextBox, ((int)(resources.GetObject("HomingTimeoutTextBox.IconPadding"))));
            resources.ApplyResources(this.HomingTimeoutTextBox, "HomingTimeoutTextBox");
            this.HomingTimeoutTextBox.Name = "HomingTimeoutTextBox";
            this.HomingTimeoutTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.Value_Validating);
            // 
            // HomingMethodLabel
            // 
            resources.ApplyResources(this.HomingMethodLabel, "HomingMethodLabel");
            this.HomingMethodLabel.Name = "HomingMethodLabel";
            // 
            // ProgramStopFactorTextBox
            // 
            this.ErrorProvider.SetIconPadding(this.ProgramStopFactorTextBox, ((int)(resources.GetObject("ProgramStopFactorTextBox.IconPadding"))));
            resources.ApplyResources(this.ProgramStopFactorTextBox, "ProgramStopFactorTextBox");
            this.ProgramStopFactorTextBox.Name = "ProgramStopFactorTextBox";
            this.ProgramStopFactorTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.Value_Validating);
            // 
            // HomingTimeoutLabel
            // 
            resources.ApplyResources(this.HomingTimeoutLabel, "HomingTimeoutLabel");
            this.HomingTimeoutLabel.Name = "HomingTimeoutLabel";
            // 
            // TimeoutPowerOnTextBox
            // 
            this.ErrorProvider.SetIconPadding(this.TimeoutPowerOnTextBox, ((int)(resources.GetObject("TimeoutPowerOnTextBox.IconPadding"))));
            resources.ApplyResources(this.TimeoutPowerOnTextBox, "TimeoutPowerOnTextBox");
            this.TimeoutPowerOnTextBox.Name = "TimeoutPowerOnTextBox";
            this.TimeoutPowerOnTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.Value_Validating);
            // 
            // ProgramStopFactorLabel
            // 
            resources.ApplyResources(this.ProgramStopFactorLabel, "ProgramStopFactorLabel");
            this.ProgramStopFactorLabel.Name = "ProgramStopFactorLabel";
            // 
            // DelayBreakReleaseTextBox
            // 
            this.ErrorProvider.SetIconPadding(this.DelayBreakReleaseTextBox, ((int)(resources.GetObject("DelayBreakReleaseTextBox.IconPadding"))));
            resources.ApplyResources(this.DelayBreakReleaseTextBox, "DelayBreakReleaseTextBox");
            this.DelayBreakReleaseTextBox.Name = "DelayBreakReleaseTextBox";
            this.DelayBreakReleaseTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.Value_Validating);
            // 
            // TimeoutPowerOnLabel
            // 
            resources.ApplyResources(this.TimeoutPowerOnLabel, "TimeoutPowerOnLabel");
            this.TimeoutPowerOnLabel.Name = "TimeoutPowerOnLabel";
            // 
            // AxisNameTextBox
            // 
            this.ErrorProvider.SetIconPadding(this.AxisNameTextBox, ((int)(resources.GetObject("AxisNameTextBox.IconPadding"))));
            resources.ApplyResources(this.AxisNameTextBox, "AxisNameTextBox");
            this.AxisNameTextBox.Name = "AxisNameTextBox";
            this.AxisNameTextBox.Validated += new System.EventHandler(this.NameValue_Validated);
            // 
            // DelayBreakReleaseLabel
            // 
            resources.ApplyResources(this.DelayBreakReleaseLabel, "DelayBreakReleaseLabel");
            this.DelayBreakReleaseLabel.Name = "DelayBreakReleaseLabel";
            // 
            // AxisNameLabel
            // 
            resources.ApplyResources(this.AxisNameLabel, "AxisNameLabel");
            this.AxisNameLabel.Name = "AxisNameLabel";
            // 
            // SingleAxisWizardTabControl
            // 
            resources.ApplyResources(this.SingleAxisWizardTabControl, "SingleAxisWizardTabControl");
            this.SingleAxisWizardTabControl.Controls.Add(this.SingleAxisTabPage);
            this.SingleAxisWizardTabControl.Name = "SingleAxisWizardTabControl";
            this.SingleAxisWizardTabControl.SelectedIndex = 0;
            // 
            // ErrorProvider
            // 
            this.ErrorProvider.ContainerControl = this;
            this.ErrorProvider.DataMember = "";
            this.ErrorProvider.Icon = Resources.Resources.status_warning;
            // 
            // SingleAxisWizard
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.SingleAxisWizardTabControl);
            this.DoubleBuffered = true;
            this.Name = "SingleAxisWizard";
            this.SingleAxisTabPage.ResumeLayout(false);
            this.SingleAxisTabPage.PerformLayout();
            this.SingleAxisWizardTabControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
