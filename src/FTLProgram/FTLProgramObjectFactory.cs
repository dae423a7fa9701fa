/*
 * Factory that CODESYS uses to create FTL program objects in the POU namespace, showing its wizard
 * page while the user names the new object.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;

using Zallevia.Robotics.FTLWizard;

namespace Zallevia.Robotics.FTLProgram
{
    [TypeGuid(ClassGuid)]
    public class FTLProgramObjectFactory : IObjectFactory
    {
        public const string ClassGuid = "{E7C6D6B1-DA14-4981-A8B9-B802750A5F56}";
        /// <summary>
        /// One wizard page exists per factory instance and is reused for every object this factory
        /// creates; ObjectNameControl returns the name control on this same page.
        /// </summary>
        private readonly FTLWizardPage _wizardPage = new FTLWizardPage();

        public Guid Namespace => Common.GUID_POU_NAMESPACE;
        public string Name => Resources.Resources.FTLProgramObject;
        public string Description => Resources.Resources.FTLProgramObjectDescription;
        public Icon SmallIcon => Resources.Resources.ftl_program;
        public Icon LargeIcon => Resources.Resources.ftl_program32;
        public Control WizardPage => _wizardPage;
        public Control ObjectNameControl => _wizardPage.NameControl;
        public string ObjectBaseName => Resources.Resources.FTLProgramObjectBaseName;
        public Type ObjectType => typeof(FTLProgramObject);
        public Type[] EmbeddedObjectTypes => null;

        /// <summary>
        /// Whether the object may be placed under a given parent is decided by
        /// FTLProgramObject.AcceptsParent.
        /// </summary>
        public bool AcceptsParentObject(IObject parentObject) => FTLProgramObject.AcceptsParent(parentObject);

        public IObject Create()
        {
            return new FTLProgramObject();
        }

        /// <summary>
        /// Batch arguments are ignored, so batch creation yields the same new object as Create().
        /// </summary>
        public IObject Create(string[] stBatchArguments)
        {
            return Create();
        }

        public void ObjectCreated(int projectHandle, Guid guidObject)
        {
        }
    }
}
