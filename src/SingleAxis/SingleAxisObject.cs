/*
 * Stores the settings of one single axis assigned to a robot system and turns them into a global
 * variable list for the compiler. The constructor subscribes to compile, project-load, removal and
 * rename events, and Dispose detaches those same handlers. Before each compile, and once after
 * project load, the object pushes its language model to the language model manager.
 * GetStructuredLanguageModel builds that model by wrapping the declaration text from
 * GetDeclarationSnippetForSingleAxisGvl in a GVL whose identity is SingleAxisGvlGuid. The property
 * setters raise PropertyChanged only when a value actually changes.
 */
namespace Zallevia.Robotics.SingleAxis
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Text;

    using _3S.CoDeSys.Core;
    using _3S.CoDeSys.Core.Components;
    using _3S.CoDeSys.Core.LanguageModel;
    using _3S.CoDeSys.Core.Objects;

    using Zallevia.Robotics.Helper;
    using Zallevia.Robotics.Robot;
    using Zallevia.Robotics.Resources;

    /// <summary>
    /// Meta object which represents the assigned single axis for the robot system.
    /// </summary>
    /// <remarks>This object is placed below the robot container object.</remarks>
    [TypeGuid("{2F667D01-DEFF-46C0-B5E6-004C5CB9343E}")]
    [StorageVersion("1.2.0.0")]
    public class SingleAxisObject : GenericObjectBase, INotifyPropertyChanged, IStructuredLanguageModelProvider, ISingleAxisObject
    {
        /// <summary>
        /// Used both as the initial value of the axis variable name and as the suffix of the
        /// generated GVL name.
        /// </summary>
        public static string DefaultName = "SingleAxis";

        private string _singleAxisObjectName = DefaultName;

        /// <summary>
        /// Created once per instance and persisted, so the generated GVL keeps the same identity
        /// across saves and reloads; duplication copies the value rather than creating a new one.
        /// </summary>
        [DefaultSerialization("SingleAxisGvlGuid")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Copy)]
        public Guid SingleAxisGvlGuid = Guid.NewGuid();

        /// <summary>
        /// Stays null until an axis is chosen; while it is null no global variable is declared.
        /// </summary>
        private string _selectedAxisReference;

        /// <summary>
        /// Time values are kept as IEC time literal text, such as T#500MS, and are written
        /// unchanged into the generated declaration, so they must already be valid literals.
        /// </summary>
        private string _delayBreakRelease = "T#500MS";

        private string _timeoutPowerOn = "T#10S";

        /// <summary>
        /// Doubles are formatted with the invariant culture in the generated code, so this default
        /// appears as 70.
        /// </summary>
        private double _programStopFactor = 70;

        private string _homingTimeout = "T#20S";

        private int _homingMethod;

        private double _homingOffset;

        private double _homingVelocitySwitch;

        private double _homingVelocityZero;

        private double _homingAcceleration;

        /// <summary>
        /// Guid.Empty marks that the PLC device has not been looked up yet; see
        /// PlcDeviceObjectGuid.
        /// </summary>
        private Guid _plcDeviceObjectGuid = Guid.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleAxisObject"/> class.
        /// </summary>
        public SingleAxisObject()
        {
            // The compile handler is what regenerates the GVL, so every compile picks up the
            // current property values.
            APEnvironment.LanguageModelMgr.BeforeCompile += LanguageModelMgrOnBeforeCompile;
            Main.ProjectLoadFinished += this.OnProjectLoadFinished;
            APEnvironment.ObjectMgr.ObjectRemoving += ObjectMgrOnObjectRemoving;
            APEnvironment.ObjectMgr.ObjectRenamed += this.ObjectMgr_ObjectRenamed;
        }

        /// <summary>
        /// Only reacts when the renamed object still exists and is this object's meta object; the
        /// new object name becomes the name of the generated axis variable.
        /// </summary>
        private void ObjectMgr_ObjectRenamed(object sender, ObjectRenamedEventArgs e)
        {
            if (!APEnvironment.ObjectMgr.ExistsObject(e.ProjectHandle, e.ObjectGuid) || e.ObjectGuid != MetaObject?.ObjectGuid)
            {
                return;
            }

            this.SingleAxisObjectName = e.NewName;
            // Raised explicitly so listeners are notified even when the new name equals the stored
            // one, a case where the setter does not raise the event.
            this.OnPropertyChanged(nameof(this.SingleAxisObjectName));
        }

        /// <summary>
        /// Compile on project load
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event trigger</param>
        private void OnProjectLoadFinished(object sender, EventArgs e)
        {
            // The init slot is only compiled if the project was not changed. Currently the project is always changed as the NamingService is always updated on project load. 
            // As a workaround a recompile on project load is triggered to make sure that the global variable are always assigned.
            this.LanguageModelMgrOnBeforeCompile(this, null);
        }

        /// <inheritdoc/>
        public ILanguageModel GetStructuredLanguageModel(ILanguageModelBuilder lmBuilder)
        {
            // The version 8 builder is needed for ParseInterfaceSnippet and
            // CreateLanguageModelOfXml; any other builder is rejected with ArgumentException.
            if (!(lmBuilder is ILanguageModelBuilder8 lmBuilder8))
            {
                throw new ArgumentException(string.Format(Resources.Error_ObjectTypeNotSupported_Message, nameof(SingleAxisObject)), nameof(lmBuilder));
            }

            if (MetaObject == null)
            {
                throw new InvalidOperationException(Resources.Error_MetaObjectNull_Message);
            }

            // Spaces become underscores so the name can serve as an identifier, for example a meta
            // object named "Robot Arm" gives "Robot_Arm_SingleAxis".
            var basePouName = (MetaObject?.Name.Replace(" ", "_") ?? DefaultName) + "_" + DefaultName;

            // The snippet is empty when no axis is selected, so the GVL is then created without a
            // variable declaration.
            var statement = lmBuilder8.ParseInterfaceSnippet(GetDeclarationSnippetForSingleAxisGvl(), false);

            var gvlName = basePouName + "_" + LangModelNamingConstants.Gvl;
            // Passing SingleAxisGvlGuid keeps the list tied to the same GUID on every rebuild, so
            // each compile replaces the previous list instead of adding another.
            var globalVarlist = lmBuilder.CreateGlobVarlist(gvlName, SingleAxisGvlGuid);
            globalVarlist.Interface = statement;

            // Starts from the default language model XML and adds the single GVL to it; a null
            // model is returned unchanged.
            var lm = lmBuilder8.CreateLanguageModelOfXml(Common.CreateDefaultLanguageModelXmlString());
            lm?.AddGlobalVariableList(globalVarlist);

            return lm;
        }

        private string GetDeclarationSnippetForSingleAxisGvl()
        {
            // Both a null reference and the placeholder text from the resources mean that no axis
            // has been chosen, so no code is generated.
            if (this.SelectedAxisReference == null || this.SelectedAxisReference.Equals(Resources.SingleAxis_GenerateCode_Message))
            {
                return string.Empty;
            }

            var language = new StringBuilder();

            // The init-slot attribute sets when this global is initialized, and link-always keeps
            // it in the application even when no code references it.
            language.AppendLine("{attribute '" + CompileAttributes.ATTRIBUTE_GLOBAL_INIT_SLOT + "' := '" + Common.ATTRIBUTE_GLOBAL_INIT_SLOT_SINGLE_AXIS_OBJECT + "'}");
            language.AppendLine("{attribute '" + CompileAttributes.ATTRIBUTE_LINK_ALWAYS + "'}");
            language.AppendLine("VAR_GLOBAL");
            // Declares one variable named after SingleAxisObjectName and initializes it with a
            // structured initializer, one member assignment per property.
            language.Append(this.SingleAxisObjectName + " : FM_AxisControl.FM_ZALLEVIA_AXIS_REF := (\n");
            // The axis reference is inserted as written, so it must name an existing axis instance
            // in the project.
            language.AppendFormat(CultureInfo.InvariantCulture, "\tAxis := {0}, \n", this.SelectedAxisReference);
            language.AppendFormat(CultureInfo.InvariantCulture, "\ttDelayBreakRelease := {0}, \n", this.DelayBreakRelease);
            language.AppendFormat(CultureInfo.InvariantCulture, "\ttTimeoutPowerOn := {0},\n", this.TimeoutPowerOn);
            // The invariant culture keeps the decimal point, so 0.5 is written as 0.5 and not as
            // 0,5 under a comma-decimal locale.
            language.AppendFormat(CultureInfo.InvariantCulture, "\tlrProgramStopFactor := {0},\n", this.ProgramStopFactor);
            language.AppendFormat(CultureInfo.InvariantCulture, "\ttHomingTimeout := {0},\n", this.HomingTimeout);
            language.AppendFormat(CultureInfo.InvariantCulture, "\tdiHomingMethod := {0},\n", this.HomingMethod);
            language.AppendFormat(CultureInfo.InvariantCulture, "\tlrHomingOffset := {0},\n", this.HomingOffset);
            language.AppendFormat(CultureInfo.InvariantCulture, "\tlrHomingVelocitySwitch := {0},\n", this.HomingVelocitySwitch);
            language.AppendFormat(CultureInfo.InvariantCulture, "\tlrHomingVelocityZero := {0},\n", this.HomingVelocityZero);
            // The last member has no trailing comma, since the closing parenthesis follows on the
            // next line.
            language.AppendFormat(CultureInfo.InvariantCulture, "\tlrHomingAcceleration := {0}\n", this.HomingAcceleration);
            language.AppendLine(");");
            language.AppendLine("END_VAR");

            return language.ToString();
        }

        /// <summary>
        /// Also called directly from OnProjectLoadFinished with a null argument; the argument is
        /// never read.
        /// </summary>
        private void LanguageModelMgrOnBeforeCompile(object sender, CompileEventArgs e)
        {
            // Without a meta object, or with an empty GUID, there is no object to generate code
            // for.
            if (this.MetaObject == null || this.MetaObject.ObjectGuid == Guid.Empty)
            {
                return;
            }

            try
            {
                // The object may already be gone from the project, for example during removal, so
                // both its existence and a readable instance are checked before the model is
                // pushed.
                if (APEnvironment.ObjectMgr.ExistsObject(this.MetaObject.ProjectHandle, this.MetaObject.ObjectGuid))
                {
                    var metaObject = APEnvironment.ObjectMgr.GetObjectToRead(this.MetaObject.ProjectHandle, this.MetaObject.ObjectGuid);
                    if (metaObject == null)
                    {
                        return;
                    }

                    // Hands this object to the manager as the provider; the manager then obtains
                    // the model through GetStructuredLanguageModel.
                    APEnvironment.LanguageModelMgr.PutLanguageModel(this, false);
                }
            }
            catch (InvalidProjectHandleException)
            {
                // this object was deleted
            }
            catch (Exception ex)
            {
                // Any other failure only produces a warning naming the object and the GVL, so the
                // compile goes on without this list.
                APEnvironment.Engine?.MessageService?.Warning(Resources.Error_CouldNotCreate_Message + " " + this.MetaObject.Name + " " + LangModelNamingConstants.Gvl + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Fires for every object removal in every project; only the removal of this object's own
        /// meta object is handled.
        /// </summary>
        private void ObjectMgrOnObjectRemoving(object sender, ObjectCancelEventArgs e)
        {
            if (e.ObjectGuid != MetaObject?.ObjectGuid)
            {
                return;
            }

            try
            {
                // Drops the generated GVL along with the object; failures are ignored so the
                // removal itself is not blocked.
                APEnvironment.LanguageModelMgr.RemoveLanguageModelOfObject(e.ProjectHandle, e.ObjectGuid);
            }
            catch (Exception)
            {
            }
        }

        /// <inheritdoc/>
        [DefaultSerialization("SingleAxisObjectName")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Copy)]
        public string SingleAxisObjectName
        {
            // Every property below follows the same pattern: the setter leaves the field untouched
            // and raises no event when the value is equal, and otherwise stores the value and
            // notifies listeners.
            get => this._singleAxisObjectName;

            set
            {
                if (this._singleAxisObjectName == value)
                {
                    return;
                }

                this._singleAxisObjectName = value;
                this.OnPropertyChanged(nameof(this.SingleAxisObjectName));
            }
        }

        /// <inheritdoc/>
        [DefaultSerialization("SelectedAxisReference")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Copy)]
        public string SelectedAxisReference
        {
            get => this._selectedAxisReference;

            set
            {
                if (this._selectedAxisReference == value)
                {
                    return;
                }

                this._selectedAxisReference = value;
                this.OnPropertyChanged(nameof(this.SelectedAxisReference));
            }
        }

        /// <inheritdoc/>
        [DefaultSerialization("DelayBreakRelease")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Copy)]
        public string DelayBreakRelease
        {
            get => this._delayBreakRelease;

            set
            {
                if (this._delayBreakRelease == value)
                {
                    return;
                }

                this._delayBreakRelease = value;
                this.OnPropertyChanged(nameof(this.DelayBreakRelease));
            }
        }

        /// <inheritdoc/>
        [DefaultSerialization("TimeoutPowerOn")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Copy)]
        public string TimeoutPowerOn
        {
            get => this._timeoutPowerOn;

            set
            {
                if (this._timeoutPowerOn == value)
                {
                    return;
                }

                this._timeoutPowerOn = value;
                this.OnPropertyChanged(nameof(this.TimeoutPowerOn));
            }
        }

        /// <inheritdoc/>
        [DefaultSerialization("ProgramStopFactor")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Copy)]
        public double ProgramStopFactor
        {
            get => this._programStopFactor;

            set
            {
                // Doubles are compared exactly, so any difference, however small, counts as a
                // change and raises the event.
                if (this._programStopFactor == value)
                {
                    return;
                }

                this._programStopFactor = value;
                this.OnPropertyChanged(nameof(this.ProgramStopFactor));
            }
        }

        /// <inheritdoc/>
        [DefaultSerialization("HomingTimeout")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Copy)]
        public string HomingTimeout
        {
            get => this._homingTimeout;

            set
            {
                if (this._homingTimeout == value)
                {
                    return;
                }

                this._homingTimeout = value;
                this.OnPropertyChanged(nameof(this.HomingTimeout));
            }
        }

        /// <inheritdoc/>
        [DefaultSerialization("HomingMethod")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Copy)]
        public int HomingMethod
        {
            // Written into the integer initializer member diHomingMethod as plain decimal text.
            get => this._homingMethod;

            set
            {
                if (this._homingMethod == value)
                {
                    return;
                }

                this._homingMethod = value;
                this.OnPropertyChanged(nameof(this.HomingMethod));
            }
        }

        /// <inheritdoc/>
        [DefaultSerialization("HomingOffset")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Copy)]
        public double HomingOffset
        {
            get => this._homingOffset;

            set
            {
                if (this._homingOffset == value)
                {
                    return;
                }

                this._homingOffset = value;
                this.OnPropertyChanged(nameof(this.HomingOffset));
            }
        }

        /// <inheritdoc/>
        [DefaultSerialization("HomingVelocitySwitch")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Copy)]
        public double HomingVelocitySwitch
        {
            get => this._homingVelocitySwitch;

            set
            {
                if (this._homingVelocitySwitch == value)
                {
                    return;
                }

                this._homingVelocitySwitch = value;
                this.OnPropertyChanged(nameof(this.HomingVelocitySwitch));
            }
        }

        /// <inheritdoc/>
        [DefaultSerialization("HomingVelocityZero")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Copy)]
        public double HomingVelocityZero
        {
            get => this._homingVelocityZero;

            set
            {
                if (this._homingVelocityZero == value)
                {
                    return;
                }

                this._homingVelocityZero = value;
                this.OnPropertyChanged(nameof(this.HomingVelocityZero));
            }
        }

        /// <inheritdoc/>
        [DefaultSerialization("HomingAcceleration")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Copy)]
        public double HomingAcceleration
        {
            get => this._homingAcceleration;

            set
            {
                if (this._homingAcceleration == value)
                {
                    return;
                }

                this._homingAcceleration = value;
                this.OnPropertyChanged(nameof(this.HomingAcceleration));
            }
        }

        /// <summary>
        /// Looked up lazily on first read and cached in the field by the assignment expression;
        /// needs a non-null MetaObject, and a lookup that returns Guid.Empty is repeated on the
        /// next read.
        /// </summary>
        private Guid PlcDeviceObjectGuid => this._plcDeviceObjectGuid != Guid.Empty ?
                                                this._plcDeviceObjectGuid :
                                                this._plcDeviceObjectGuid = CoDeSysHelper.GetPlcDeviceNode(this.MetaObject.ProjectHandle, this.MetaObject.ObjectGuid).ObjectGuid;

        /// <inheritdoc/>
        protected override bool IsValidParent(IObject parentObject)
        {
            // Allows the object only directly below a robot container.
            return parentObject is IRobotContainerObject;
        }

        /// <inheritdoc/>
        protected override bool IsValidChild(Type childObjectType)
        {
            // no children allowed
            return false;
        }

        /// <inheritdoc/>
        public string GetLanguageModel()
        {
            // Always empty; the compiler receives the code through GetStructuredLanguageModel.
            return string.Empty;
        }

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Triggers an event for the specific property.
        /// </summary>
        /// <param name="propertyName">Name of the property to trigger the property changed event for.</param>
        protected void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            // Invoked without a subscriber check beyond the null-conditional, so nothing happens
            // when no listener is attached.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // The managers are checked for null before unsubscribing, so Dispose does not throw if
            // they are no longer available.
            if (APEnvironment.LanguageModelMgr != null)
            {
                APEnvironment.LanguageModelMgr.BeforeCompile -= LanguageModelMgrOnBeforeCompile;
            }

            // Detaches the same four handlers the constructor attached, so a disposed object no
            // longer regenerates or removes code.
            Main.ProjectLoadFinished -= this.OnProjectLoadFinished;

            if (APEnvironment.ObjectMgr != null)
            {
                APEnvironment.ObjectMgr.ObjectRemoving -= ObjectMgrOnObjectRemoving;
                APEnvironment.ObjectMgr.ObjectRenamed -= this.ObjectMgr_ObjectRenamed;
            }
        }
    }
}
