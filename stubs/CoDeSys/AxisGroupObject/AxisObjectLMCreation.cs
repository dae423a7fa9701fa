// Stand-in for CODESYS: the language model of an axis group (GVL "AxisGroupGVL_ag<instance>" with the axis group and kinematic instances) and its implicit calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;

namespace _3S.CoDeSys.AxisGroupObject
{
    [TypeGuid("{C28F33B2-FFFC-4069-9796-1F1F6CF5A7D6}")]
    public class AxisObjectLMCreation : IAxisObjectLMCreation2
    {
        public const string GvlPrefix = "AxisGroupGVL_ag";
        private static readonly Dictionary<string, string[]> Calls = new Dictionary<string, string[]>();

        /// <summary>Implicit code of axis groups is created only once it has been switched on (for the session).</summary>
        public static bool ImplicitCodeEnabled { get; private set; }

        /// <summary>The implicit calls per axis group instance, as "task: call" lines.</summary>
        public static IReadOnlyDictionary<string, string[]> ImplicitCalls => Calls;

        public void EnableAxisGroupImplicitCodeCreation()
        {
            ImplicitCodeEnabled = true;
        }

        public string CreateAxisGroupLM(IAxisGroupObject axisGroup)
        {
            if (axisGroup == null) throw new ArgumentNullException(nameof(axisGroup));
            var name = axisGroup.FBInstanceName;
            var meta = (axisGroup as IObject)?.MetaObject;
            var sb = new StringBuilder();
            sb.AppendLine("{attribute 'qualified_only'}");
            sb.AppendLine("VAR_GLOBAL");
            sb.AppendLine("\t" + name + " : SM3_Robotics.AXIS_GROUP_REF_SM3;");
            AppendKinematic(sb, name + "_Kin", axisGroup.MainKinematics);
            AppendKinematic(sb, name + "_Tool", axisGroup.ToolKinematics);
            sb.Append("END_VAR");
            return "<language-model-list><language-model object-guid=\"" + (meta?.ObjectGuid ?? Guid.Empty).ToString("B") + "\">"
                   + "<global-variable-list name=\"" + SecurityElement.Escape(GvlPrefix + name) + "\"><declaration>"
                   + SecurityElement.Escape(sb.ToString()) + "</declaration></global-variable-list>"
                   + "</language-model></language-model-list>";
        }

        private static void AppendKinematic(StringBuilder sb, string instance, IKinematicsConfig config)
        {
            if (config == null || string.IsNullOrEmpty(config.FBName)) return;
            var init = string.Join(", ", config.ParameterValues.Where(p => !string.IsNullOrEmpty(p.Value)).Select(p => p.Name + " := " + p.Value));
            sb.Append("\t" + instance + " : " + config.FBName + (init.Length > 0 ? " := (" + init + ")" : "") + ";");
            if (config.AxisMapping.Count > 0) sb.Append(" // axes: " + string.Join(", ", config.AxisMapping.Select(a => a.Length == 0 ? "?" : a)));
            sb.AppendLine();
        }

        public void CreateImplicitCalls(IAxisGroupObject axisGroup)
        {
            if (!ImplicitCodeEnabled || axisGroup == null) return;
            var name = axisGroup.FBInstanceName;
            var planningTask = axisGroup.Tasks?.PlanningTaskName;
            var calls = new List<string>();
            if (!string.IsNullOrEmpty(planningTask)) calls.Add(planningTask + ": SMC_GroupPlanning(" + GvlPrefix + name + "." + name + ")");
            if (axisGroup.MainKinematics != null) calls.Add("bus task: SMC_GroupBusInterface(" + GvlPrefix + name + "." + name + ")");
            Calls[name] = calls.ToArray();
        }
    }
}
