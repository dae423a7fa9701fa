/*
 * Finds the kinematic function block matching an axis group editor's main or tool kinematics
 * configuration. It also resolves the bus task name of an axis group and creates kinematics
 * selector controls. One control-creation component is created in the static constructor and
 * shared by all methods. If creating it fails, a warning is shown and the field stays null, so
 * calls through it yield null or do nothing. Both kinematic lookups gather candidate blocks and
 * hand them to GetFirstMatchingKinematic. Exceptions from the lookup step are reported to the
 * message service and give a null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using _3S.CoDeSys.AxisGroupEditor;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.AxisGroupObject;

using Zallevia.Robotics.Resources;


namespace Zallevia.Robotics.Helper
{
    internal static class KinematicsHelper
    {

        /// <summary>
        /// Null when the component manager is missing or creation fails. Every use therefore goes
        /// through the null-conditional operator.
        /// </summary>
        public static readonly IControlCreation CONTROL_CREATION;

        private static IEnumerable<IKinematicFB> _allToolKinematicFBs;

        static KinematicsHelper()
        {
            try
            {
                CONTROL_CREATION = ComponentManager.Singleton?.TryCreateInstance<IControlCreation>(Common.CONTROL_CREATION_GUID);
            }
            catch (Exception e)
            {
                // Only the inner exception's text is appended; when there is no inner exception,
                // nothing follows the fixed message.
                APEnvironment.Engine?.MessageService?.Warning(Resources.Resources.Error_CouldNotCreate_Message + " KinematicsHelper IControlCreation " + e.InnerException?.ToString());
            }
        }

        /// <summary>
        /// Determines which Bustask is set in an instance of <see cref="IAxisGroupObject"/>.
        /// </summary>
        /// <param name="obj">Instance of <see cref="IAxisGroupObject"/></param>
        /// <returns>
        /// <para>A human-readable string of the transport task name.</para>
        /// <para>If the transport task can't be determined, a localized "[None]" is returned.</para>
        /// </returns>
        public static string DetermineBusTaskName(IAxisGroupObject obj)
        {
            // Guid.Empty means no bus task is set. Otherwise the name is read from the meta object
            // stub with that GUID in the axis group's own project.
            var transportTaskGuid = APEnvironment.CreateAxisGroupHelper.DetermineBusTask(obj);

            if (transportTaskGuid == Guid.Empty)
            {
                return Resources.Resources.BusTaskName_Unknown;
            }

            return APEnvironment.ObjectMgr.GetMetaObjectStub(((IObject)obj).MetaObject.ProjectHandle, transportTaskGuid).Name;
        }

        /// <summary>
        /// Give back main kinematics from an instance of <see cref="ICustomEditorObject"/>
        /// </summary>
        /// <param name="editor">Instance of <see cref="ICustomEditorObject"/></param>
        /// <returns>
        /// <para>A new instance of type <see cref="IKinematicFB"/>, if <paramref name="editor"/> has no kinematic, null is returned</para>
        /// </returns>
        public static IKinematicFB GetMainKinematicFB(this ICustomEditorObject editor)
        {
            IKinematicsConfig mainKinematics =
                editor?.GetMainKinematics(false);

            if (mainKinematics == null)
            {
                return null;
            }

            // The empty list is replaced by the lookup result, which is null when CONTROL_CREATION
            // is null. GetFirstMatchingKinematic returns null for both a null and an empty
            // sequence.
            IEnumerable<IKinematicFB> kinematics = new List<IKinematicFB>();
            try
            {
                kinematics = CONTROL_CREATION?.LookupKinematics(editor);
            }
            catch (Exception exception)
            {
                APEnvironment.Engine?.MessageService?.Error(Resources.Resources.Error_MainKinematicNotConfigured + "' IKinematicFB'" + Environment.NewLine + exception.Message);
                return null;
            }

            return GetFirstMatchingKinematic(editor, mainKinematics, kinematics);
        }

        /// <summary>
        /// Give back tool kinematics from an instance of <see cref="ICustomEditorObject"/>
        /// </summary>
        /// <param name="editor">Instance of <see cref="ICustomEditorObject"/></param>
        /// <returns>
        /// <para>A new instance of type <see cref="IKinematicFB"/>, if <paramref name="editor"/> has no kinematic, null is returned</para>
        /// </returns>
        public static IKinematicFB GetToolKinematicFB(this ICustomEditorObject editor)
        {
            var toolKinematics =
                editor?.GetToolKinematics(false);

            if (toolKinematics == null)
            {
                return null;
            }

            try
            {
                // A null axis group object, or one not implementing both interfaces, throws on
                // this line or the next. The catch below reports that like any other lookup error.
                var obj = (IObject)(IAxisGroupObject2)editor.GetAxisGroupObject(false);
                var projectHandle = obj.MetaObject.ProjectHandle;
                var parentGuid = obj.MetaObject.ParentObjectGuid;
                var kinematicFBUtils = APEnvironment.CreateKinematicFBUtils();

                IEnumerable<IKinematicFB> kinematics;
                // When the precompile cannot be made complete, the FB utilities lookup is skipped and
                // the control creation lookup is used instead.
                if (!kinematicFBUtils.EnforcePrecompileComplete())
                {
                    kinematics = CONTROL_CREATION?.LookupKinematics(editor);
                }
                else
                {
                    kinematics = kinematicFBUtils.LookupKinematics(projectHandle, parentGuid, kinematicFBUtils.KinematicInterfaceName);
                }

                return GetFirstMatchingKinematic(editor, toolKinematics, kinematics);
            }
            catch (Exception exception)
            {
                APEnvironment.Engine?.MessageService?.Error(Resources.Resources.Error_FailedToSetToolKinematic_Message + "' IKinematicFB'" + Environment.NewLine + exception.Message);
                return null;
            }
        }

        private static IKinematicFB GetFirstMatchingKinematic(ICustomEditorObject editor, IKinematicsConfig kinematicsConfig, IEnumerable<IKinematicFB> kinematics)
        {
            var matchings = new List<IKinematicFB>();

            // Throws instead of returning null when there is no axis group object.
            // GetToolKinematicFB catches this exception, but GetMainKinematicFB calls this outside
            // its try block, so there it reaches the caller.
            var obj = editor?.GetAxisGroupObject(false);
            if (obj == null)
            {
                throw new NullReferenceException(Resources.Resources.Error_CouldNotCreate_Message + " IAxisGroupObject");
            }

            List<IKinematicFB> lookedUpKinematicFunctionBlocks = new List<IKinematicFB>();

            try
            {
                // ToList enumerates the candidates once, so a lazily evaluated lookup runs here. A
                // NullReferenceException raised during that enumeration also ends in null.
                lookedUpKinematicFunctionBlocks = kinematics?.ToList();
                if (lookedUpKinematicFunctionBlocks == null || !lookedUpKinematicFunctionBlocks.Any() || kinematicsConfig == null)
                {
                    return null;
                }
            }
            catch (NullReferenceException)
            {
                return null;
            }

            foreach (var kinematicFB in lookedUpKinematicFunctionBlocks)
            {
                // Names are qualified against the axis group's project and parent object. The
                // match is a substring test: with FBName "Kin_A", both "Lib.Kin_A" and
                // "Lib.Kin_AB" match, and the first match in lookup order is returned.
                var fbQualifiedName = kinematicFB.GetQualifiedName(((IObject)obj).MetaObject.ProjectHandle, ((IObject)obj).MetaObject.ParentObjectGuid);

                if (fbQualifiedName.Contains(kinematicsConfig.FBName))
                {
                    matchings.Add(kinematicFB);
                }
            }

            return matchings.FirstOrDefault();
        }

        public static bool IsZalleviaKinematic(IKinematicsConfig mainKinematic)
        {
            // A prefix test on the configured block name, using the default culture-sensitive
            // comparison because none is given.
            return mainKinematic != null && mainKinematic.FBName.StartsWith(Common.ZALLEVIA_IDENTIFIER);
        }

        public static bool IsPositionKinematic(ICustomEditorObject editor, IKinematicsConfig kinematicsConfig)
        {
            if (kinematicsConfig == null)
            {
                return false;
            }

            // The passed configuration is only checked for null. The answer always comes from the
            // editor's main kinematic block, whichever configuration was passed, and is false when
            // no block is found.
            var kinematic = GetMainKinematicFB(editor);

            return kinematic != null && kinematic.IsPositionKinematics;
        }

        public static void TryCreateKinematicsSelector(ICustomEditorObject robotEditor, bool isToolKinematic)
        {
            try
            {
                // Does nothing when the control-creation component is missing. Any exception is
                // turned into a warning, so callers never see it.
                CONTROL_CREATION?.CreateKinematicsSelector(robotEditor, isToolKinematic);
            }
            catch (Exception exception)
            {
                APEnvironment.Engine?.MessageService?.Warning(Resources.Resources.Error_CouldNotCreate_Message + $" {nameof(KinematicsHelper)}" + $" (isToolKinematic = {isToolKinematic} )" + exception.InnerException?.ToString());
            }
        }

    }
}
