// Stand-in for CODESYS: the native XML import service (reads an export file and adds or updates its objects under a node).
// File format: <project> holding <pou name="..." kind="function|functionblock|program"> and <gvl name="..."> elements,
// each with a <declaration> and (POUs) an <implementation> element holding ST text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.HostObjects;
using _3S.CoDeSys.POUObject;

namespace _3S.CoDeSys.ObjectCommands
{
    public enum NativeXmlImportResult
    {
        /// <summary>Objects were added or changed.</summary>
        Ok,
        /// <summary>Nothing new: every object exists as the file declares it.</summary>
        Canceled,
        /// <summary>Some objects were left out (by the filter, or a different object has their name).</summary>
        Skipped,
        /// <summary>The file could not be read or an object could not be added.</summary>
        Error
    }

    public interface INativeXmlImportService
    {
        NativeXmlImportResult Import(IPSNode targetNode, string[] files, Func<ISVObjectStreamEntry[], ISVObjectStreamEntry[]> filter, IProgressCallback progress);
    }

    public class ImportEntry : ISVObjectStreamEntry2
    {
        public ImportEntry(IObject obj, Guid parentGuid, string name, int childIndex)
        {
            Object = obj;
            ParentSVNodeGuid = parentGuid;
            Path = new[] { name };
            ChildIndex = childIndex;
        }

        public bool IsRoot => true;
        public IMetaObject MetaObject => null;
        public IObject Object { get; }
        public Guid ParentSVNodeGuid { get; }
        public string[] Path { get; }
        public int ChildIndex { get; }
        public string Name => Path[Path.Length - 1];
    }

    [SystemInterface("_3S.CoDeSys.ObjectCommands.INativeXmlImportService")]
    public class NativeXmlImportService : INativeXmlImportService
    {
        /// <summary>
        /// This stub never calls progress, whereas CODESYS reports the import's progress through
        /// it.
        /// </summary>
        public NativeXmlImportResult Import(IPSNode targetNode, string[] files, Func<ISVObjectStreamEntry[], ISVObjectStreamEntry[]> filter, IProgressCallback progress)
        {
            if (targetNode == null) throw new ArgumentNullException(nameof(targetNode));
            List<ImportEntry> entries;
            try
            {
                entries = (files ?? new string[0]).SelectMany(f => Read(f, targetNode.ObjectGuid)).ToList();
            }
            catch (Exception e) when (e is IOException || e is XmlException || e is UnauthorizedAccessException || e is FormatException)
            {
                return NativeXmlImportResult.Error;
            }

            var chosen = (filter?.Invoke(entries.ToArray<ISVObjectStreamEntry>()) ?? entries.ToArray<ISVObjectStreamEntry>()).OfType<ImportEntry>().ToList();
            int skipped = entries.Count(e => !chosen.Contains(e));
            bool changed = false;
            var om = ComponentManager.Singleton.InstanceFactory.GetSystemInstance<IObjectManager>();
            try
            {
                foreach (var entry in chosen)
                {
                    var existing = targetNode.GetNodes().FirstOrDefault(n => string.Equals(n.GetName(false), entry.Name, StringComparison.OrdinalIgnoreCase));
                    if (existing == null)
                    {
                        targetNode.AddNode(Guid.NewGuid(), entry.Object, entry.Name, -1);
                        changed = true;
                    }
                    else if (existing.ObjectType != entry.Object.GetType())
                    {
                        skipped++;
                    }
                    else if (!SameTexts(existing.GetObject(false), entry.Object))
                    {
                        var meta = om.GetObjectToModify(targetNode.ProjectHandle, existing.ObjectGuid);
                        CopyTexts(entry.Object, meta.Object);
                        om.SetObject(meta, true, null);
                        changed = true;
                    }
                }
            }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                return NativeXmlImportResult.Error;
            }
            return skipped > 0 ? NativeXmlImportResult.Skipped : changed ? NativeXmlImportResult.Ok : NativeXmlImportResult.Canceled;
        }

        private static IEnumerable<ImportEntry> Read(string file, Guid parentGuid)
        {
            var root = XDocument.Load(file).Root;
            if (root?.Name != "project") throw new FormatException("Not an export file: " + file);
            int index = 0;
            foreach (var element in root.Elements())
            {
                var name = (string)element.Attribute("name");
                if (!HostObject.IsIdentifier(name)) throw new FormatException("Invalid object name '" + name + "'");
                var declaration = (string)element.Element("declaration") ?? "";
                IObject obj;
                if (element.Name == "pou")
                    obj = new POUObject.POUObject(declaration, (string)element.Element("implementation") ?? "");
                else if (element.Name == "gvl")
                    obj = new GlobalVarListObject(declaration);
                else
                    throw new FormatException("Unknown element <" + element.Name + ">");
                yield return new ImportEntry(obj, parentGuid, name, index++);
            }
        }

        private static bool SameTexts(IObject a, IObject b)
        {
            return a is POUObject.POUObject pa && b is POUObject.POUObject pb
                ? pa.DeclarationText == pb.DeclarationText && pa.ImplementationText == pb.ImplementationText
                : (a as GlobalVarListObject)?.Declaration == (b as GlobalVarListObject)?.Declaration;
        }

        private static void CopyTexts(IObject from, IObject to)
        {
            if (from is POUObject.POUObject pf && to is POUObject.POUObject pt)
            {
                pt.DeclarationText = pf.DeclarationText;
                pt.ImplementationText = pf.ImplementationText;
            }
            else ((GlobalVarListObject)to).Declaration = ((GlobalVarListObject)from).Declaration;
        }
    }
}
