using System;
using System.Drawing;
using System.Windows.Forms;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using Zallevia.Robotics.FTLWizard;
using Zallevia.Robotics.Resources;

namespace Zallevia.Robotics.Robot.FtlGvl
{
    /// <summary>
    ///     The FTLGlobalVarListFactory object factory
    /// </summary>
    [TypeGuid(FTLGlobalVarListFactory.Guid)]
    // Must be the same as declared in the plugins.xml
    public class FTLGlobalVarListFactory : IObjectFactory
    {
        /// <summary>
        /// This value is the factory's type identity and must stay identical to the registration in
        /// the plugin manifest, or the environment cannot find the factory.
        /// </summary>
        public const string Guid = "46ED1888-08EF-46A8-9512-61C299550DF9";

        /// <summary>
        /// One wizard page is created per factory instance and handed out by every call to
        /// WizardPage, so its state is shared between successive add-object dialogs.
        /// </summary>
        private readonly FTLWizardPage _wizardPage = new FTLWizardPage();

        /// <summary>
        ///     Creates a new FTLGlobalVarList object
        /// </summary>
        /// <returns>New instance of FTLGlobalVarList</returns>
        public IObject Create() { return new FTLGlobalVarList(); }

        /// <summary>
        ///     Creates a new FTLGlobalVarList object
        /// </summary>
        /// <returns>New instance of FTLGlobalVarList</returns>
        public IObject Create(string[] stBatchArguments) { return Create(); }

        /// <summary>
        ///     This method is called when the new object was created.
        /// </summary>
        /// <param name="projectHandle">Handle to the project</param>
        /// <param name="guidObject">Guid of the created object</param>
        public void ObjectCreated(int projectHandle, Guid guidObject)
        {
            // Nothing to do here
        }

        /// <summary>
        ///     This method will not be invoked if it is an embedded object type.
        /// </summary>
        /// <param name="parentObject">The parent object</param>
        /// <returns><code>True</code> if the object parent is a valid POU, otherwise <code>false</code></returns>
        public bool AcceptsParentObject(IObject parentObject) { return FTLGlobalVarList.AcceptsParent(parentObject); }

        /// <summary>
        /// Objects from this factory are placed in the POU namespace, which controls where the
        /// environment lists them.
        /// </summary>
        public Guid Namespace { get { return Common.GUID_POU_NAMESPACE; } }

        /// <summary>
        /// The factory name and the object base name both come from the object's default name, so
        /// renaming that constant changes both.
        /// </summary>
        public string Name { get { return FTLGlobalVarList.DefaultName; } }

        public string Description { get { return ""; } }

        /// <summary>
        /// A new icon is built on every access, including each LargeIcon call, which simply returns
        /// another small icon.
        /// </summary>
        public Icon SmallIcon { get { return new Icon(Resources.Resources.ftl_gvl, new Size(16, 16)); } }

        public Icon LargeIcon { get { return SmallIcon; } }

        /// <summary>
        ///     Gets a Windows Forms control that implements the wizard page.
        /// </summary>
        public Control WizardPage { get { return _wizardPage; } }

        /// <summary>
        ///     Gets a Windows Forms control that implements an entry for the object name in the
        ///     classic Add object wizard only.
        ///     Since we don't have an additional textbox in the wizard dialog, we can reat the object name from the
        ///     <see cref="IObject.Name" /> property.
        /// </summary>
        public Control ObjectNameControl { get { return null; } }

        /// <summary>
        ///     Gets the base name of the object.
        ///     Used in the standard user interface of the Object Organizer (New object dialog, etc.).
        /// </summary>
        public string ObjectBaseName { get { return Name; } }

        /// <summary>
        ///     Gets the type of the objects that can be created with this factory.
        ///     Used to determine which attributes of the object should be saved in the project file.
        /// </summary>
        public Type ObjectType { get { return typeof(FTLGlobalVarList); } }

        /// <summary>
        ///     Gets the types of the built-in embedded objects created with this objects.
        /// </summary>
        public Type[] EmbeddedObjectTypes { get { return null; } }
    }
}
