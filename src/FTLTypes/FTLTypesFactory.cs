/*
 * Creates FTLTypesObject instances for the object manager and supplies the wizard controls for
 * adding one. Parent checks are delegated to FTLTypesObject.AcceptsParent, so the
 * one-per-robot-container rule is kept in a single place. Each factory instance holds one
 * read-only wizard page, and that page's name text box, fixed to the default name, serves as the
 * object name control.
 */
using _3S.CoDeSys.AttributeHandlingBase;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using Zallevia.Robotics.FTLWizard;
using System;
using System.Drawing;
using System.Windows.Forms;
using Zallevia.Robotics.Resources;

namespace Zallevia.Robotics.FTLTypes
{
    [TypeGuid(Guid)]
    public class FTLTypesFactory : IObjectFactory
    {
        public const string Guid = "{C8B9E687-E2C0-4EA8-9A1C-0BA95F7966EE}";

        public IObject Create()
        {
            return new FTLTypesObject();
        }

        /// <summary>
        /// Batch arguments are ignored, so batch creation yields the same new object as the
        /// interactive path.
        /// </summary>
        public IObject Create(string[] stBatchArguments)
        {
            return Create();
        }

        public void ObjectCreated(int projectHandle, System.Guid guidObject)
        {
        }

        public bool AcceptsParentObject(IObject parentObject)
        {
            return FTLTypesObject.AcceptsParent(parentObject);
        }

        #region Members

        public Guid Namespace => Common.GUID_POU_NAMESPACE;

        public string Name => FTLTypesObject.DefaultName;

        public string Description => FTLTypesObject.DefaultName;

        public Icon SmallIcon => new Icon(Zallevia.Robotics.Resources.Resources.ftl_types, new Size(16, 16));

        public Icon LargeIcon => SmallIcon;

        Control IObjectFactory.WizardPage => WizardPage;

        Control IObjectFactory.ObjectNameControl => ObjectNameControl;

        /// <summary>
        /// WizardPage and ObjectNameControl both expose parts of this one page.
        /// </summary>
        readonly FTLWizardPage _wizardPage = new FTLWizardPageReadOnly();

        public Control WizardPage => _wizardPage;

        public Control ObjectNameControl => _wizardPage.NameControl;

        public string ObjectBaseName => Name;

        public Type ObjectType => typeof(FTLTypesObject);

        public Type[] EmbeddedObjectTypes => null;

        #endregion
    }
}
