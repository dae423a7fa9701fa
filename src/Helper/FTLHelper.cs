using Zallevia.Robotics.FTLProgram;
using Zallevia.Robotics.FTLTypes.Interface;
using Zallevia.Robotics.Robot.RobotObjectHandle;
using Zallevia.Robotics.Robot.RobotVariables;
using _3S.CoDeSys.Controls.Controls;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Messages;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.DeclarationEditor;
using _3S.CoDeSys.ObjectManagerUtilities;
using _3S.CoDeSys.TaskConfiguration;
using _3S.CoDeSys.VarDeclObject;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ComponentModel = System.ComponentModel;
using Zallevia.Robotics.Resources;
using _3S.CoDeSys.ApplicationObject;
using Microsoft.Win32;
using Zallevia.Robotics.FTLValidation;
using Zallevia.Robotics.FTLValidation.Interface;

namespace Zallevia.Robotics.Helper
{
    public static class FTLHelper
    {
        /// <summary>
        /// The name of the FTL types folder.
        /// </summary>
        public static readonly string FTLTYPES_FOLDER_NAME = Zallevia.Robotics.Resources.Resources.FTLTypesFolderName;

        /// <summary>
        /// Clears the FTL warnings from precompile.
        /// </summary>
        public static void ClearFTLWarningsFromPrecompile()
        {
            // only use this if Message Storage is available
            if (SystemInstances.IsMessageStorageAvailable)
            {
                IMessageStorage2 messageStorage = SystemInstances.MessageStorage as IMessageStorage2;
                // The category is matched by the runtime class name as a string, so renaming that
                // class silently stops any warnings from being cleared. Only the first matching
                // category is used.
                List<IMessageCategory> categories = SystemInstances.MessageStorage.Categories.Where(x => x.GetType().Name.Equals("PreCompileMessageCategory")).ToList();
                // Both checks are needed: the storage may not support IMessageStorage2, and
                // First() would throw on an empty list.
                if (categories.Any() && messageStorage != null)
                {
                    // Only messages whose text contains the validator's "error in" resource string
                    // are removed. Other precompile messages in the same category stay, so
                    // changing that resource text also changes what gets cleared.
                    messageStorage.RemoveMessages(categories.First(), message => message.Text.Contains(Zallevia.Robotics.Resources.Resources.Error_FTLValidator_ErrorIn));
                }
            }
        }

        /// <summary>
        /// Get FTL project container object for specific project handle
        /// </summary>
        /// <param name="projectHandle"></param>
        /// <returns></returns>
        public static IEnumerable<IFTLProjectContainerObject> GetFTLProjectContainerObjects(int projectHandle)
        {
            List<IMetaObjectStub> ftlContainers = APEnvironment.ObjectMgrUtilities.GetAllMetaObjectStubs(projectHandle, typeof(Robotics.IFTLProjectContainerObject));
            foreach (IMetaObjectStub container in ftlContainers)
            {
                // This is a lazy iterator, so each object is read only when the caller enumerates
                // it, not when the method is called.
                yield return (IFTLProjectContainerObject)APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, container.ObjectGuid).Object;
            }
        }

        /// <summary>
        /// Get IFTLProjectObject objects for specific project handle and IFTLProjectContainerObject object guid
        /// </summary>
        /// <param name="projectHandle"></param>
        /// <param name="ftlProjectContainerObject"></param>
        /// <returns></returns>
        public static IEnumerable<IFTLProjectObject> GetFTLProjectObjects(int projectHandle, IFTLProjectContainerObject ftlProjectContainerObject)
        {
            // Only direct children of the container are checked. Projects nested deeper are not
            // found.
            foreach (Guid metaObjectGuid in ftlProjectContainerObject.MetaObject.SubObjectGuids)
            {
                IMetaObjectStub objectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, metaObjectGuid);
                // The type test is done on the stub first, so non-matching children are never
                // loaded as full objects.
                if (typeof(IFTLProjectObject).IsAssignableFrom(objectStub.ObjectType))
                {
                    yield return (IFTLProjectObject)APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, metaObjectGuid).Object;
                }
            }
        }

        /// <summary>
        /// get IFTLProjectObject object with the given name and active application
        /// </summary>
        /// <param name="projectHandle"></param>
        /// <param name="robotObjectName"></param>
        /// <returns></returns>
        public static IEnumerable<IFTLProjectObject> GetFTLProjectObjects(int projectHandle, string robotObjectName)
        {
            // The handle is passed by ref and may be replaced by the helper. All later lookups use
            // the value it leaves behind.
            Guid activeApplicationGuid = CoDeSysHelper.GetActiveApplicationGuid(ref projectHandle);
            // With no active application there is nothing to match against, so this throws instead
            // of yielding nothing. Because this is an iterator, the exception surfaces on the
            // first enumeration, not at the call.
            if (activeApplicationGuid == Guid.Empty)
            {
                throw new Exception(Robotics.Resources.Resources.Error_NoActiveApplicationFound_Message);
            }
            List<IMetaObjectStub> ftlProjectObjectStubs = APEnvironment.ObjectMgrUtilities.GetAllMetaObjectStubs(projectHandle, typeof(Robotics.IFTLProjectObject));
            foreach (IMetaObjectStub projectObject in ftlProjectObjectStubs)
            {
                IFTLProjectObject ftlProjectObject = APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, projectObject.ObjectGuid).Object as IFTLProjectObject;
                // If the object could not be read, Guid.Empty is passed and the parent lookup is
                // expected to return null, which skips the entry.
                IMetaObjectStub applicationObjectStub = CoDeSysHelper.GetFirstParentOfType<IApplicationObject>(projectHandle, ftlProjectObject?.MetaObject?.ObjectGuid ?? Guid.Empty);
                if (applicationObjectStub != null)
                {
                    Guid applicationGuid = applicationObjectStub.ObjectGuid;
                    IMetaObjectStub robotObjectHandleStub = CoDeSysHelper.GetFirstParentOfType<IRobotObjectHandle>(projectHandle, ftlProjectObject?.MetaObject?.ObjectGuid ?? Guid.Empty);
                    if (robotObjectHandleStub != null)
                    {
                        // The name comparison is ordinal and case-sensitive, unlike the
                        // case-insensitive program name match below.
                        bool hasRequestedRobotName = robotObjectHandleStub.Name == robotObjectName;
                        // A project is yielded only if it sits under the active application and
                        // under a robot with the requested name. Several projects may match.
                        if (applicationGuid == activeApplicationGuid && hasRequestedRobotName)
                        {
                            yield return ftlProjectObject;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get a specific 'IRobotObject' by its name for the active application
        /// </summary>
        /// <param name="projectHandle"></param>
        /// <param name="robotObjectName"></param>
        /// <returns></returns>
        public static IMetaObjectStub GetRobotObjectByName(int projectHandle, string robotObjectName)
        {
            // The handle may be replaced by the helper, as in GetFTLProjectObjects.
            Guid activeApplicationGuid = CoDeSysHelper.GetActiveApplicationGuid(ref projectHandle);
            if (activeApplicationGuid == Guid.Empty)
            {
                throw new Exception(Robotics.Resources.Resources.Error_NoActiveApplicationFound_Message);
            }

            // Robots are found through their variables objects, not directly, so a robot without a
            // variables object is never returned.
            IEnumerable<IMetaObjectStub> robotVariables = APEnvironment.ObjectMgrUtilities.GetAllMetaObjectStubs(projectHandle, typeof(IRobotVariablesObject));

            foreach (IMetaObjectStub variable in robotVariables)
            {
                // Validate that the found robot belongs to the active application
                IRobotVariablesObject robotVariablesObject = APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, variable.ObjectGuid).Object as IRobotVariablesObject;
                IMetaObjectStub applicationObjectStub = CoDeSysHelper.GetFirstParentOfType<IApplicationObject>(projectHandle, robotVariablesObject?.MetaObject?.ObjectGuid ?? Guid.Empty);
                if (applicationObjectStub != null)
                {
                    Guid applicationGuid = applicationObjectStub.ObjectGuid;

                    // Find robot to corresponding robot variables
                    IMetaObjectStub robotObjectHandleStub = CoDeSysHelper.GetFirstParentOfType<IRobotObjectHandle>(projectHandle, robotVariablesObject?.MetaObject?.ObjectGuid ?? Guid.Empty);
                    if (robotObjectHandleStub != null)
                    {
                        // validate that found robot name is equal the requested robot name
                        bool hasRequestedRobotName = robotObjectHandleStub.Name == robotObjectName;
                        if (applicationGuid == activeApplicationGuid && hasRequestedRobotName)
                        {
                            // This returns the robot handle stub, not the variables object. The
                            // first robot that matches wins.
                            return robotObjectHandleStub;
                        }
                    }
                }
            }

            // Null means no robot with that name exists under the active application.
            return null;
        }

        /// <summary>
        /// Get FTL program objects for specific project handle and IFTLProjectObject object
        /// </summary>
        /// <param name="projectHandle"></param>
        /// <param name="ftlProjectObject"></param>
        /// <returns></returns>
        public static IEnumerable<IFTLProgramObject> GetFTLProgramObjects(int projectHandle, IFTLProjectObject ftlProjectObject)
        {
            foreach (Guid metaObjectGuid in ftlProjectObject.MetaObject.SubObjectGuids)
            {
                IMetaObjectStub objectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, metaObjectGuid);
                if (typeof(IFTLProgramObject).IsAssignableFrom(objectStub.ObjectType))
                {
                    yield return (IFTLProgramObject)APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, metaObjectGuid).Object;
                }
            }
        }

        /// <summary>
        /// Get all sub objects of type T and modify/save them at the same time
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="projectHandle"></param>
        /// <param name="metaObject"></param>
        /// <returns></returns>
        public static IEnumerable<T> GetSubordinateObjectsOfType<T>(int projectHandle, IMetaObject metaObject) where T : class, IObject
        {
            // Objects are modified only as the sequence is enumerated. Stopping early leaves the
            // remaining objects untouched.
            foreach (Guid metaObjectGuid in metaObject.SubObjectGuids)
            {
                IMetaObjectStub objectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, metaObjectGuid);
                if (typeof(T).IsAssignableFrom(objectStub.ObjectType))
                {
                    IObject updatedObject = null;
                    // Returning the MetaObject from the callback hands it back to be saved, so
                    // every yielded object has also been written back.
                    CoDeSysHelper.ModifyObject<T>(projectHandle, metaObjectGuid, (T ftlObjectToModify) =>
                    {
                        updatedObject = ftlObjectToModify;
                        // Validation messages still pending from an earlier run are dropped before
                        // the save, so that its language model does not put them again.
                        (ftlObjectToModify as IFTLValidationObject)?.FTLValidationMessages?.Clear();
                        return ftlObjectToModify?.MetaObject;
                    });
                    // This yields whatever the callback received. It is null if the callback saw
                    // no object, or if the object is not a T.
                    yield return updatedObject as T;
                }
                else // Iterate down the hierarchy to search for more sub objects of type T
                {
                    // The search descends only into children that are not T. The children of a
                    // matching object are not searched.
                    IEnumerable<T> subObjects = GetSubordinateObjectsOfType<T>(projectHandle, APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, metaObjectGuid));
                    foreach (T subObject in subObjects)
                    {
                        yield return subObject;
                    }
                }
            }
        }

        /// <summary>
        /// Get all sub objects of type T and modify/save them at the same time
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="projectHandle"></param>
        /// <param name="metaObjectStub"></param>
        /// <returns></returns>
        public static IEnumerable<T> GetSubordinateObjectsOfType<T>(int projectHandle, IMetaObjectStub metaObjectStub) where T : class, IObject
        {
            // This behaves like the IMetaObject overload. Its recursion switches to that overload,
            // because GetObjectToRead returns a meta object.
            foreach (Guid metaObjectGuid in metaObjectStub.SubObjectGuids)
            {
                IMetaObjectStub objectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, metaObjectGuid);
                if (typeof(T).IsAssignableFrom(objectStub.ObjectType))
                {
                    IObject updatedObject = null;
                    CoDeSysHelper.ModifyObject<T>(projectHandle, metaObjectGuid, (T ftlObjectToModify) =>
                    {
                        updatedObject = ftlObjectToModify;
                        return ftlObjectToModify?.MetaObject;
                    });
                    yield return updatedObject as T;
                }
                else // Iterate down the hierarchy to search for more sub objects of type T
                {
                    IEnumerable<T> subObjects = GetSubordinateObjectsOfType<T>(projectHandle, APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, metaObjectGuid));
                    foreach (T subObject in subObjects)
                    {
                        yield return subObject;
                    }
                }
            }
        }

        /// <summary>
        /// Get all sub objects of type IFTLProgramObject and modify/save them at the same time
        /// </summary>
        /// <param name="projectHandle"></param>
        /// <param name="metaObject"></param>
        /// <returns></returns>
        public static IEnumerable<IFTLProgramData> GetSubordinateFtlPrograms(int projectHandle, IMetaObject metaObject)
        {
            // Like GetSubordinateObjectsOfType, this modifies and saves each program lazily, as it
            // is enumerated.
            foreach (Guid metaObjectGuid in metaObject.SubObjectGuids)
            {
                IMetaObjectStub objectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, metaObjectGuid);
                if (typeof(IFTLProgramObject).IsAssignableFrom(objectStub.ObjectType))
                {
                    // This starts as a new empty object and is replaced by whatever the callback
                    // receives, which may be null.
                    FTLProgramObject updatedFTLProgramObject = new FTLProgramObject();
                    CoDeSysHelper.ModifyObject<FTLProgramObject>(projectHandle, metaObjectGuid, (FTLProgramObject ftlProgramToModify) =>
                    {
                        updatedFTLProgramObject = ftlProgramToModify;

                        if (ftlProgramToModify == null)
                        {
                            // Returning null hands nothing back to save.
                            return null;
                        }

                        // Validation messages still pending from an earlier run are dropped before
                        // the save, so that its language model does not put them again.
                        ftlProgramToModify.FTLValidationMessages?.Clear();
                        return ftlProgramToModify.MetaObject;
                    });
                    // Every matching program is wrapped in FTLProgramData, even if the object
                    // received was null.
                    yield return new FTLProgramData(updatedFTLProgramObject);
                }
                else // Iterate down the hierarchy to search for more sub objects of type T
                {
                    // The recursion is limited to children that are not programs, as in
                    // GetSubordinateObjectsOfType.
                    IEnumerable<IFTLProgramData> subObjects = GetSubordinateFtlPrograms(projectHandle, APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, metaObjectGuid));
                    foreach (IFTLProgramData subObject in subObjects)
                    {
                        yield return subObject;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the FTL project variables object.
        /// </summary>
        /// <param name="projectHandle">The project handle.</param>
        /// <param name="ftlProjectObject">The FTL project object.</param>
        /// <returns></returns>
        public static IFTLProjectVariablesObject GetFTLProjectVariablesObject(int projectHandle, IFTLProjectObject ftlProjectObject)
        {
            // Only direct children are searched. The first match is returned.
            foreach (Guid metaObjectGuid in ftlProjectObject.MetaObject.SubObjectGuids)
            {
                IMetaObjectStub objectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, metaObjectGuid);
                if (typeof(IFTLProjectVariablesObject).IsAssignableFrom(objectStub.ObjectType))
                {
                    return (IFTLProjectVariablesObject)APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, metaObjectGuid).Object;
                }
            }

            // Null means the project has no variables object among its direct children.
            return null;
        }

        /// <summary>
        /// Gets the robot variables object.
        /// </summary>
        /// <param name="projectHandle">The project handle.</param>
        /// <param name="robotObjectHandle">The robot object handle.</param>
        /// <returns></returns>
        public static IRobotVariablesObject GetRobotVariablesObject(int projectHandle, IRobotObjectHandle robotObjectHandle)
        {
            // Only the first variables object under the robot is returned. Null means there is
            // none.
            foreach (Guid metaObjectGuid in robotObjectHandle.MetaObject.SubObjectGuids)
            {
                IMetaObjectStub objectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, metaObjectGuid);
                if (typeof(IRobotVariablesObject).IsAssignableFrom(objectStub.ObjectType))
                {
                    return (IRobotVariablesObject)APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, metaObjectGuid).Object;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the robot variables objects.
        /// </summary>
        /// <param name="projectHandle">The project handle.</param>
        /// <param name="robotObjects">The robot objects.</param>
        /// <returns></returns>
        public static IEnumerable<IRobotVariablesObject> GetRobotVariablesObjects(int projectHandle, IEnumerable<IRobotObjectHandle> robotObjects)
        {
            // Unlike GetRobotVariablesObject, this yields every variables object under each robot,
            // not just the first.
            foreach (IRobotObjectHandle robotObject in robotObjects)
            {
                foreach (Guid metaObjectGuid in robotObject.MetaObject.SubObjectGuids)
                {
                    IMetaObjectStub objectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, metaObjectGuid);
                    if (typeof(IRobotVariablesObject).IsAssignableFrom(objectStub.ObjectType))
                    {
                        yield return (IRobotVariablesObject)APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, metaObjectGuid).Object;
                    }
                }
            }
        }

        /// <summary>
        /// Gets all robot container objects.
        /// </summary>
        /// <param name="projectHandle"></param>
        /// <returns></returns>
        public static IEnumerable<IRobotContainerObject> GetAllFTLRobotContainerObjects(int projectHandle)
        {
            // This list is filled eagerly, unlike the iterators above, so the try/catch can cover
            // the whole lookup.
            List<IRobotContainerObject> robotContainerObjects = new List<IRobotContainerObject>();
            try
            {
                List<IMetaObjectStub> robotContainers = APEnvironment.ObjectMgrUtilities.GetAllMetaObjectStubs(projectHandle, typeof(Robotics.IRobotContainerObject));
                foreach (IMetaObjectStub container in robotContainers)
                {
                    robotContainerObjects.Add((IRobotContainerObject)APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, container.ObjectGuid).Object);
                }
            }
            catch (InvalidProjectHandleException)
            {
                // The null-conditionals mean the error is dropped if no engine or message service
                // is available.
                APEnvironment.Engine?.MessageService?.Error(Zallevia.Robotics.Resources.Resources.Error_NoValidProjectHandle_Message + ": '" + projectHandle + "' IRobotContainerObject");
            }

            return robotContainerObjects;
        }

        /// <summary>
        /// Gets the FTL program object GUID.
        /// </summary>
        /// <param name="projectHandle">The project handle.</param>
        /// <param name="programName">Name of the program.</param>
        /// <returns></returns>
        public static Guid GetFTLProgramObjectGuid(int projectHandle, string programName, Guid parentProjectGuid)
        {
            // The parent stub must exist for this guid. Only its direct children are searched.
            IMetaObjectStub parentProjectMetaObject = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, parentProjectGuid);
            foreach (Guid metaObjectGuid in parentProjectMetaObject.SubObjectGuids)
            {
                IMetaObjectStub objectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, metaObjectGuid);
                if (typeof(IFTLProgramObject).IsAssignableFrom(objectStub.ObjectType))
                {
                    IFTLProgramObject ftlObject = (IFTLProgramObject)APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, metaObjectGuid).Object;
                    // The name match ignores case with the invariant culture, so "Main" and "MAIN"
                    // find the same program. The first one found wins.
                    if (ftlObject != null && ftlObject.MetaObject.Name.Equals(programName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The object is read a second time here just to take its guid.
                        return APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, metaObjectGuid).ObjectGuid;
                    }
                }
            }

            // Guid.Empty means no program with that name exists under the given parent.
            return Guid.Empty;
        }

        /// <summary>
        /// Get the project GUID of the ProjectVariables-type object
        /// </summary>
        /// <param name="projectHandle">The project handle.</param>
        /// <param name="parentProjectGuid">The parent project GUID.</param>
        /// <returns></returns>
        public static Guid GetProjectVariablesObjectGuid(int projectHandle, Guid parentProjectGuid)
        {
            IMetaObjectStub parentProjectMetaObject = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, parentProjectGuid);
            foreach (Guid metaObjectGuid in parentProjectMetaObject.SubObjectGuids)
            {
                IMetaObjectStub objectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, metaObjectGuid);
                // Both the stub's declared type and the loaded object must be a variables object
                // before its guid is returned.
                if (typeof(IFTLProjectVariablesObject).IsAssignableFrom(objectStub.ObjectType) && APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, metaObjectGuid).Object is IFTLProjectVariablesObject)
                {
                    return APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, metaObjectGuid).ObjectGuid;
                }
            }

            // Guid.Empty means the parent has no project variables object among its direct
            // children.
            return Guid.Empty;
        }

        /// <summary>
        /// Determines whether object is valid FTL type.
        /// </summary>
        /// <param name="type">The object.</param>
        /// <returns>
        ///   <c>true</c> if the object is valid FTL type; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValidFTLType(Type type)
        {
            // Any type assignable to one of these interfaces counts, including derived types. A
            // new object kind has to be added here to be recognised.
            return typeof(IFTLTypes).IsAssignableFrom(type)
                || typeof(IFTLGlobalVarList).IsAssignableFrom(type)
                || typeof(IRobotContainerObject).IsAssignableFrom(type)
                || typeof(IRobotObjectHandle).IsAssignableFrom(type)
                || typeof(IRobotVariablesObject).IsAssignableFrom(type)
                || typeof(Robotics.IFTLProjectContainerObject).IsAssignableFrom(type)
                || typeof(Robotics.IFTLProjectObject).IsAssignableFrom(type)
                || typeof(IFTLProjectVariablesObject).IsAssignableFrom(type)
                || typeof(IFTLProgramObject).IsAssignableFrom(type);
        }

        /// <summary>
        /// Sets the syntax styles of the text editor.
        /// </summary>
        /// <param name="properties">The properties of this text document.</param>
        public static void SetSyntaxStyles(Properties properties)
        {
            // The styles are written into the document's own array, so the changes take effect on
            // the passed properties with no reassignment.
            SyntaxStyle[] tokenStyles = properties.SyntaxStyles;
            // An alpha of 0 makes the background fully transparent, so only the foreground colour
            // and font style show.
            Color colorInvisible = Color.FromArgb(0, Color.White);
            FontStyle fontStyleDefault = FontStyle.Regular;

            // Each marker constant is cast to an array index, so every marker value must be within
            // the bounds of the SyntaxStyles array.
            tokenStyles[(int)FTLTokenMarker.KEYWORD] = new SyntaxStyle(properties,
    Color.Blue, colorInvisible, FontStyle.Bold);
            tokenStyles[(int)FTLTokenMarker.OPERATOR] = new SyntaxStyle(properties,
    Color.Navy, colorInvisible, fontStyleDefault);

            tokenStyles[(int)FTLTokenMarker.COMMENT] = new SyntaxStyle(properties,
    Color.Green, colorInvisible, fontStyleDefault);
            tokenStyles[(int)FTLTokenMarker.STRING] = new SyntaxStyle(properties,
    Color.Olive, colorInvisible, fontStyleDefault);
            tokenStyles[(int)FTLTokenMarker.INTEGER] = new SyntaxStyle(properties,
    Color.Maroon, colorInvisible, fontStyleDefault);
            tokenStyles[(int)FTLTokenMarker.DISABLED] = new SyntaxStyle(properties,
    Color.Silver, colorInvisible, fontStyleDefault); // for disabeling (commenting in FTL) a portion of a FTL Program
            // Known types and built-in types share the colour purple and differ only in that
            // built-in types are bold.
            tokenStyles[(int)FTLTokenMarker.KNOWN_TYPE] = new SyntaxStyle(properties,
    Color.Purple, colorInvisible, fontStyleDefault);

            // This colour is given as an HTML hex string rather than a named colour.
            tokenStyles[(int)FTLTokenMarker.FTL_COMMAND] = new SyntaxStyle(properties, // created highlighting for FTL commands
                ColorTranslator.FromHtml("#0091DC"), colorInvisible, fontStyleDefault);

            tokenStyles[(int)FTLTokenMarker.BUILTIN_TYPE] = new SyntaxStyle(properties,
    Color.Purple, colorInvisible, FontStyle.Bold);
        }
    }
}
