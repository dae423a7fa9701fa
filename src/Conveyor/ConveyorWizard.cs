using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using Zallevia.Robotics.Resources;

namespace Zallevia.Robotics.Conveyor
{
    /// <inheritdoc />
    public class ConveyorWizard : UserControl
    {
        /// <inheritdoc />
        public ConveyorWizard()
        {
            // The designer builds every control and the ErrorProvider, so nothing below may touch
            // them before this call.
            InitializeComponent();
            ErrorProvider?.Clear();
        }

        /// <summary>
        /// Gets or sets the double of the duplication's tolerance.<br/>
        /// <remarks>Determines the maximum distance between two work objects before they're considered duplicates</remarks>
        /// </summary>
        public double DuplicationTolerance { get; set; } = 0.0;

        /// <summary>
        /// Gets or sets the string representation of the conveyor's name.
        /// </summary>
        public string ConveyorName { get; set; } = "Conveyor";

        /// <summary>
        /// Gets or sets the double of the conveyor's resolution.<br/>
        /// <remarks>This value is the "granularity" of the conveyor's belt.</remarks>
        /// </summary>
        public double Resolution { get; set; } = 1.0;

        /// <summary>
        /// Gets or sets the double of the conveyor's distance to keep in the world objects.<br/>
        /// <remarks>If the conveyor drives this distance from the safe position, the system removes all workObjects 
        /// that are further away than the distance defined in this attribute.
        /// </remarks>
        /// </summary>
        public double DistanceKeepInWorkObjects { get; set; } = 600;

        /// <summary>
        /// Gets whether the distance-keep check box is checked.
        /// </summary>
        public bool EnableCheckbox => DistanceKeepCheckBox.Checked;

        #region UI / UX

        /// <summary>
        /// Control for InputField Name
        /// This control is exposed since it is needed to detect the Enter Key (EnableOnEnterKey)
        /// </summary>
        public Control NameControl => NameValue2;

        /// <summary>
        /// Name checks of conveyor tab page
        /// </summary>
        private void Name_Validating(object sender, CancelEventArgs e)
        {
            // The name is stored only when it passes; on failure the previous ConveyorName stays
            // and focus is kept in the box.
            if (IsValidConveyorName(e))
            {
                ConveyorName = NameValue2.Text;
            }
        }

        /// <summary>
        /// Resolution checks of conveyor tab page
        /// </summary>
        private void Resolution_Validating(object sender, CancelEventArgs e)
        {
            // A null result means the text did not parse, Cancel is already set and the property
            // keeps its last good value.
            double? result = CheckValue(ResolutionValue2, e);
            if (result != null)
            {
                Resolution = (double) result;
            }
        }

        /// <summary>
        /// DuplicationTolerance checks of conveyor tab page
        /// </summary>
        private void DuplicationTolerance_Validating(object sender, CancelEventArgs e)
        {
            double? result = CheckValue(DuplicationToleranceValue2, e);
            if (result != null)
            {
                DuplicationTolerance = (double) result;
            }
        }

        /// <summary>
        /// DistanceKeepInWorkObjects checks of conveyor tab page
        /// </summary>
        private void DistanceKeepValue_Validating(object sender, CancelEventArgs e)
        {
            double? result = CheckValue(DistanceKeepValue2, e);
            if (result != null)
            {
                DistanceKeepInWorkObjects = (double) result;
            }

            // Resets the icon padding on every validation pass, overriding the resource value
            // applied in the designer.
            ErrorProvider.SetIconPadding(DistanceKeepValue2, 18);
        }

        // Reset error messages if content in textbox is properly set again
        private void NameValue2_Validated(object sender, EventArgs e)
        {
            // Validated fires only after Validating was not cancelled, so clearing here never
            // hides a live error.
            ErrorProvider.SetError(NameValue2, "");
        }

        private void ResolutionValue2_Validated(object sender, EventArgs e)
        {
            ErrorProvider.SetError(ResolutionValue2, "");
        }

        private void DuplicationToleranceValue2_Validated(object sender, EventArgs e)
        {
            ErrorProvider.SetError(DuplicationToleranceValue2, "");
        }

        private void DistanceKeepValue2_Validated(object sender, EventArgs e)
        {
            ErrorProvider.SetError(DistanceKeepValue2, "");
        }

        private void DistanceKeepCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecking disables the box, and a disabled control is not validated, so its last
            // value is kept.
            DistanceKeepValue2.Enabled = DistanceKeepCheckBox.Checked;
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// Clears error icons before the base dispose so none stay visible while the app shuts
        /// down; the finalizer (disposing false) leaves the UI components alone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                //Resolving error messages which could be created by the wizards at app exit
                ErrorProvider.Clear();
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private Form _closingForm;

        /// <summary>
        /// ParentForm is unknown until the control is placed, so the Closing hook is attached here
        /// rather than in the constructor.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);

            // Only the current form holds a subscription: the former form's one is removed here,
            // and the handler unsubscribes itself so a closing form does not keep it.
            if (_closingForm != null)
            {
                _closingForm.Closing -= ParentForm_Closing;
            }
            _closingForm = ParentForm;
            if (_closingForm != null)
            {
                _closingForm.Closing += ParentForm_Closing;
            }
        }

        private void ParentForm_Closing(object sender, CancelEventArgs e)
        {
            //Resolving error messages which could be created by the wizards at app exit
            ErrorProvider.Clear();

            // Unsubscribing stops the closed form from holding a reference to this control.
            ((Form)sender).Closing -= ParentForm_Closing;
        }

        #endregion

        #region Code Generated by Visual Studio

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private TabPage ConveyorTabPage;
        private Label ResolutionValueLabel;
        private Label NameLabel;
        private TabControl ConveyorWizardTabControl;
        private ErrorProvider ErrorProvider;
        private Label DistanceKeepLabel;
        private Label DuplicationToleranceLabel;
        private System.Windows.Forms.TextBox NameValue2;
        private System.Windows.Forms.TextBox DistanceKeepValue2;
        private System.Windows.Forms.TextBox DuplicationToleranceValue2;
        private System.Windows.Forms.TextBox ResolutionValue2;
        private CheckBox DistanceKeepCheckBox;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConveyorWizard));
            this.ConveyorTabPage = new System.Windows.Forms.TabPage();
            this.DistanceKeepCheckBox = new System.Windows.Forms.CheckBox();
            this.DistanceKeepValue2 = new System.Windows.Forms.TextBox();
            this.DuplicationToleranceValue2 = new System.Windows.Forms.TextBox();
            this.ResolutionValue2 = new System.Windows.Forms.TextBox();
            this.NameValue2 = new System.Windows.Forms.TextBox();
            this.DistanceKeepLabel = new System.Windows.Forms.Label();
            this.DuplicationToleranceLabel = new System.Windows.Forms.Label();
            this.ResolutionValueLabel = new System.Windows.Forms.Label();
            this.NameLabel = new System.Windows.Forms.Label();
            this.ConveyorWizardTabControl = new System.Windows.Forms.TabControl();
            this.ErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.ConveyorTabPage.SuspendLayout();
            this.ConveyorWizardTabControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // ConveyorTabPage
            // 
            this.ConveyorTabPage.Controls.Add(this.DistanceKeepCheckBox);
            this.ConveyorTabPage.Controls.Add(this.DistanceKeepValue2);
            this.ConveyorTabPage.Controls.Add(this.DuplicationToleranceValue2);
            this.ConveyorTabPage.Controls.Add(this.ResolutionValue2);
            this.ConveyorTabPage.Controls.Add(this.NameValue2);
            this.ConveyorTabPage.Controls.Add(this.DistanceKeepLabel);
            this.ConveyorTabPage.Controls.Add(this.DuplicationToleranceLabel);
            this.ConveyorTabPage.Controls.Add(this.ResolutionValueLabel);
            this.ConveyorTabPage.Controls.Add(this.NameLabel);
            resources.ApplyResources(this.ConveyorTabPage, "ConveyorTabPage");
            this.ConveyorTabPage.Name = "ConveyorTabPage";
            this.ConveyorTabPage.UseVisualStyleBackColor = true;
            // 
            // DistanceKeepCheckBox
            // 
            resources.ApplyResources(this.DistanceKeepCheckBox, "DistanceKeepCheckBox");
            this.DistanceKeepCheckBox.Name = "DistanceKeepCheckBox";
            this.DistanceKeepCheckBox.UseVisualStyleBackColor = true;
            this.DistanceKeepCheckBox.CheckedChanged += new System.EventHandler(this.DistanceKeepCheckBox_CheckedChanged);
            // 
            // DistanceKeepValue2
            // 
            resources.ApplyResources(this.DistanceKeepValue2, "DistanceKeepValue2");
            this.ErrorProvider.SetIconPadding(this.DistanceKeepValue2, ((int)(resources.GetObject("DistanceKeepValue2.IconPadding"))));
            this.DistanceKeepValue2.Name = "DistanceKeepValue2";
            this.DistanceKeepValue2.Validating += new System.ComponentModel.CancelEventHandler(this.DistanceKeepValue_Validating);
            this.DistanceKeepValue2.Validated += new System.EventHandler(this.DistanceKeepValue2_Validated);
            // 
            // DuplicationToleranceValue2
            // 
            this.ErrorProvider.SetIconPadding(this.DuplicationToleranceValue2, ((int)(resources.GetObject("DuplicationToleranceValue2.IconPadding"))));
            resources.ApplyResources(this.DuplicationToleranceValue2, "DuplicationToleranceValue2");
            this.DuplicationToleranceValue2.Name = "DuplicationToleranceValue2";
            this.DuplicationToleranceValue2.Validating += new System.ComponentModel.CancelEventHandler(this.DuplicationTolerance_Validating);
            this.DuplicationToleranceValue2.Validated += new System.EventHandler(this.DuplicationToleranceValue2_Validated);
            // 
            // ResolutionValue2
            // 
            this.ErrorProvider.SetIconPadding(this.ResolutionValue2, ((int)(resources.GetObject("ResolutionValue2.IconPadding"))));
            resources.ApplyResources(this.ResolutionValue2, "ResolutionValue2");
            this.ResolutionValue2.Name = "ResolutionValue2";
            this.ResolutionValue2.Validating += new System.ComponentModel.CancelEventHandler(this.Resolution_Validating);
            this.ResolutionValue2.Validated += new System.EventHandler(this.ResolutionValue2_Validated);
            // 
            // NameValue2
            // 
            this.ErrorProvider.SetIconPadding(this.NameValue2, ((int)(resources.GetObject("NameValue2.IconPadding"))));
            resources.ApplyResources(this.NameValue2, "NameValue2");
            this.NameValue2.Name = "NameValue2";
            this.NameValue2.Validating += new System.ComponentModel.CancelEventHandler(this.Name_Validating);
            this.NameValue2.Validated += new System.EventHandler(this.NameValue2_Validated);
            // 
            // DistanceKeepLabel
            // 
            resources.ApplyResources(this.DistanceKeepLabel, "DistanceKeepLabel");
            this.DistanceKeepLabel.Name = "DistanceKeepLabel";
            // 
            // DuplicationToleranceLabel
            // 
            resources.ApplyResources(this.DuplicationToleranceLabel, "DuplicationToleranceLabel");
            this.DuplicationToleranceLabel.Name = "DuplicationToleranceLabel";
            // 
            // ResolutionValueLabel
            // 
            resources.ApplyResources(this.ResolutionValueLabel, "ResolutionValueLabel");
            this.ResolutionValueLabel.Name = "ResolutionValueLabel";
            // 
            // NameLabel
            // 
            resources.ApplyResources(this.NameLabel, "NameLabel");
            this.NameLabel.Name = "NameLabel";
            // 
            // ConveyorWizardTabControl
            // 
            this.ConveyorWizardTabControl.Controls.Add(this.ConveyorTabPage);
            resources.ApplyResources(this.ConveyorWizardTabControl, "ConveyorWizardTabControl");
            this.ConveyorWizardTabControl.Name = "ConveyorWizardTabControl";
            this.ConveyorWizardTabControl.SelectedIndex = 0;
            // 
            // ErrorProvider
            // 
            this.ErrorProvider.ContainerControl = this;
            this.ErrorProvider.DataMember = "";
            this.ErrorProvider.Icon = ((System.Drawing.Icon)(Resources.Resources.status_warning));
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ConveyorWizardTabControl);
            this.DoubleBuffered = true;
            this.ErrorProvider.SetIconPadding(this, ((int)(resources.GetObject("$this.IconPadding"))));
            this.Name = "ConveyorWizard";
            this.ConveyorTabPage.ResumeLayout(false);
            this.ConveyorTabPage.PerformLayout();
            this.ConveyorWizardTabControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ErrorProvider)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Sets Cancel on the given args when the name fails, so a null args is only usable with a
        /// valid name.
        /// </summary>
        private bool IsValidConveyorName(CancelEventArgs e = null)
        {
            string errorString;
            string name = NameValue2?.Text;

            // errorString carries the rule that was broken and is added to the end of the shown
            // message.
            if (!Common.IsValidName(name, out errorString))
            {
                //Marking that validation failed and causes control to select content of name input field
                e.Cancel = true;
                //Select wrong area in text box
                NameValue2.Select(0, NameValue2.Text.Length);
                // Message is the conveyor-name error, the restriction hint and the specific
                // reason, joined by single spaces.
                ErrorProvider.SetError(NameValue2, Zallevia.Robotics.Resources.Resources.Error_ConveyorName + " " +
                                                   Zallevia.Robotics.Resources.Resources.Error_FTL_ConsiderRestrictions +
                                                   " " + errorString);
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Parses with the invariant culture and no thousands separator, so "1.5" is accepted and
        /// "1,5" is refused.
        /// </summary>
        private double? CheckValue(System.Windows.Forms.TextBox textBox, CancelEventArgs e)
        {
            // Null text fails TryParse and falls to the error path, where textBox.Text is read
            // again.
            if (double.TryParse(textBox?.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
            {
                // Matching is by control Name, so renaming a text box in the designer silently
                // stops this write-back.
                if (textBox.Name.Equals(nameof(ResolutionValue2)))
                {
                    Resolution = result;
                }
                else if (textBox.Name.Equals(nameof(DistanceKeepValue2)))
                {
                    DistanceKeepInWorkObjects = result;
                }
                else if (textBox.Name.Equals(nameof(DuplicationToleranceValue2)))
                {
                    DuplicationTolerance = result;
                }

                // Clears the error here too, since Validated is not raised when another handler
                // cancels.
                ErrorProvider.SetError(textBox, string.Empty);
                return result;
            }

            //Marking that validation failed and causes control to select content of the input field
            e.Cancel = true;
            //Select wrong area in text box
            textBox.Select(0, textBox.Text.Length);
            // Selecting the whole text lets the user overtype the bad value at once.
            ErrorProvider.SetError(textBox, Zallevia.Robotics.Resources.Resources.Error_ConveyorValue);
            return null;
        }
    }
}
