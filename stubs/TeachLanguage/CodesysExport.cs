// Replacement for the maker's CSharpWrapperZalleviaTeachLanguage: the CODESYS native XML export of the FTL types (getCODESYSString).
//
// XML format (agreed with the CODESYS stand-in's native XML import):
//   <project>
//     <pou name="..." kind="function|functionblock"><declaration>ST text</declaration><implementation>ST text</implementation></pou> ...
//     <gvl name="API_POU_LIST"><declaration>ST text</declaration></gvl>
//   </project>
// A FUNCTION becomes a function, a CLASS a function block (its members as VAR_INPUT, EXTENDS kept when the base is
// exported too; methods are not exported). The list declares API_POU_COUNT_, API_POU_NAMES_, API_POU_IMPLS_ and
// API_POU_CRCS_ (CRC-32 of each POU's declaration) in the order of the POUs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace CSharpWrapperZalleviaTeachLanguage.Checking
{
    internal static class CodesysExport
    {
        public const string GVL_NAME = "API_POU_LIST";

        public static string[] Create(FtlTree tree, Func<api, bool> exported)
        {
            var classes = tree.types.OfType<FtlClass>().Where(c => exported(c.source)).ToList();
            var classNames = new HashSet<string>(classes.Select(c => c.name), StringComparer.OrdinalIgnoreCase);
            // Enums of the exported sources have no CODESYS type; their values travel as DINT.
            var enumNames = new HashSet<string>(tree.types.OfType<FtlEnum>().Where(e => exported(e.source)).Select(e => e.name), StringComparer.OrdinalIgnoreCase);
            Func<FtlType, string> cds = null;
            cds = t => t is FtlArray a ? $"ARRAY[{a.lowerBound}..{a.upperBound}] OF {cds(a.type)}"
                : t is FtlMapTo m ? "REFERENCE TO " + cds(m.target)
                : enumNames.Contains(t.name) ? "DINT" : t.name;

            var pous = new List<Tuple<string, string, string>>();
            foreach (FtlFunction function in tree.functions.Where(f => exported(f.source)))
            {
                var sb = new StringBuilder("FUNCTION " + function.signature.name);
                if (function.signature.returnType != null)
                    sb.Append(" : ").Append(cds(function.signature.returnType));
                sb.Append("\r\n");
                foreach (var section in function.signature.parameters.GroupBy(p => p.section))
                    AppendSection(sb, section.Key, section, cds);
                pous.Add(Tuple.Create(function.signature.name, "function", sb.ToString()));
            }
            foreach (FtlClass cls in classes)
            {
                var sb = new StringBuilder("FUNCTION_BLOCK " + cls.name);
                if (cls.baseName != null && classNames.Contains(cls.baseName))
                    sb.Append(" EXTENDS ").Append(cls.baseName);
                sb.Append("\r\n");
                AppendSection(sb, "VAR_INPUT", cls.members, cds);
                pous.Add(Tuple.Create(cls.name, "functionblock", sb.ToString()));
            }

            string gvl = PouList(pous.Select(p => Tuple.Create(p.Item1, Crc32(p.Item3))).ToList());
            var xml = new XElement("project",
                pous.Select(p => new XElement("pou", new XAttribute("name", p.Item1), new XAttribute("kind", p.Item2),
                    new XElement("declaration", p.Item3),
                    new XElement("implementation", $"// Implementation of the FTL {(p.Item2 == "function" ? "function" : "class")} {p.Item1}\r\n"))),
                new XElement("gvl", new XAttribute("name", GVL_NAME), new XElement("declaration", gvl)));
            return pous.Select(p => p.Item3).Concat(new[] { gvl, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" + xml }).ToArray();
        }

        private static void AppendSection(StringBuilder sb, string section, IEnumerable<FtlParam> variables, Func<FtlType, string> cds)
        {
            if (!variables.Any()) return;
            sb.Append(section).Append("\r\n");
            foreach (FtlParam variable in variables)
                sb.Append('\t').Append(variable.name).Append(" : ").Append(cds(variable.type)).Append(";\r\n");
            sb.Append("END_VAR\r\n");
        }

        /// <summary>An empty list still declares one element each (ARRAY[0..-1] can't be declared) and a count of 0.</summary>
        private static string PouList(List<Tuple<string, uint>> pous)
        {
            int upper = Math.Max(0, pous.Count - 1);
            Func<Func<Tuple<string, uint>, string>, string, string> init = (item, empty) =>
                "[" + (pous.Count == 0 ? empty : string.Join(", ", pous.Select(item))) + "]";
            return "VAR_GLOBAL CONSTANT\r\n"
                   + $"\tAPI_POU_COUNT_ : UDINT := {pous.Count};\r\n"
                   + "END_VAR\r\nVAR_GLOBAL\r\n"
                   + $"\tAPI_POU_NAMES_ : ARRAY[0..{upper}] OF STRING(80) := {init(p => "'" + p.Item1 + "'", "''")};\r\n"
                   + $"\tAPI_POU_IMPLS_ : ARRAY[0..{upper}] OF PVOID := {init(p => "ADR(" + p.Item1 + ")", "0")};\r\n"
                   + $"\tAPI_POU_CRCS_ : ARRAY[0..{upper}] OF UDINT := {init(p => "16#" + p.Item2.ToString("X8"), "0")};\r\n"
                   + "END_VAR\r\n";
        }

        private static uint Crc32(string text)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(text))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }
}
