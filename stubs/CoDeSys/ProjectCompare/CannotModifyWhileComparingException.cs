// Stand-in for CODESYS: raised when an object is to be modified while its project is shown in a project comparison.
using System;

namespace _3S.CoDeSys.ProjectCompare
{
    public class CannotModifyWhileComparingException : InvalidOperationException
    {
        public CannotModifyWhileComparingException(Guid objectGuid)
            : base("The object " + objectGuid.ToString("B") + " cannot be modified while its project is being compared.")
        {
            ObjectGuid = objectGuid;
        }

        public Guid ObjectGuid { get; }
    }
}
