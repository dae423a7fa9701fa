/*
 * Factory that offers and creates project objects, supplying the name, description, icons and a
 * wizard page for the creation dialog. After a project is created, ObjectCreated adds its
 * variables child. A batch Create opens an online-modification window that only the following
 * ObjectCreated closes, so these two calls are expected in that order on the same factory.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;

using Zallevia.Robotics.FTLWizard;
using Zallevia.Robotics.Resources;

namespace Zallevia.Robotics.FTLProject
{
    [TypeGuid(ClassGuid)]
    public class FTLProjectObjectFactory : IObjectFactory
    {
        public const string ClassGuid = "{796DAFDE-A5CF-49C9-BB85-7E95D5FC1644}";
        private readonly FTLWizardPage _wizardPage = new FTLWizardPage();
        /// <summary>
        /// Set by the batch Create and cleared by ObjectCreated, so End is called only after a
        /// matching Begin.
        /// </summary>
        private bool _onlineModificationBegun;

        public Guid Namespace => Common.GUID_POU_NAMESPACE;
        public string Name => FTLProjectObject.DefaultName;
        public string Description => Resources.Resources.FTLProjectObjectDescription;
        public Icon SmallIcon => Resources.Resources.ftl_project;
        public Icon LargeIcon => Resources.Resources.ftl_project32;
        public Control WizardPage => _wizardPage;
        public Control ObjectNameControl => _wizardPage.NameControl;
        public string ObjectBaseName => Name;
        public Type ObjectType => typeof(FTLProjectObject);
        public Type[] EmbeddedObjectTypes => null;

        public bool AcceptsParentObject(IObject parentObject) => FTLProjectObject.AcceptsParent(parentObject);

        public IObject Create()
        {
            // Interactive creation leaves online modification untouched.
            return new FTLProjectObject();
        }

        public IObject Create(string[] stBatchArguments)
        {
            APEnvironment.OnlineUIMgr?.BeginAllowOnlineModification();
            // The flag is set even when OnlineUIMgr is null; ObjectCreated then skips End in the
            // same way.
            _onlineModificationBegun = true;
            return new FTLProjectObject();
        }

        public void ObjectCreated(int projectHandle, Guid guidObject)
        {
            // The variables child is added before online modification ends, so in batch mode it is
            // created inside that window.
            CreateProjectVariablesObject(projectHandle, guidObject);
            // Only a batch create began online modification, so only that one is ended here.
            if (_onlineModificationBegun)
            {
                _onlineModificationBegun = false;
                APEnvironment.OnlineUIMgr?.EndAllowOnlineModification();
            }
        }

        private void CreateProjectVariablesObject(int projectHandle, Guid parentObjectGuid)
        {
            var ftlVariables = new FTLProjectVariablesObject();

            if (ftlVariables == null)
                throw new NullReferenceException(Resources.Resources.Error_CouldNotCreate_Message + " " + nameof(IFTLProjectVariablesObject));

            ftlVariables.Variables = string.Empty;
            // Each variables object gets a fresh guid, the name "Variables" and empty text, and is
            // placed under the new project.
            APEnvironment.ObjectMgr.AddObject(projectHandle, parentObjectGuid, Guid.NewGuid(), ftlVariables, FTLProjectVariablesObject.DefaultName, 0);
        }
    }
}
