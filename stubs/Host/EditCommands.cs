// Stand-in for CODESYS (the host program): the standard Cut, Copy and Paste commands, on the object selected in the project tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using _3S.CoDeSys.Core.Commands;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;

namespace CoDeSysHost
{
    /// <summary>
    /// The plainest cut, copy and paste of the selected object with its sub-objects: Copy keeps a copy, Cut keeps it and
    /// removes the object, Paste adds a copy below the selected node through the object manager (its adding checks run).
    /// A copy is a new instance whose stored members are taken over as their duplication says.
    /// </summary>
    public abstract class EditCommand : IStandardCommand2
    {
        protected readonly HostSession Session;

        protected EditCommand(HostSession session, string name)
        {
            Session = session;
            Name = name;
        }

        public Guid Category => Guid.Empty;
        public string Name { get; }
        public string Description => Name;
        public string ToolTipText => Name;
        public Icon SmallIcon => null;
        public Icon LargeIcon => null;
        public abstract bool Enabled { get; }
        public string[] BatchCommand => new[] { Name.ToLowerInvariant() };
        public void AddedToUI() { }
        public void RemovedFromUI() { }
        public abstract void ExecuteBatch(string[] arguments);
        public bool IsVisible(bool bContextMenu) => true;
        public string[] CreateBatchArguments() => new string[0];
        public string[] CreateBatchArguments(bool bInvokedByContextMenu) => new string[0];

        private protected Clip Kept
        {
            get => Session.Clipboard;
            set => Session.Clipboard = value;
        }

        private protected Clip Take(Guid objectGuid) => new Clip
        {
            Name = Session.NameOf(objectGuid), Object = Copy(Session.ObjectOf(objectGuid)), Children = Session.Children(objectGuid).Select(Take).ToList()
        };

        protected static IObject Copy(IObject obj) => (IObject)Duplicate(obj);

        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// A new instance of the value's type (its constructor runs) takes over each stored ([DefaultSerialization]) member
        /// as its duplication says: Deep a copy of the value, New the new instance's own value, otherwise the same value.
        /// </summary>
        private static object Duplicate(object value)
        {
            var copy = Activator.CreateInstance(value.GetType(), true);
            foreach (var member in StoredMembers(value.GetType()))
            {
                var method = ((DefaultDuplicationAttribute)Attribute.GetCustomAttribute(member, typeof(DefaultDuplicationAttribute)))?.Method;
                if (method == DuplicationMethod.New) continue;
                var property = member as PropertyInfo;
                var field = member as FieldInfo ?? member.DeclaringType.GetField("<" + member.Name + ">k__BackingField", Members);
                var stored = property != null ? property.GetValue(value) : field.GetValue(value);
                if (method == DuplicationMethod.Deep || method == DuplicationMethod.DeepCopyAllValues) stored = DeepCopy(stored);
                if (property?.CanWrite == true) property.SetValue(copy, stored);
                else field?.SetValue(copy, stored);
            }
            return copy;
        }

        /// <summary>The [DefaultSerialization] members of the type and its base types.</summary>
        private static IEnumerable<MemberInfo> StoredMembers(Type type)
        {
            for (; type != null; type = type.BaseType)
            {
                foreach (var member in type.GetMembers(Members).Where(m => Attribute.IsDefined(m, typeof(DefaultSerializationAttribute)))) yield return member;
            }
        }

        /// <summary>A copy of a stored value: lists and dictionaries with copied items, objects with stored members duplicated, others member-wise.</summary>
        private static object DeepCopy(object value)
        {
            switch (value)
            {
                case null:
                case string _:
                case ValueType _:
                    return value;
                case IDictionary dictionary:
                    var dictionaryCopy = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry entry in dictionary) dictionaryCopy.Add(DeepCopy(entry.Key), DeepCopy(entry.Value));
                    return dictionaryCopy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) listCopy.Add(DeepCopy(item));
                    return listCopy;
            }
            if (StoredMembers(value.GetType()).Any()) return Duplicate(value);
            return typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(value, null);
        }
    }

    /// <summary>What Cut or Copy keeps: a name, a copy of the object and the same of its sub-objects.</summary>
    internal sealed class Clip
    {
        public string Name;
        public IObject Object;
        public List<Clip> Children;
    }

    [TypeGuid("{586FB001-60CA-4dd1-A2F9-F9319EE13C95}")]
    public sealed class CutCommand : EditCommand
    {
        public CutCommand(HostSession session) : base(session, "Cut") { }
        public override bool Enabled => Session.SelectedGuid != Guid.Empty;
        public override void ExecuteBatch(string[] arguments)
        {
            var clip = Take(Session.SelectedGuid);
            Session.Remove(Session.SelectedGuid);
            Kept = clip;
        }
    }

    [TypeGuid("{E76B8E0B-9247-41e7-93D5-80FE36AF9449}")]
    public sealed class CopyCommand : EditCommand
    {
        public CopyCommand(HostSession session) : base(session, "Copy") { }
        public override bool Enabled => Session.SelectedGuid != Guid.Empty;
        public override void ExecuteBatch(string[] arguments) => Kept = Take(Session.SelectedGuid);
    }

    [TypeGuid("{73A7678B-2707-44f6-963B-8A4B3C05A331}")]
    public sealed class PasteCommand : EditCommand
    {
        public PasteCommand(HostSession session) : base(session, "Paste") { }
        public override bool Enabled => Kept != null && Session.SelectedGuid != Guid.Empty;
        /// <summary>A refused sub-object takes back what this paste added.</summary>
        public override void ExecuteBatch(string[] arguments)
        {
            var top = Guid.Empty;
            try
            {
                Paste(Kept, Session.SelectedGuid, ref top);
            }
            catch (Exception)
            {
                if (top != Guid.Empty) Session.Remove(top);
                throw;
            }
        }

        private void Paste(Clip clip, Guid parentGuid, ref Guid top)
        {
            var guid = Session.ObjectManager.AddObject(Session.ProjectHandle, parentGuid, Guid.NewGuid(), Copy(clip.Object), clip.Name);
            if (top == Guid.Empty) top = guid;
            foreach (var child in clip.Children) Paste(child, guid, ref top);
        }
    }
}
