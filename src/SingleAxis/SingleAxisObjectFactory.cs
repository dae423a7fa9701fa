/*
 * Defines the factory that creates single-axis objects and copies the values entered in its wizard
 * page onto each new object. Only robot container parents are accepted. Create returns a blank
 * SingleAxisObject. ObjectCreated takes the new object's project handle and guid, checks that its
 * parent application is the active one and that the wizard is enabled, then writes the wizard's
 * name, timing and homing values into the stored object through CoDeSysHelper.ModifyObject. One
 * wizard instance is shared by WizardPage, ObjectNameControl and ObjectCreated, and it is replaced
 * after each creation.
 */
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.Resources;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zallevia.Robotics.SingleAxis
{
    [TypeGuid(ClassGuid)]
    public class SingleAxisObjectFactory : IObjectFactory
    {
        public const string ClassGuid = "{AF338DD5-1C82-4349-9DC2-8BE7352BDC29}";

        public Guid Namespace => Common.GUID_POU_NAMESPACE;
        public string Name => SingleAxisObject.DefaultName;
        public string Description => Resources.Resources.SingleAxisObject_Description;
        public Icon SmallIcon => Resources.Resources.singleaxis;
        public Icon LargeIcon => Resources.Resources.singleaxis32;

        private SingleAxisWizard _wizard;
        public Control WizardPage
        {
            // The page is created on first access and reused, so ObjectNameControl and
            // ObjectCreated read from the same page the user filled in.
            get { return _wizard ?? (_wizard = new SingleAxisWizard()); }
        }
        private SingleAxisWizard SingleAxisWizard
        {
            // The cast back to the concrete type gives access to its typed fields; reading this
            // first also creates the page.
            get { return (SingleAxisWizard)WizardPage; }
        }

        public Control ObjectNameControl => SingleAxisWizard.NameControl;
        public string ObjectBaseName => Name;
        public Type ObjectType => typeof(SingleAxisObject);
        public Type[] EmbeddedObjectTypes
        {
            get { return null; }
        }

        /// <summary>
        /// Only robot containers may hold a single axis.
        /// </summary>
        public bool AcceptsParentObject(IObject parentObject)
        {
            return parentObject is IRobotContainerObject;
        }

        public IObject Create()
        {
            // Delegates to the batch overload with an empty array; that overload ignores its
            // arguments and returns a blank object whose values ObjectCreated fills in afterwards.
            return Create(new string[] { });
        }
        public IObject Create(string[] stBatchArguments)
        {
            return new SingleAxisObject();
        }

        public void ObjectCreated(int projectHandle, Guid singleAxisObjectGuid)
        {
            // Finds the nearest application above the new object; having none fails with the same
            // message as having no active application.
            var parentApplication = CoDeSysHelper.GetFirstParentOfType<IApplicationObject>(projectHandle, singleAxisObjectGuid);
            if (parentApplication == null)
            {
                throw new Exception(Resources.Resources.Error_NoActiveApplicationFound_Message);
            }
            var parentApplicationGuid = parentApplication.ObjectGuid;
            // The handle is passed by ref, so the helper may change it, and the later ModifyObject
            // call uses whatever value it holds afterwards.
            var activeApplicationGuid = CoDeSysHelper.GetActiveApplicationGuid(ref projectHandle);

            if (activeApplicationGuid == Guid.Empty)
            {
                throw new Exception(Resources.Resources.Error_NoActiveApplicationFound_Message);
            }

            // The new object must sit under the active application, not under some other
            // application in the project.
            if (activeApplicationGuid != parentApplicationGuid)
            {
                throw new InvalidOperationException(Resources.Resources.Error_ActiveApplicationIsNotParentApplication_Message);
            }

            // An object created while the wizard page is disabled is rejected, and its guid is put
            // into the message.
            if (!SingleAxisWizard.Enabled)
            {
                throw new NotSupportedException(string.Format(Resources.Resources.Error_ObjectNotCreatedByWizard_Message, singleAxisObjectGuid));
            }

            // Copies each wizard field into the stored object and returns its MetaObject to the
            // helper; the axis reference is not set here.
            CoDeSysHelper.ModifyObject<ISingleAxisObject>(
                projectHandle,
                singleAxisObjectGuid,
                (SingleAxisObjectToModify =>
                {
                    SingleAxisObjectToModify.SingleAxisObjectName = SingleAxisWizard.SingleAxisObjectName;
                    SingleAxisObjectToModify.DelayBreakRelease = SingleAxisWizard.DelayBreakRelease;
                    SingleAxisObjectToModify.TimeoutPowerOn = SingleAxisWizard.TimeoutPowerOn;
                    SingleAxisObjectToModify.ProgramStopFactor = SingleAxisWizard.ProgramStopFactor;
                    SingleAxisObjectToModify.HomingTimeout = SingleAxisWizard.HomingTimeout;
                    SingleAxisObjectToModify.HomingMethod = SingleAxisWizard.HomingMethod;
                    SingleAxisObjectToModify.HomingOffset = SingleAxisWizard.HomingOffset;
                    SingleAxisObjectToModify.HomingVelocitySwitch = SingleAxisWizard.HomingVelocitySwitch;
                    SingleAxisObjectToModify.HomingVelocityZero = SingleAxisWizard.HomingVelocityZero;
                    SingleAxisObjectToModify.HomingAcceleration = SingleAxisWizard.HomingAcceleration;
                    return SingleAxisObjectToModify.MetaObject;
                })
            );
            // Discards the used wizard and builds a new one, so the next creation does not start
            // with this one's values.
            _wizard = null;
            _wizard = new SingleAxisWizard();
        }
    }
}
