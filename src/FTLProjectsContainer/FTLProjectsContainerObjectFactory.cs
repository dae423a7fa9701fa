/*
 * Supplies the FTLProjects container to the object manager. It creates empty
 * FTLProjectsContainerObject instances and delegates parent checks to the container's static
 * AcceptsParent. It also provides an FTLWizardPage whose name box is locked. After the host has
 * added a container, ObjectCreated builds one child project through the FTL project factory and
 * adds it under that container. It then calls that factory's own ObjectCreated, so the project's
 * follow-up setup runs as well.
 */
#pragma warning restore CS1591
namespace Zallevia.Robotics.FTLProjectsContainer
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Zallevia.Robotics.FTLProject;
    using Zallevia.Robotics.FTLWizard;
    using _3S.CoDeSys.Core.Components;
    using _3S.CoDeSys.Core.Objects;

    [TypeGuid(ClassGuid)]
    public class FTLProjectsContainerObjectFactory : IObjectFactory
    {
        public const string ClassGuid = "{44A299CB-E504-424B-9EA7-B0FF38C53FA9}";
        public Guid Namespace => Common.GUID_POU_NAMESPACE;

        public string Name => FTLProjectsContainerObject.DefaultName;

        public string Description => Resources.Resources.FTLSystemSettingsObjectDescription;

        public Icon SmallIcon
        {
            get { return Resources.Resources.ftl_projects; }
        }

        public Icon LargeIcon
        {
            get { return Resources.Resources.ftl_projects32; }
        }


        public Control WizardPage => _wizardPage;

        public Control ObjectNameControl
        {
            get
            {
                // If the page's name control is null or not a TextBox, it is passed through
                // unchanged. Only a TextBox is set read-only, so the user cannot change the
                // default name shown in it.
                if (!(_wizardPage?.NameControl is TextBox textbox))
                {
                    return _wizardPage?.NameControl;
                }

                textbox.ReadOnly = true;
                return _wizardPage.NameControl;
            }
        }


        public string ObjectBaseName => Name;

        public Type ObjectType
        {
            get { return typeof(FTLProjectsContainerObject); }
        }
        public Type[] EmbeddedObjectTypes
        {
            // Null here means the container declares no embedded object types.
            get { return null; }
        }

        public bool AcceptsParentObject(IObject parentObject)
        {
            // The parent must be a robot object handle that has no container child yet, so each
            // handle holds at most one container.
            return FTLProjectsContainerObject.AcceptsParent(parentObject);
        }

        public IObject Create()
        {
            return new FTLProjectsContainerObject();
        }

        public IObject Create(string[] stBatchArguments)
        {
            // Batch arguments are ignored; batch creation gives the same empty container as
            // interactive creation.
            return Create();
        }

        /// <summary>
        /// Objects the created.
        /// </summary>
        /// <param name="projectHandle">The project handle.</param>
        /// <param name="guidObject">The unique GUID object.</param>
        public void ObjectCreated(int projectHandle, Guid guidObject)
        {
            var projectFact = APEnvironment.ObjectMgr.ObjectFactoryManager.GetFactory(new Guid(FTLProjectObjectFactory.ClassGuid));
            IFTLProjectObject item = (IFTLProjectObject)projectFact.Create();
            // The child is added under guidObject, the container just created. The returned GUID
            // identifies it for the hook call below.
            var child = APEnvironment.ObjectMgr.AddObject(projectHandle, guidObject, Guid.NewGuid(), item, FTLProject.FTLProjectObject.DefaultName, -1);
            // The project factory's hook runs after AddObject, so it works on an object that
            // already exists in the project.
            projectFact.ObjectCreated(projectHandle, child);
        }

        /// <summary>
        /// Focus on ftl wizard page.
        /// </summary>
        private readonly FTLWizardPage _wizardPage = new FTLWizardPage();
    }
}
