/*
 * Creates robot variables objects for the object manager, delegating parent acceptance to
 * RobotVariablesObject.AcceptsParent. The batch Create overload opens an online modification
 * window and records that in an instance flag, and ObjectCreated closes it. On that path the two
 * calls must come in that order on the same factory instance.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using Zallevia.Robotics.FTLWizard;
using Zallevia.Robotics.Resources;

namespace Zallevia.Robotics.Robot.RobotVariables
{
    [TypeGuid(ClassGuid)]
    public class RobotVariablesObjectFactory : IObjectFactory
    {
        public const string ClassGuid = "{344CEFD5-B030-4AAF-9D67-B02EF1685305}";

        public Guid Namespace => Common.GUID_POU_NAMESPACE;
        public string Name => RobotVariablesObject.DefaultName;        
        public string Description => Resources.Resources.FTLRobotVariablesObjectDescription;
        public Icon SmallIcon => Resources.Resources.ftl_variables;
        public Icon LargeIcon => Resources.Resources.ftl_variables;

        /// <summary>
        /// Created with the factory and shared by WizardPage and ObjectNameControl.
        /// </summary>
        private readonly FTLWizardPage _wizardPage = new FTLWizardPage();
        private bool _onlineModificationBegun;

        public Control WizardPage => _wizardPage;
        public Control ObjectNameControl => _wizardPage.NameControl;

        public string ObjectBaseName => Name;
        public Type ObjectType => typeof(RobotVariablesObject);
        public Type[] EmbeddedObjectTypes => null;

        public bool AcceptsParentObject(IObject parentObject)
        {
            return RobotVariablesObject.AcceptsParent(parentObject);
        }

        public IObject Create() => new RobotVariablesObject();

        public IObject Create(string[] stBatchArguments)
        {
            APEnvironment.OnlineUIMgr?.BeginAllowOnlineModification();
            // Set even when OnlineUIMgr is null; the matching End call is null-conditional too.
            _onlineModificationBegun = true;

            return new RobotVariablesObject();
        }

        public void ObjectCreated(int projectHandle, Guid guidObject)
        {
            // Ends the online modification window begun in the batch Create overload, and only
            // that one.
            if (!_onlineModificationBegun)
                return;
            // Cleared before End, so a repeated ObjectCreated call ends the window only once.
            _onlineModificationBegun = false;
            APEnvironment.OnlineUIMgr?.EndAllowOnlineModification();
        }
    }
}
