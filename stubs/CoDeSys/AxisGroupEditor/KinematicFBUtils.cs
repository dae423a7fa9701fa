// Stand-in for CODESYS: lookup of the kinematic function blocks that implement the kinematics interface.
using System;
using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.Core.Components;

namespace _3S.CoDeSys.AxisGroupEditor
{
    [TypeGuid("{B6C2E0F1-4D3A-4E7B-8A19-6F2D5C3B1E08}")]
    public class KinematicFBUtils : IKinematicFBUtils
    {
        public string KinematicInterfaceName => "IKinematics";

        /// <summary>The catalogue is data, so the signatures are always complete.</summary>
        public bool EnforcePrecompileComplete() => true;

        public IEnumerable<IKinematicFB> LookupKinematics(int nProjectHandle, Guid applicationGuid, string stInterfaceName)
        {
            return stInterfaceName == KinematicInterfaceName ? KinematicsCatalogue.All.Cast<IKinematicFB>().ToList() : new List<IKinematicFB>();
        }
    }
}
