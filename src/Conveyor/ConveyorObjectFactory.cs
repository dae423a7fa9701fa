/*
 * Creates conveyor objects and configures each one from a wizard page. Only robot container
 * parents are accepted, and Create returns a blank ConveyorObject. ObjectCreated then checks that
 * the new object lies under the active application and copies name, resolution, duplication
 * tolerance, keep-in distance and checkbox state from the wizard into it. The wizard is created
 * lazily and replaced after each failed check and after a successful update, so each creation
 * starts with a new page.
 */
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.Resources;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using _3S.CoDeSys.Core.Views;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.DeviceIdentification;

namespace Zallevia.Robotics.Conveyor
{
    [TypeGuid(ClassGuid)]
    public class ConveyorObjectFactory : IObjectFactory
    {
        #region public members

        public const string ClassGuid = "{6E2276EC-27D7-45DC-82B1-C4C89C4F9023}";

        #endregion public members

        #region IObjectFactory Members

        public Guid Namespace => Common.GUID_POU_NAMESPACE;
        public string Name => ConveyorObject.DefaultName;

        public string Description => Resources.Resources.ConveyorObjectDescription;
        public Icon SmallIcon => Resources.Resources.conveyor;
        public Icon LargeIcon => Resources.Resources.conveyor32;
        private ConveyorWizard _wizard;
        /// <summary>
        /// Creates the wizard on first access; ConveyorWizard and ObjectNameControl go through this
        /// property, so they also create it when needed.
        /// </summary>
        public Control WizardPage => _wizard ?? (_wizard = new ConveyorWizard());
        private delegate void ResetWizard();
        private ConveyorWizard ConveyorWizard => ((ConveyorWizard)WizardPage);
        public Control ObjectNameControl => ConveyorWizard.NameControl;
        public string ObjectBaseName => Name;
        public Type ObjectType => typeof(ConveyorObject);
        public Type[] EmbeddedObjectTypes => null;

        public bool AcceptsParentObject(IObject parentObject)
        {
            if (!(parentObject is IRobotContainerObject))
            {
                return false;
            }

            // An existing wizard is replaced so a new parent check starts from a new page; if no
            // wizard exists yet, creation is left to WizardPage.
            if (_wizard != null)
            {
                _wizard = null;
                _wizard = new ConveyorWizard();
            }

            return true;
        }


        public IObject Create()
        {
            return Create(new string[0]);
        }

        public IObject Create(string[] stBatchArguments)
        {
            // Batch arguments are ignored; the properties are filled later in ObjectCreated.
            return new ConveyorObject();
        }

        public void ObjectCreated(int projectHandle, Guid conveyorObjectGuid)
        {
            // The nearest application above the new object must be the project's active
            // application, and each failed check resets the wizard before throwing. For example, a
            // conveyor added under an application that is not the active one fails with
            // InvalidOperationException.
            IMetaObjectStub readableParent = CoDeSysHelper.GetFirstParentOfType<IApplicationObject>(projectHandle, conveyorObjectGuid);
            if (readableParent == null)
            {
                RecreateWizard();
                throw new Exception(Resources.Resources.Error_NoActiveApplicationFound_Message);
            }
            Guid parentGuid = readableParent.ObjectGuid;
            Guid activeAppGuid = CoDeSysHelper.GetActiveApplicationGuid(ref projectHandle);
            if (activeAppGuid == Guid.Empty)
            {
                RecreateWizard();
                throw new Exception(Resources.Resources.Error_NoActiveApplicationFound_Message);
            }
            if (activeAppGuid != parentGuid)
            {
                RecreateWizard();
                throw new InvalidOperationException(Resources.Resources.Error_ActiveApplicationIsNotParentApplication_Message);
            }
            // Creation requires an enabled wizard; otherwise NotSupportedException names the
            // object GUID.
            if (ConveyorWizard == null || !ConveyorWizard.Enabled)
            {
                RecreateWizard();
                throw new NotSupportedException(String.Format(Resources.Resources.Error_ObjectNotCreatedByWizard_Message, conveyorObjectGuid));
            }
            // The lambda receives a modifiable IConveyorObject, copies the wizard's values into it
            // and returns its meta object to the helper.
            CoDeSysHelper.ModifyObject<IConveyorObject>(projectHandle, conveyorObjectGuid,
                ConveyorObjectToModify =>
                {
                    ConveyorObjectToModify.Name = ConveyorWizard?.NameControl?.Text;
                    ConveyorObjectToModify.Resolution = ConveyorWizard.Resolution;
                    ConveyorObjectToModify.DuplicationTolerance = ConveyorWizard.DuplicationTolerance;
                    ConveyorObjectToModify.DistanceKeepInWorkObjects = ConveyorWizard.DistanceKeepInWorkObjects;
                    ConveyorObjectToModify.EnableCheckbox = ConveyorWizard.EnableCheckbox;
                    return ConveyorObjectToModify.MetaObject;
                }
            );
            // The wizard is reset after success as well, so its entered values do not carry over
            // to the next object.
            RecreateWizard();
        }
        private void RecreateWizard()
        {
            _wizard = null;
            _wizard = new ConveyorWizard();
        }
        #endregion IObjectFactory Members
    }
}
