using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.MotionObject;
using Zallevia.Robotics.Resources;
using Zallevia.Robotics.Robot.ConfigurationTabs.BaseTab;
using Zallevia.Robotics.Robot.ConfigurationTabs.LimitsTab;
using Zallevia.Robotics.Robot.ConfigurationTabs.WristTab;
using Zallevia.Robotics.Robot.FtlGvl;
using Zallevia.Robotics.Robot.RobotObjectConfig;
using log4net;
using _3S.CoDeSys;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Views;
using _3S.CoDeSys.AxisGroupObject;


namespace Zallevia.Robotics.Robot.RobotObject
{
	/// <summary>
	/// Provides a unique dialog for each robot axisgroup/nccommvenience object.
	/// </summary>
	[TypeGuid("{1DB705A5-5EBA-40D1-8977-9754F2C73329}")]
	[StorageVersion("1.2.0.0")]

	public class RobotObject : RobotObjectBase, IRobotObject
	{
		#region Private fields

		private IAxisObjectLMCreation2 _axisObjectLmCreation;

		private IFTLGlobalVarList _ftlGvlObject;

		/// <summary>
		/// Meta object full name in the form ProjectName.RobotObjectName_AxisGroup
		/// </summary>
		private string MetaObjectFullName
		{
			// Evaluates to "_AxisGroup" alone when MetaObject is null. For "R1" it yields
			// "R1_AxisGroup", which is used both as the FB instance name and inside the
			// AxisGroupGVL_ag reference.
			get => MetaObject?.Name + "_AxisGroup";
		}

		private IFTLGlobalVarList FtlGvlObject
		{
			get
			{
				// Looked up once and cached. A null lookup result is not cached, so it is retried
				// on the next access. Throws if MetaObject is null.
				return _ftlGvlObject
                        ?? (_ftlGvlObject = (IFTLGlobalVarList)GetFtlGvlObject(MetaObject.ProjectHandle)?.Object);
			}
		}

		#endregion


		[DefaultSerialization("Limits")]
		[StorageVersion("1.2.0.0")]
		[StorageDefaultValue(null)]
		[DefaultDuplication(DuplicationMethod.DeepCopyAllValues)]
		public ILimitSettings Limits { get; set; } = new LimitSettings();

		[DefaultSerialization("BaseSettings")]
		[StorageVersion("1.2.0.0")]
		[StorageDefaultValue(null)]
		[DefaultDuplication(DuplicationMethod.DeepCopyAllValues)]
		public IBaseSettings BaseSettings { get; set; } = new BaseSettings();

		[DefaultSerialization("ToolSettings")]
		[StorageVersion("1.2.0.0")]
		[StorageDefaultValue(null)]
		[DefaultDuplication(DuplicationMethod.DeepCopyAllValues)]
		public IToolSettings ToolSettings { get; set; } = new ToolSettings();

		/// <summary>
		/// Holds a unique identifier, which is used to define unique variable identifier in Codesys.
		/// </summary>
		[DefaultSerialization("RobotGvlGuid")]
		[StorageVersion("1.2.0.0")]
		[StorageDefaultValue(null)]
		[DefaultDuplication(DuplicationMethod.DeepCopyAllValues)]
		public Guid RobotGvlGuid = Guid.NewGuid();

		public RobotObject()
		{
            // Creating the object fails when the axis group component does not provide
            // IAxisObjectLMCreation2.
            _axisObjectLmCreation = ComponentManager.Singleton?.TryCreateInstance<IAxisObjectLMCreation2>(Common.AXIS_OBJECT_LM_CREATION_GUID);

			if (_axisObjectLmCreation is null)
			{
				throw new Exception(Resources.Resources.WrongAxisGroupVersionInstalledError);
			}

			// Implicit code for AxisGroup objects are off by default. We need them, so we switch them on here.
			_axisObjectLmCreation?.EnableAxisGroupImplicitCodeCreation();

			// Each instance subscribes to global managers; Dispose detaches them.
			APEnvironment.LanguageModelMgr.BeforeCompile += LanguageModelMgrOnBeforeCompile;

			Main.ProjectLoadFinished += OnProjectLoadFinished;
			APEnvironment.ObjectMgr.ObjectRemoving += ObjectMgrOnObjectRemoving;
		}

		private void ObjectMgrOnObjectRemoving(object sender, ObjectCancelEventArgs e)
		{
			// Reacts only to removal of the linked axis group POU, not of this object's own meta
			// object. Failures are swallowed so the removal itself is never blocked.
			if (e.ObjectGuid == LinkedRobotObjectHandleGuid)
			{
				try
				{
					// remove the child language models when the robot pou is removed
					var robotObjectMo = APEnvironment.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.ObjectGuid).Object.MetaObject;
					foreach (var subObjectGuid in robotObjectMo.SubObjectGuids)
					{
						if (APEnvironment.ObjectMgr.ExistsObject(e.ProjectHandle, subObjectGuid))
						{
							APEnvironment.LanguageModelMgr.RemoveLanguageModelOfObject(e.ProjectHandle, subObjectGuid);
						}
					}

					// remove gvl
					APEnvironment.LanguageModelMgr.RemoveLanguageModelOfObject(e.ProjectHandle, RobotGvlGuid);

					// remove robot pou language model
					APEnvironment.LanguageModelMgr.RemoveLanguageModelOfObject(e.ProjectHandle, e.ObjectGuid);

					// remove gvl object if exists
					if (APEnvironment.ObjectMgr.ExistsObject(e.ProjectHandle, RobotGvlGuid))
					{
						APEnvironment.ObjectMgr.RemoveObject(e.ProjectHandle, RobotGvlGuid);
					}
				}
				catch (Exception)
				{
					// ignored
				}
			}
		}

		private void OnProjectLoadFinished(object sender, EventArgs e)
		{
			// Regenerates the language model after a project load, passing null event args. The
			// handler never reads its args, so the null is harmless.
			LanguageModelMgrOnBeforeCompile(this, null);
		}

		/// <summary>
		/// This constructor chains to the parameterless one. It sets Id, which rejects 0, and
		/// zeroes the tool offsets.
		/// </summary>
		public RobotObject(uint id) : this()
		{
			Id = id;

			ToolSettings.OffsetX = 0;
			ToolSettings.OffsetY = 0;
			ToolSettings.OffsetZ = 0;
			ToolSettings.OffsetC = 0;
		}

		public override bool AcceptsTopLevel(int projectHandle)
		{
            return Common.AcceptsTopLevel(projectHandle);
        }

		/// <summary>
		/// Implicit code generation: Convert robot object into structured language model element
		/// </summary>
		/// <param name="lmbuilder"></param>
		public ILanguageModel GetStructuredLanguageModel(ILanguageModelBuilder lmbuilder)
		{
			// Any builder that does not implement ILanguageModelBuilder8, including null, is
			// rejected.
			var lmBuilder8 = lmbuilder as ILanguageModelBuilder8;
			if (lmBuilder8 is null)
			{
				throw new ArgumentException(string.Format(Resources.Resources.Error_ObjectTypeNotSupported_Message, nameof(RobotObject)), nameof(lmbuilder));
			}

            if (MetaObject is null)
            {
                throw new InvalidOperationException(Resources.Resources.Error_MetaObjectNull_Message);
            }

			// Placeholder objects from the motion wizard get a default model with no GVL, so no
			// FR_Robot instance is declared for them.
			if (MetaObjectFullName.Contains(MotionWizard.DummyMotionObjectName))
			{
				return lmBuilder8.CreateLanguageModelOfXml(Common.CreateDefaultLanguageModelXmlString(), null);
			}

			var axisGroupLmString = _axisObjectLmCreation.CreateAxisGroupLM(this);

			var lm = lmBuilder8.CreateLanguageModelOfXml(axisGroupLmString, null);

			// The GVL name repeats the object name around the Gvl constant, for example "R1" + Gvl
			// + "_R1". Its identity is RobotGvlGuid, so removal can find it by that guid.
			var robotGvlName = $"{MetaObject.Name}{LangModelNamingConstants.Gvl}_{MetaObject.Name}";

            // name of gvl from which the distance values (used by motion commands in PATH-mode) are taken
            var varListGvlName = (FtlGvlObject?.MetaObject?.Name ?? FTLGlobalVarList.DefaultName) + LangModelNamingConstants.VarInfoGvlSuffix;
            var interfaceSnippet = lmBuilder8.ParseInterfaceSnippet(GetDeclarationSnippetForRobotGvl(varListGvlName), false);

			var globVarList = lmbuilder.CreateGlobVarlist(robotGvlName, RobotGvlGuid);
			globVarList.Interface = interfaceSnippet;
			lm?.AddGlobalVariableList(globVarList);

			return lm;
		}

		#region IAxisGroupObject interface implementation

        public string FBInstanceName => MetaObjectFullName;

        #region Tasks

        private IAxisGroupTasks _tasks;

		/// <summary>
		/// A list of tasks to be executed on behalf of this object.
		/// </summary>
		[DefaultSerialization("Tasks")]
		[StorageVersion("1.2.0.0")]
		[StorageDefaultValue(null)]
		[DefaultDuplication(DuplicationMethod.DeepCopyAllValues)]
		public IAxisGroupTasks Tasks
		{
			// While unset, each read returns a new default object. Changes made to that object are
			// lost until Tasks is assigned.
			get => _tasks
				   ?? new RobotObjectConfig.RobotAxisGroupTasks();
			set
			{
				// Null is rejected so that a serialized or duplicated value can never clear the
				// tasks.
				if (value == null)
				{
					throw new ArgumentNullException(nameof(Tasks));
				}

				_tasks = value;
			}
		}

		public IAxisGroupTasks CreateTasksObject(string stPlanningTaskName)
		{
			return new RobotObjectConfig.RobotAxisGroupTasks(stPlanningTaskName);
		}
		#endregion
		#endregion
		#region IRobotObject interface implementation

		#region Configuration
		#region Id

		private uint _id;

		[DefaultSerialization("Id")]
		[StorageVersion("1.2.0.0")]
		[StorageDefaultValue(null)]
		[DefaultDuplication(DuplicationMethod.DeepCopyAllValues)]
		public uint Id
		{
			get { return _id; }
			set
			{
				// 0 is reserved, so ids start at 1.
				if (value == 0)
				{
					throw new ArgumentException();
				}

				_id = value;
			}
		}


		[DefaultSerialization("MainKinematics")]
		[StorageVersion("1.2.0.0")]
		[StorageDefaultValue(null)]
		[DefaultDuplication(DuplicationMethod.DeepCopyAllValues)]
		public IKinematicsConfig MainKinematics { get; set; }


		[DefaultSerialization("ToolKinematics")]
		[StorageVersion("1.2.0.0")]
		[StorageDefaultValue(null)]
		[DefaultDuplication(DuplicationMethod.DeepCopyAllValues)]
		public IKinematicsConfig ToolKinematics { get; set; }

		public IKinematicsConfig CreateKinematicsConfig(string stFBName)
		{
			return new RobotObjectConfig.RobotKinematicsConfig(stFBName);
		}
		#endregion
		#endregion
		#endregion


		#region ICustomizedEditorViewFactorySelector Members



		public void EditEditorViewFactoryList(IList<Guid> editorViewFactoryGuids, Type objectType, Type[] embeddedObjectTypes)
		{
			if (typeof(IRobotObject)
				.IsAssignableFrom(objectType))
			{
				// Hides this editor view factory for every type that implements IRobotObject.
				editorViewFactoryGuids.Remove(new Guid("D66ABA92-EDB0-4726-97E2-DF560E6CAA7F"));
			}
		}

		#endregion

		#region Private methods

		private IMetaObject GetFtlGvlObject(int projectHandle)
		{
			var ftlGvlMos = CoDeSysHelper.GetMosOfType<IFTLGlobalVarList>(projectHandle, MetaObject.ObjectGuid);
			// Returns null when no FTL GVL meta object exists below this object.
			return ftlGvlMos != null ? APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, ftlGvlMos.ObjectGuid) : null;
		}

		private void LanguageModelMgrOnBeforeCompile(object sender, CompileEventArgs e)
		{
			// Model has been deleted or it's still in creation state
			if (MetaObject == null || MetaObject.ObjectGuid == Guid.Empty)
			{
				return;
			}


			// Every exception is caught so that a failure for this robot does not abort the
			// build; it is reported as a warning. InvalidProjectHandleException is caught
			// separately, and silently, for the case where the project handle is no longer valid.
			try
			{
				// Update the language model for the robot object
				if (APEnvironment.ObjectMgr.ExistsObject(MetaObject.ProjectHandle, MetaObject.ObjectGuid))
				{
					// Returns without creating implicit calls when the object exists but cannot be
					// read.
					if (APEnvironment.ObjectMgr.GetObjectToRead(MetaObject.ProjectHandle, MetaObject.ObjectGuid) == null)
					{
						return;
					}

					APEnvironment.LanguageModelMgr.PutLanguageModel(this, false);

					// Implicit code creation
					_axisObjectLmCreation?.CreateImplicitCalls(this);
				}
			}
			catch (InvalidProjectHandleException)
			{
				// A file was opened
			}
			catch (Exception exception)
			{
				APEnvironment.Engine?.MessageService?.Warning(Resources.Resources.Error_CouldNotCreate_Message + " " + MetaObject.Name + ": " + exception.Message);
			}
		}

		private string GetDeclarationSnippetForRobotGvl(string systemVariablesGvlObjectName)
		{
            var stringBuilder = new StringBuilder();
			// Attachs attributes to mark the RobotGvl and provide group information to simplify resource optimization
			stringBuilder.AppendLine("{attribute '" + CompileAttributes.ATTRIBUTE_GLOBAL_INIT_SLOT + "' := '" + Common.ATTRIBUTE_GLOBAL_INIT_SLOT_ROBOT_OBJECT + "'}");
			stringBuilder.AppendLine("{attribute '" + CompileAttributes.ATTRIBUTE_LINK_ALWAYS + "'}");
			stringBuilder.AppendLine("{attribute 'generated_intellisense_item'}");
			stringBuilder.AppendLine("VAR_GLOBAL");

			// Creates the 'Zallevia_Robotics_3.FR_Robot'-object with the given axis group object
			stringBuilder.AppendFormat("{0} : Zallevia_Robotics_3.FR_Robot := (\n", MetaObject.Name);
			stringBuilder.AppendFormat("\tAxisGroup := AxisGroupGVL_ag{0}.{1},\n", MetaObjectFullName, MetaObjectFullName);

			// Add the base settings statement
			stringBuilder.AppendFormat("{0},\n", BaseSettings.ToGVLCode());

			// Add the limit settings statement
			stringBuilder.AppendFormat("{0},\n", Limits.ToGVLCode());

			// add gvl variable counts
			stringBuilder.AppendFormat("\tSystemVariableCount := {0}.{1}{2}\n", systemVariablesGvlObjectName, LangModelNamingConstants.VarInfo_VariablesCountVarName, ",");
			stringBuilder.AppendFormat("\tSystemVariables := ADR({0}.{1})\n", systemVariablesGvlObjectName, LangModelNamingConstants.VarInfo_VariablesArrayVarName);

			// Check if the FTLTypes library is usable
			int projectHandle = MetaObject.ProjectHandle;
			var appGuid = CoDeSysHelper.GetActiveApplicationGuid(ref projectHandle);
			if (APEnvironment.ObjectMgr?.GetObjectToRead(projectHandle, appGuid)?.Object != null)
			{
				// Add the API if the libraray is installed and not removed
				if (CoDeSysHelper.GetFtlTypesText(MetaObject.ProjectHandle, appGuid) != null)
				{
                    // Starts with a comma because SystemVariables ends the list without one.
                    // Emitted only when the active application object can be read and
                    // GetFtlTypesText returns non-null for it.
                    stringBuilder.AppendLine(",\tExternalApiRef := ADR(API_), ExternalApiLength := API_LEN_, ExternalPouRef := ADR(FTLTypes_VarInfo_GVL.FtlPouList)\n");
				}
			}

			stringBuilder.AppendLine(");");
            stringBuilder.AppendLine("END_VAR");

            return stringBuilder.ToString();
        }

		public string GetLanguageModel()
		{
			return String.Empty;
		}

		/// <summary>
		/// This object is encapsulated by an axis group pou object; we need to have
		/// on record the guid of that object, because locateMetaObject(getHandle(), this.getGuid())
		/// will otherwise fail; in which case certain parts of CoDeSys won't find this robot-object (they'll look in the wrong place)
		/// </summary>
		[DefaultSerialization("LinkedRobotObjectHandleGuid")]
		[StorageVersion("1.2.0.0")]
		[StorageDefaultValue(null)]
		[DefaultDuplication(DuplicationMethod.DeepCopyAllValues)]
		public Guid LinkedRobotObjectHandleGuid { get; private set; }

		/// <summary>
		/// Stores the guid of the wrapping axis group POU. ObjectMgrOnObjectRemoving compares
		/// against this guid.
		/// </summary>
		public void SetLinkedRobotObjectHandleGuid(Guid guid)
		{
			LinkedRobotObjectHandleGuid = guid;
		}

        public void Dispose()
        {
            Main.ProjectLoadFinished -= OnProjectLoadFinished;

            if (APEnvironment.LanguageModelMgr != null)
            {
                APEnvironment.LanguageModelMgr.BeforeCompile -= LanguageModelMgrOnBeforeCompile;
            }

            if (APEnvironment.ObjectMgr != null)
            {
                APEnvironment.ObjectMgr.ObjectRemoving -= ObjectMgrOnObjectRemoving;
            }
        }

        #endregion
    }
}
