/*
 * Defines the factory that creates robot container objects and sets up what a new container needs
 * once it is added to a project. ObjectCreated first adds an FTL global variable list as a child,
 * using that list's own factory. It then loads the robotics libraries into the nearest parent
 * application if one exists, inserts an FTL menu into the user's saved menu configuration, and
 * turns on property handling in the visual project settings. The wizard page is created lazily,
 * and the same instance serves as the wizard page, the name control and the result of
 * GetWizardPage.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Views;
using _3S.CoDeSys.ObjectManager;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.Resources;
using Zallevia.Robotics.Robot.FtlGvl;

namespace Zallevia.Robotics.Robot.RobotContainer
{
    [TypeGuid("76D309EA-A4A6-4434-B9DF-301CC415FC48")]
    public class RobotContainerObjectFactory : IObjectFactory3
    {
        /// <summary>
        /// Null until first read through RobotWizardPage, then reused for the factory's lifetime.
        /// </summary>
        private RobotObjectWizardDialogPage _robotWizardPage;
        private RobotObjectWizardDialogPage RobotWizardPage => _robotWizardPage ?? (_robotWizardPage = new RobotObjectWizardDialogPage());

        public IObject Create()
        {
            return new RobotContainerObject();
        }

        /// <summary>
        /// Batch arguments are ignored; the result matches the parameterless overload.
        /// </summary>
        public IObject Create(string[] stBatchArguments)
        {
            return Create();
        }

        public void ObjectCreated(int projectHandle, Guid guidObject)
        {
            var globalVarListObjectFactory = APEnvironment.ObjectMgr.ObjectFactoryManager.GetFactory(new Guid(FTLGlobalVarListFactory.Guid));
            IFTLGlobalVarList globalVarList = (IFTLGlobalVarList)globalVarListObjectFactory.Create();

            // The list is added under the new container with a fresh GUID, and the GUID returned
            // by AddObject is then passed to the list factory's ObjectCreated.
            Guid childGlobalVarListObjectGuid = APEnvironment.ObjectMgr.AddObject(projectHandle, guidObject, Guid.NewGuid(), globalVarList, FTLGlobalVarList.DefaultName);
            globalVarListObjectFactory.ObjectCreated(projectHandle, childGlobalVarListObjectGuid);

            IMetaObjectStub applicationObject =
                CoDeSysHelper.GetFirstParentOfType<IApplicationObject>(projectHandle, guidObject);

            // Without an application ancestor no libraries are loaded, and creation carries on.
            if (applicationObject != null)
                LibraryLoader.LoadRoboticLibraries(projectHandle, applicationObject.ObjectGuid);

            // Menu failures are caught inside AddFTLCommandMenuEntries, so the visu setting below
            // is still applied.
            AddFTLCommandMenuEntries();
            SetVisuPropertyHandlingTrue();
        }

        private void SetVisuPropertyHandlingTrue()
        {
            APEnvironment.CreateVisualProjectSettings().UsePropertyHandling = true;
        }

        public bool AcceptsParentObject(IObject parentObject)
        {
            return RobotContainerObject.AcceptsParent(parentObject);
        }

        public Guid Namespace => Common.GUID_POU_NAMESPACE;
        public string Name => RobotContainerObject.DefaultName;
        public string Description => Resources.Resources.RobotContainerFactoryDescription;
        public Icon SmallIcon => Resources.Resources.robotcontainer;
        public Icon LargeIcon => Resources.Resources.robotcontainer32;
        public Control WizardPage => RobotWizardPage;
        public Control ObjectNameControl => RobotWizardPage.NameEditControl;

        public string ObjectBaseName => Name;
        public Type ObjectType => typeof(RobotContainerObject);
        public Type[] EmbeddedObjectTypes => null;

        /// <summary>
        /// Returns no arguments, and AssignBatchArgumentsToWizardPage does nothing, so wizard input
        /// never travels as batch arguments.
        /// </summary>
        public string[] CreateBatchArgumentsFromWizardPage(Control wizardPage)
        {
            return null;
        }

        public void AssignBatchArgumentsToWizardPage(Control wizardPage, string[] stsArguments)
        {
        }

        /// <summary>
        /// The arguments are dropped and creation follows the two-parameter overload.
        /// </summary>
        public void ObjectCreated(int projectHandle, Guid guidObject, string[] unusedStsArguments)
        {
            ObjectCreated(projectHandle, guidObject);
        }

        public Control GetWizardPage(int projectHandle, Guid optParentObjectGuid)
        {
            return RobotWizardPage;
        }

        private static void AddFTLCommandMenuEntries()
        {
            try
            {
                // Each null-conditional step yields null when the engine, frame or configuration
                // service is missing, or when the frame is not an IFrame7, and that null ends the
                // method at the check below.
                var configService = (APEnvironment.Engine?.Frame as IFrame7)?.Configuration;
                var menuConfiguration = configService?.LoadMenuConfiguration(ComponentManager.Singleton.ActiveProfileName, Environment.UserName);

                if (menuConfiguration?.FindCommandMenuItem(Common.GUID_SYNC_DIALOG_COMMAND) != null)
                    return; // Menu entry already defined, user may have added it in the past, we don't want to add it again.

                if (menuConfiguration == null)
                    return; // We didn't get a menu configuration, exit

                // The popup holds two commands: the sync dialog, whose presence is the duplicate
                // check above, and FTL validation.
                var ftlMenu = menuConfiguration.CreatePopupMenuItem(Common.FTL_MENU_ITEM_TEXT);

                var menuEntryItem = menuConfiguration.CreateCommandMenuItem(Common.GUID_SYNC_DIALOG_COMMAND);
                ftlMenu.Items.Add(menuEntryItem);

                var ftlValidationItem = menuConfiguration.CreateCommandMenuItem(Common.GUID_FTL_VALIDATION_COMMAND);
                ftlMenu.Items.Add(ftlValidationItem);

                var itemCount = menuConfiguration?.Items?.Count ?? 0;
                // The popup goes at index 5, or at the end of a shorter top-level list: with 3
                // items it becomes the fourth, with 8 it becomes the sixth.
                var position = itemCount > 5 ? 5 : itemCount;
                menuConfiguration?.Items?.Insert(position, ftlMenu);

                // Saved under the active profile and current user name, the same key the
                // configuration was loaded with.
                configService.SaveMenuConfiguration(ComponentManager.Singleton.ActiveProfileName, Environment.UserName, menuConfiguration);
                APEnvironment.Engine?.MessageService?.Information(Resources.Resources.Information_AddedFTLMenuEntry_Message);
            }
            catch (Exception)
            {
                // Any exception, from loading to saving, is reported as a warning instead of
                // reaching ObjectCreated.
                APEnvironment.Engine?.MessageService?.Warning(Resources.Resources.Error_CouldNotAddMenuEntry_Message);
            }
        }
    }
}
