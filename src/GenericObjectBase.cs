/*
 * Provides default object behaviour for derived project objects, so a subclass only has to decide
 * which parents and child types it accepts. AcceptsParentObject, AcceptsChildObject and
 * CheckRelationships all go through the two abstract checks. GetPositionText reads its text back
 * through the object held in MetaObject.
 */
using System;
using _3S.CoDeSys.Core.Objects;

namespace Zallevia.Robotics
{
    public abstract class GenericObjectBase : GenericObject2, IObject2
    {
        #region ifelse prevention

        /// <summary>
        /// This is a get-only property, so it can only be set in the constructor; a subclass must
        /// override it to change it.
        /// </summary>
        public virtual bool CanRename { get; }

        protected GenericObjectBase()
        {
            CanRename = true;
        }

        public virtual IEmbeddedObject[] EmbeddedObjects => null;

        public virtual Guid Namespace => Common.GUID_POU_NAMESPACE;

        public virtual IMetaObject MetaObject { get; set; }

        public virtual IUniqueIdGenerator UniqueIdGenerator => null;

        public virtual bool AcceptsChildObject(Type childObjectType)
        {
            return IsValidChild(childObjectType);
        }

        public virtual bool AcceptsParentObject(IObject parentObject)
        {
            return IsValidParent(parentObject);
        }

        /// <summary>
        /// Returning false means objects of this kind can never sit at the root of a project.
        /// </summary>
        public virtual bool AcceptsTopLevel(int projectHandle)
        {
            return false;
        }

        public virtual bool CheckName(string stName)
        {
            return true;
        }

        /// <summary>
        /// The result is -1 when the parent is rejected, 0 when everything is accepted, and
        /// otherwise the one-based index of the first rejected child. For example, children of
        /// types [accepted, rejected, rejected] give 2. The parent is checked before any child.
        /// </summary>
        public virtual int CheckRelationships(IObject parentObject, IObject[] childObjects)
        {
            if (!IsValidParent(parentObject))
            {
                return -1;
            }

            for (int i = 0; i < childObjects.Length; i++)
            {
                if (!IsValidChild(childObjects[i].GetType()))
                {
                    return i + 1;
                }
            }

            return 0;
        }

        public virtual string GetContentString(ref long nPosition, ref int nLength, bool bWord)
        {
            // A negative position is shown as its magnitude, so -12 and 12 give the same text.
            return Resources.Resources.Error_FTLValidator_Line + " " + Math.Abs(nPosition).ToString();
        }

        public virtual string GetPositionText(long line)
        {
            string text = string.Empty;
            int nLength = 0;
            try
            {
                // If MetaObject or its Object is null, text becomes null rather than staying
                // empty.
                text = MetaObject?.Object?.GetContentString(ref line, ref nLength, false);
            }
            catch (Exception)
            {
            }
            // An exception from GetContentString is swallowed, and the empty string set before the
            // call is returned instead.
            return text;
        }

        public virtual void HandleRenamed()
        {
        }

        protected abstract bool IsValidParent(IObject parentObject);
        protected abstract bool IsValidChild(Type childObjectType);

        #endregion
    }
}
