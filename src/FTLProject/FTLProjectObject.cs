/*
 * Defines the project object, which sits under a project container and holds programs plus one
 * project variables object. It keeps its own ordering map from child guid to index, which is
 * maintained through AddChild, GetChildIndex, RemoveChild and ClearChildren. Any variables child
 * is pinned to index -2 rather than the index passed in. CheckRelationships requires that a
 * variables child exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.ObjectManagerUtilities;

namespace Zallevia.Robotics.FTLProject
{
    [TypeGuid("{2935A175-FF43-4585-9C89-791C25B0679A}")]
    [StorageVersion("1.2.0.0")]
    public class FTLProjectObject : GenericObjectBase, IOrderedSubObjects2, IOrderedSubObjects, IFTLProjectObject
    {
        /// <summary>
        /// This guid-to-index map is filled by AddChild and emptied by RemoveChild and
        /// ClearChildren; GetChildIndex reports -1 for guids it does not hold.
        /// </summary>
        [DefaultSerialization("ChildObjects")]
        [StorageVersion("1.2.0.0")]
        [StorageDefaultValue(null)]
        [DefaultDuplication(DuplicationMethod.Deep)]
        public readonly Dictionary<Guid, int> ChildObjects = new Dictionary<Guid, int>();

        protected override bool IsValidParent(IObject parentObject)
        {
            return _IsValidParent(parentObject);
        }

        protected override bool IsValidChild(Type childObjectType)
        {
            return typeof(IFTLProgramObject).IsAssignableFrom(childObjectType) || typeof(IFTLProjectVariablesObject).IsAssignableFrom(childObjectType);
        }

        public override bool AcceptsChildObject(Type childObjectType)
        {
            // A variables object is accepted only while none exists, so a second one is refused;
            // other types go through the base check, which uses IsValidChild.
            if (typeof(IFTLProjectVariablesObject).IsAssignableFrom(childObjectType))
                return APEnvironment.ObjectMgrUtilities.GetChildObjectCount(this, typeof(IFTLProjectVariablesObject)) == 0;

            return base.AcceptsChildObject(childObjectType);
        }

        public override int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            // An empty child array returns 1 before the variables-object requirement is checked.
            if (!childObjects.Any())
                return 1;

            var nrOfFTLVariablesObjects = APEnvironment.ObjectMgrUtilities.GetChildObjectCount(this, typeof(IFTLProjectVariablesObject));

            // Throws when no variables child is counted under this project, or when the passed
            // array contains none.
            if (nrOfFTLVariablesObjects == 0 || !childObjects.Any(o => o is IFTLProjectVariablesObject))
                throw new NullReferenceException(Zallevia.Robotics.Resources.Resources.Error_FTLProjectDoesNotContainFTLProjectVariables_Message);

            // More than one variables child returns 1 without consulting the base check.
            if (nrOfFTLVariablesObjects > 1)
                return 1;

            return base.CheckRelationships(parentObject, childObjects);
        }

        public override bool CheckName(string stName)
        {
            return IsValidName(stName);
        }

        public static readonly string DefaultName = "FTLProject";

        public static bool _IsValidParent(IObject parentObject)
        {
            // Every sub-object of the container counts toward MAX_PROJECTS, not only projects.
            // When the container has no sub-object array, the limit is skipped and only the type
            // decides.
            if (parentObject?.MetaObject?.SubObjectGuids != null && parentObject.MetaObject.SubObjectGuids.Length >= Common.MAX_PROJECTS)
                return false;

            return parentObject is IFTLProjectContainerObject;
        }

        public static bool AcceptsParent(IObject parentObject)
        {
            return _IsValidParent(parentObject);
        }

        private bool IsValidName(string name)
        {
            return Common.IsValidName(name, out _);
        }

        #region IOrderedSubObjects

        public void ClearChildren()
        {
            ChildObjects.Clear();
        }

        public bool AcceptsChildObject(Type childObjectType, int nIndex)
        {
            return AcceptsChildObject(childObjectType);
        }

        public int GetChildIndex(Guid subObjectGuid)
        {
            if (ChildObjects.ContainsKey(subObjectGuid))
            {
                return ChildObjects[subObjectGuid];
            }

            return -1;
        }

        public void AddChild(Guid subObjectGuid, int nIndex)
        {
            try
            {
                var projectHandle = MetaObject?.ProjectHandle ?? 0;

                // The keys are copied first because values are reassigned inside the loop.
                var keysArray = ChildObjects.Keys.ToArray();
                foreach (var key in keysArray)
                {
                    // Re-pins every existing variables child to -2. An exception from any lookup
                    // silently ends this pass, and the new child is still recorded below.
                    if (APEnvironment.ObjectMgr.GetObjectToRead(projectHandle, key).Object is IFTLProjectVariablesObject &&
                        ChildObjects[key] != -2)
                    {
                        ChildObjects[key] = -2;
                    }
                }
            }
            catch (Exception)
            {
            }

            // A variables object is stored at -2 whatever nIndex is, overwriting any existing
            // entry. Other children use Add, which throws if the guid is already present. For
            // example, AddChild(g, 3) for a program makes GetChildIndex(g) return 3.
            if (APEnvironment.ObjectMgr.GetObjectToRead(MetaObject?.ProjectHandle ?? 0, subObjectGuid).Object is IFTLProjectVariablesObject)
            {
                ChildObjects[subObjectGuid] = -2;
            }
            else
            {
                ChildObjects.Add(subObjectGuid, nIndex);
            }
        }

        public void RemoveChild(IMetaObject moRemoved)
        {
            ChildObjects.Remove(moRemoved.ObjectGuid);
        }

        #endregion

    }
}
