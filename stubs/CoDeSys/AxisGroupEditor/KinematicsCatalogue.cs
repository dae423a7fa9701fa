// Stand-in for CODESYS: the kinematic function blocks the SoftMotion libraries offer (a small catalogue as data).
using System;
using System.Collections.Generic;
using System.Linq;

namespace _3S.CoDeSys.AxisGroupEditor
{
    public sealed class KinematicFB : IKinematicFB
    {
        public KinematicFB(string qualifiedName, bool isPosition, bool isTool, string[] axisNames, params string[] parameters)
        {
            QualifiedName = qualifiedName;
            IsPositionKinematics = isPosition;
            IsToolKinematics = isTool;
            AxisNames = axisNames;
            Parameters = parameters;
        }

        public string QualifiedName { get; }
        public bool IsPositionKinematics { get; }
        public bool IsToolKinematics { get; }
        public string[] AxisNames { get; }
        /// <summary>Parameter names of the block; each starts with the value 0.</summary>
        public string[] Parameters { get; }

        public string GetQualifiedName(int nProjectHandle, Guid applicationGuid) => QualifiedName;

        public override string ToString() => QualifiedName;
    }

    public static class KinematicsCatalogue
    {
        private const string Trafo = "ZALLEVIA_ROBOTICS_TRAFO.";
        private const string SM = "SM3_Robotics.";

        public static readonly IReadOnlyList<KinematicFB> All = new[]
        {
            new KinematicFB(Trafo + "Kin_EXCH", true, false, new[] { "X", "Y" }, "dOffsetX", "dOffsetY"),
            new KinematicFB(Trafo + "Kin_EXCH_Z", true, false, new[] { "X", "Y", "Z" }, "dOffsetX", "dOffsetY", "dOffsetZ"),
            new KinematicFB(Trafo + "Kin_EXCT", true, false, new[] { "X", "Y", "Z" }, "dOffsetX", "dOffsetY", "dOffsetZ"),
            new KinematicFB(Trafo + "Kin_EXPT", true, false, new[] { "A1", "A2", "A3" }, "dArmLength", "dRodLength", "dBaseRadius", "dPlatformRadius"),
            new KinematicFB(SM + "Kin_Gantry3", true, false, new[] { "X", "Y", "Z" }, "dOffsetX", "dOffsetY", "dOffsetZ"),
            new KinematicFB(SM + "Kin_Scara3", false, false, new[] { "A1", "A2", "A3", "A4" }, "dArmLength1", "dArmLength2"),
            new KinematicFB(Trafo + "Kin_Tool", false, true, new string[0], "dToolLength"),
            new KinematicFB(Trafo + "Kin_CAxis_Tool", false, true, new[] { "C" }, "dToolLength"),
            new KinematicFB(Trafo + "Kin_Wrist2", false, true, new[] { "B", "C" }, "dWristOffset"),
            new KinematicFB(Trafo + "Kin_Wrist3", false, true, new[] { "A", "B", "C" }, "dWristOffset"),
        };

        public static KinematicFB Find(string fbName)
        {
            return string.IsNullOrEmpty(fbName) ? null
                : All.FirstOrDefault(k => string.Equals(k.QualifiedName, fbName, StringComparison.OrdinalIgnoreCase))
                  ?? All.Where(k => k.QualifiedName.EndsWith("." + fbName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }
    }
}
