using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.Robot;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using _3S.CoDeSys;

namespace Zallevia.Robotics.Conveyor
{
    /// <summary>
    ///     Represents the conveyor object.
    /// </summary>
    [_3S.CoDeSys.Core.Components.TypeGuid("{83C4FC11-9A30-4BD5-AE7B-FD9BC885462F}")]
    [_3S.CoDeSys.Core.StorageVersion("1.2.0.0")]
    public class ConveyorObject : GenericObjectBase, INotifyPropertyChanged, IStructuredLanguageModelProvider, ILanguageModelProvider, IConveyorObject
    {
        /// <summary>
        ///     Serialization of the default name of the object, when new or has no Name set.
        /// </summary>
        [_3S.CoDeSys.Core.Objects.DefaultSerialization("ConveyorName")]
        [_3S.CoDeSys.Core.StorageVersion("1.2.0.0")]
        [_3S.CoDeSys.Core.StorageDefaultValue(null)]
        [_3S.CoDeSys.Core.Objects.DefaultDuplication(_3S.CoDeSys.Core.Objects.DuplicationMethod.Copy)]
        public string Name
        {
            get { return _name; }
            set
            {
                // Assigning the same name again does not notify.
                if (_name == value)
                {
                    return;
                }

                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        ///     Serialization of the resolution of the conveyor (count of pulses per centimeter).
        /// </summary>
        [_3S.CoDeSys.Core.Objects.DefaultSerialization("ConveyorResolution")]
        [_3S.CoDeSys.Core.StorageVersion("1.2.0.0")]
        [_3S.CoDeSys.Core.StorageDefaultValue(null)]
        [_3S.CoDeSys.Core.Objects.DefaultDuplication(_3S.CoDeSys.Core.Objects.DuplicationMethod.Copy)]
        public double Resolution
        {
            get { return _resolution; }
            set
            {
                if (_resolution == value)
                {
                    return;
                }

                _resolution = value;
                OnPropertyChanged(nameof(Resolution));
            }
        }

        /// <summary>
        ///     Serialization of the duplication tolerance in which objects are ignored when the new objects are in the conveyor
        ///     range.
        /// </summary>
        [_3S.CoDeSys.Core.Objects.DefaultSerialization("DuplicationTolerance")]
        [_3S.CoDeSys.Core.StorageVersion("1.2.0.0")]
        [_3S.CoDeSys.Core.StorageDefaultValue(null)]
        [_3S.CoDeSys.Core.Objects.DefaultDuplication(_3S.CoDeSys.Core.Objects.DuplicationMethod.Copy)]
        public double DuplicationTolerance
        {
            get { return _duplicationTolerance; }
            set
            {
                if (_duplicationTolerance == value)
                {
                    return;
                }

                _duplicationTolerance = value;
                OnPropertyChanged(nameof(DuplicationTolerance));
            }
        }

        /// <summary>
        ///     Serialization of the distance to keep in work objects; the objects are only removed from the
        ///     <see cref="Runtime.Conveyor.ConveyorVariables.WorkObjects" /> when they are outside the designated range defined
        ///     by this property.
        /// </summary>
        [_3S.CoDeSys.Core.Objects.DefaultSerialization("DistanceKeepInWorkObjects")]
        [_3S.CoDeSys.Core.StorageVersion("1.2.0.0")]
        [_3S.CoDeSys.Core.StorageDefaultValue(null)]
        [_3S.CoDeSys.Core.Objects.DefaultDuplication(_3S.CoDeSys.Core.Objects.DuplicationMethod.Copy)]
        public double DistanceKeepInWorkObjects
        {
            get { return _distanceKeepInWorkObjects; }
            set
            {
                if (_distanceKeepInWorkObjects == value)
                {
                    return;
                }

                _distanceKeepInWorkObjects = value;
                OnPropertyChanged(nameof(DistanceKeepInWorkObjects));
            }
        }

        /// <summary>
        ///     Gets the PLC device object GUID.
        /// </summary>
        private Guid PlcDeviceObjectGuid
        {
            // Guid.Empty means the device has not been looked up yet. The first access queries the
            // helper and caches the result. If the lookup itself yields Guid.Empty, every access
            // queries again.
            get { return _plcDeviceObjectGuid != Guid.Empty ? _plcDeviceObjectGuid : (_plcDeviceObjectGuid = CoDeSysHelper.GetPlcDeviceNode(MetaObject.ProjectHandle, MetaObject.ObjectGuid).ObjectGuid); }
        }

        /// <summary>
        ///     Serialization of the checkbox used for using the optionally created robot.
        /// </summary>
        [_3S.CoDeSys.Core.Objects.DefaultSerialization("EnableCheckbox")]
        [_3S.CoDeSys.Core.StorageVersion("1.2.0.0")]
        [_3S.CoDeSys.Core.StorageDefaultValue(null)]
        [_3S.CoDeSys.Core.Objects.DefaultDuplication(_3S.CoDeSys.Core.Objects.DuplicationMethod.Copy)]
        public bool EnableCheckbox { get; set; }

        /// <summary>
        ///     The backing field of <see cref="PlcDeviceObjectGuid" />.
        /// </summary>
        private Guid _plcDeviceObjectGuid = Guid.Empty;

        /// <summary>
        ///     The backing field of <see cref="DuplicationTolerance" />.
        /// </summary>
        private double _duplicationTolerance;

        /// <summary>
        ///     The backing field of <see cref="DistanceKeepInWorkObjects" />.
        /// </summary>
        private double _distanceKeepInWorkObjects = 600;

        /// <summary>
        ///     The backing field of <see cref="Name" />.
        /// </summary>
        private string _name = DefaultName;

        /// <summary>
        ///     The backing field of <see cref="Resolution" />.
        /// </summary>
        private double _resolution = 1;

        /// <summary>
        ///     Serialization of the GUID of the GVL which containes the global configuration of the conveyor.
        /// </summary>
        [_3S.CoDeSys.Core.Objects.DefaultSerialization("ConveyorGvlGuid")]
        [_3S.CoDeSys.Core.StorageVersion("1.2.0.0")]
        [_3S.CoDeSys.Core.StorageDefaultValue(null)]
        [_3S.CoDeSys.Core.Objects.DefaultDuplication(_3S.CoDeSys.Core.Objects.DuplicationMethod.Copy)]
        public Guid ConveyorGvlGuid = Guid.NewGuid();

        /// <summary>
        ///     The global default name of the object.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1051: DoNotDeclareVisibleInstanceFields")]
        public static string DefaultName = "Conveyor";

        /// <summary>
        ///     Creates a new instance of the <see cref="ConveyorObject" /> class.
        /// </summary>
        public ConveyorObject()
        {
            // Every instance subscribes to environment-wide events, so its handlers see compiles,
            // renames and removals of all objects, which is why each handler compares GUIDs first.
            // The events keep this instance referenced until Dispose detaches them.
            APEnvironment.LanguageModelMgr.BeforeCompile += LanguageModelMgrOnBeforeCompile;
            Main.ProjectLoadFinished += OnProjectLoadFinished;

            APEnvironment.ObjectMgr.ObjectRemoving += ObjectMgrOnObjectRemoving;
            APEnvironment.ObjectMgr.ObjectRenamed += ObjectMgr_ObjectRenamed;
        }

        /// <summary>
        ///     Called when an object is renamed; checks the project handle and object GUID - when a renamed object is this
        ///     conveyor object, then after this call the <see cref="Name" /> property has the new name.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ObjectRenamedEventArgs" /> instance containing the event data.</param>
        private void ObjectMgr_ObjectRenamed(object sender, ObjectRenamedEventArgs e)
        {
            // Fires for renames of any object in any project. With a null MetaObject the
            // comparison fails and nothing changes.
            if (!(APEnvironment.ObjectMgr.ExistsObject(e.ProjectHandle, e.ObjectGuid) && e.ObjectGuid == MetaObject?.ObjectGuid))
            {
                return;
            }

            Name = e.NewName;
            // Raised even when the setter returned early because the name was already equal.
            OnPropertyChanged(nameof(Name));
        }


        /// <summary>
        ///     Called when the project load is finished.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <seealso cref="EventArgs"></seealso> instance containing the event data.</param>
        private void OnProjectLoadFinished(object sender, EventArgs e)
        {
            // Generates the GVL right after loading, before any compile. The null event args are
            // never read by the handler.
            LanguageModelMgrOnBeforeCompile(this, null);
        }

        /// <summary>
        ///     Provides the structured language model.
        /// </summary>
        /// <param name="lmBuilder">The language model builder.</param>
        /// <returns>The structured language model.</returns>
        public ILanguageModel GetStructuredLanguageModel(ILanguageModelBuilder lmBuilder)
        {
            // ParseInterfaceSnippet and CreateLanguageModelOfXml exist only on
            // ILanguageModelBuilder8, so older builders are rejected.
            var lmBuilder8 = lmBuilder as ILanguageModelBuilder8;
            if (lmBuilder8 == null)
            {
                throw new ArgumentException(string.Format(Resources.Resources.Error_ObjectTypeNotSupported_Message, nameof(ConveyorObject)), nameof(lmBuilder));
            }

            if (MetaObject == null)
            {
                throw new InvalidOperationException(Resources.Resources.Error_MetaObjectNull_Message);
            }

            // MetaObject is non-null here, so DefaultName applies only when its Name is null.
            string name = (MetaObject?.Name ?? DefaultName);
            ISequenceStatement gvlDecl = lmBuilder8.ParseInterfaceSnippet(GetDeclarationSnippetForConveyorGvl(), false);

            // With a meta object named "Belt1", the GVL is named "Belt1_Conveyor_" followed by the
            // Gvl naming constant. DefaultName is a mutable public static field, so reassigning it
            // changes every generated GVL name.
            string gvlName = name + "_" + DefaultName + "_" + Zallevia.Robotics.Robot.LangModelNamingConstants.Gvl;

            // The stored GUID is serialized with the object, so the GVL keeps the same identity on
            // every compile instead of getting a fresh one.
            ILMGlobVarlist gvl = lmBuilder.CreateGlobVarlist(gvlName, ConveyorGvlGuid);
            gvl.Interface = gvlDecl;

            // When no model is created, the GVL is dropped and null is returned.
            ILanguageModel lm = lmBuilder8.CreateLanguageModelOfXml(Common.CreateDefaultLanguageModelXmlString(), null);
            lm?.AddGlobalVariableList(gvl);

            return lm;
        }

        /// <summary>
        ///     Gets the declaration snippet for conveyor gvl.
        /// </summary>
        /// <returns>System.String.</returns>
        private string GetDeclarationSnippetForConveyorGvl()
        {
            var sb = new StringBuilder();
            // The init-slot attribute puts this GVL's initialization in the conveyor slot, and
            // link-always keeps it in the application even when no code references it.
            sb.AppendLine("{attribute '" + CompileAttributes.ATTRIBUTE_GLOBAL_INIT_SLOT + "' := '" + Common.ATTRIBUTE_GLOBAL_INIT_SLOT_CONVEYOR_OBJECT + "'}");
            sb.AppendLine("{attribute '" + CompileAttributes.ATTRIBUTE_LINK_ALWAYS + "'}");
            sb.AppendLine("VAR_GLOBAL");

            // Name is inserted unescaped as the variable identifier, so it must be a valid IEC
            // identifier. The GVL name uses MetaObject.Name instead; the rename handler keeps both
            // in step.
            sb.Append(Name + " : FR_Conveyor := (\n");
            // InvariantCulture keeps '.' as the decimal separator whatever the user's locale, e.g.
            // 2.5 gives "\tResolution := 2.5, ".
            sb.AppendFormat(CultureInfo.InvariantCulture, "\tResolution := {0}, \n", Resolution);
            sb.AppendFormat(CultureInfo.InvariantCulture, "\tDuplicationTolerance := {0}, \n", DuplicationTolerance);
            // The last initializer has no trailing comma, so any field added after it must add one
            // here.
            sb.AppendFormat(CultureInfo.InvariantCulture, "\tDistanceKeepInWorkObjects := {0}\n", DistanceKeepInWorkObjects);
            sb.AppendLine(");");
            sb.AppendLine("END_VAR");

            return sb.ToString();
        }

        /// <summary>
        ///     Called before an element is compiled.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CompileEventArgs" /> instance containing the event data.</param>
        private void LanguageModelMgrOnBeforeCompile(object sender, CompileEventArgs e)
        {
            // An instance not yet bound to a project object has nothing to generate. Because the
            // subscription is global, this guard runs on every compile.
            if (MetaObject == null || MetaObject.ObjectGuid == Guid.Empty)
            {
                return;
            }

            try
            {
                if (APEnvironment.ObjectMgr.ExistsObject(MetaObject.ProjectHandle, MetaObject.ObjectGuid))
                {
                    // The object can exist yet not be readable; no language model is put in that
                    // case.
                    if (APEnvironment.ObjectMgr.GetObjectToRead(MetaObject.ProjectHandle, MetaObject.ObjectGuid) == null)
                    {
                        return;
                    }

                    APEnvironment.LanguageModelMgr.PutLanguageModel(this, false);
                }
            }
            catch (InvalidProjectHandleException) { }
            catch (Exception exception)
            {
                APEnvironment.Engine?.MessageService?.Warning(Resources.Resources.Error_CouldNotCreate_Message + " " + MetaObject.Name + " " + Zallevia.Robotics.Robot.LangModelNamingConstants.Gvl + ": " + exception.Message);
            }
        }

        /// <summary>
        ///     Remove lang model if the conveyor object is removed
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ObjectCancelEventArgs" /> instance containing the event data.</param>
        private void ObjectMgrOnObjectRemoving(object sender, ObjectCancelEventArgs e)
        {
            // Fires for removal of any object; only this object's language model is removed, so
            // its GVL does not outlive it. Exceptions are swallowed so the removal goes ahead.
            if (MetaObject?.ObjectGuid == e.ObjectGuid)
            {
                try
                {
                    APEnvironment.LanguageModelMgr.RemoveLanguageModelOfObject(e.ProjectHandle, e.ObjectGuid);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        ///     Check if the given object is a valid parent object
        /// </summary>
        /// <param name="parentObject">Parent Object</param>
        /// <returns>True if valid</returns>
        protected override bool IsValidParent(IObject parentObject)
        {
            // A conveyor can only be placed under a robot container.
            return parentObject is IRobotContainerObject;
        }

        /// <summary>
        ///     Check if the given object is a valid child object for this object
        /// </summary>
        /// <param name="childObjectType">Child object type</param>
        /// <returns>True when object can be added to this object</returns>
        protected override bool IsValidChild(Type childObjectType)
        {
            // No object type can be added beneath a conveyor.
            return false;
        }

        /// <summary>
        ///     Returns the language model
        /// </summary>
        /// <returns>String</returns>
        public string GetLanguageModel()
        {
            // The textual model is empty; the declarations come from GetStructuredLanguageModel.
            return string.Empty;
        }

        /// <summary>
        ///     Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        ///     Invokes the <see cref="PropertyChanged" /> event when a property value is changed.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        ///     Dispose all events.
        /// </summary>
        public void Dispose()
        {
            // The managers may already be gone during shutdown, hence the null checks before
            // detaching.
            if (APEnvironment.LanguageModelMgr != null)
            {
                APEnvironment.LanguageModelMgr.BeforeCompile -= LanguageModelMgrOnBeforeCompile;
            }

            Main.ProjectLoadFinished -= OnProjectLoadFinished;

            if (APEnvironment.ObjectMgr != null)
            {
                APEnvironment.ObjectMgr.ObjectRemoving -= ObjectMgrOnObjectRemoving;
                APEnvironment.ObjectMgr.ObjectRenamed -= ObjectMgr_ObjectRenamed;
            }
        }
    }
}
