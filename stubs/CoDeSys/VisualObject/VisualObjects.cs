// Stand-in for CODESYS: the visualization objects, their factories, user management, style list and visualization project settings.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.HostObjects;
using _3S.CoDeSys.VisualElem;

namespace _3S.CoDeSys.VisualObject
{
    public class VisualViewSettings : IVisualManagerViewSettings5, IWebVisualizationViewSettings
    {
        public string StartVisu { get; set; } = "";
        public bool BestFit { get; set; } = true;
        public VisualClientSizeMode ClientSizeMode { get; set; } = VisualClientSizeMode.UseAllVisualizations;
        public string VisualizationStyle { get; set; } = "";
        public string HtmFileName { get; set; } = "webvisu";
        public int UpdateRate { get; set; } = 200;
        public int CommBufferSize { get; set; } = 50000;
        public Size ClientSize { get; set; }
    }

    public class Visualization : HostObject, IVisualObject3
    {
        [DefaultSerialization("Elements")]
        public IList<IVisualElem> VisualElemList { get; } = new List<IVisualElem>();
        [DefaultSerialization("UniqueId")]
        public Guid UniqueId { get; } = Guid.NewGuid();
        public override bool AcceptsParentObject(IObject parentObject) => parentObject is IApplicationObject || parentObject is IFolderObject;
        public override bool CheckName(string stName) => IsIdentifier(stName);
    }

    public class VisuUser : IVisuUser
    {
        public string Name { get; set; }
        public string FullName { get; set; }
        public string Password { get; set; }
        public string GroupName { get; set; }
        public string Description { get; set; }
        public bool Predefined { get; set; }
        public bool Active { get; set; }
    }

    public class VisuGroup : IVisuGroup
    {
        public string Name { get; set; }
        public bool Administrator { get; set; }
        public int LogoutTime { get; set; }
        public TimeUnit LogoutTimeUnit { get; set; }
        public bool LogoutOnInactivity { get; set; }
        public string Description { get; set; }
        public int GroupNameIndex { get; set; } = -1;
        public List<IVisuUser> Members { get; } = new List<IVisuUser>();
        public void AddMember(IVisuUser user)
        {
            if (user != null && !Members.Contains(user)) Members.Add(user);
        }
    }

    public class VisuUserManagement : IVisuUserManagement, IVisuGroups, IVisuUsers
    {
        public List<IVisuGroup> Groups { get; } = new List<IVisuGroup>();
        public List<IVisuUser> Users { get; } = new List<IVisuUser>();
        /// <summary>The texts of the global text list that the groups' names were added to.</summary>
        public List<string> GlobalTextList { get; } = new List<string>();

        public IVisuGroups GetGroups() => this;
        public IVisuUsers GetUser() => this;

        public IVisuGroup Create(string stName, bool bAdministrator, int nLogoutTime, TimeUnit logoutTimeUnit, bool bLogoutOnInactivity, string stDescription)
        {
            if (string.IsNullOrWhiteSpace(stName)) throw new ArgumentException("Empty group name");
            return new VisuGroup { Name = stName, Administrator = bAdministrator, LogoutTime = nLogoutTime, LogoutTimeUnit = logoutTimeUnit, LogoutOnInactivity = bLogoutOnInactivity, Description = stDescription };
        }

        public void AddGroupToObject(IVisuGroup group, int nIndex, IVisuUserManagement userManagement)
        {
            var target = (VisuUserManagement)userManagement;
            if (target.Groups.Any(g => g.Name == group.Name)) throw new ArgumentException("Group exists: " + group.Name);
            Insert(target.Groups, group, nIndex);
        }

        public int AddGroupNameToGlobalTextList(Guid visuManagerObjectGuid, string stGroupName)
        {
            var i = GlobalTextList.IndexOf(stGroupName);
            if (i >= 0) return i;
            GlobalTextList.Add(stGroupName);
            return GlobalTextList.Count - 1;
        }

        public IVisuUser Create(string stName, string stFullName, string stPassword, string stGroupName, string stDescription, bool predefined, bool active)
        {
            if (string.IsNullOrWhiteSpace(stName)) throw new ArgumentException("Empty user name");
            return new VisuUser { Name = stName, FullName = stFullName, Password = stPassword, GroupName = stGroupName, Description = stDescription, Predefined = predefined, Active = active };
        }

        public void AddUserToObject(IVisuUser user, int nIndex, IVisuUserManagement userManagement)
        {
            var target = (VisuUserManagement)userManagement;
            if (target.Users.Any(u => u.Name == user.Name)) throw new ArgumentException("User exists: " + user.Name);
            Insert(target.Users, user, nIndex);
        }

        private static void Insert<T>(List<T> list, T item, int index)
        {
            if (index >= 0 && index < list.Count) list.Insert(index, item); else list.Add(item);
        }
    }

    public class VisualManagerObject : HostObject, IVisualManagerObject5
    {
        [DefaultSerialization("ViewSettings")]
        private readonly VisualViewSettings _settings = new VisualViewSettings();
        [DefaultSerialization("UserManagement")]
        private VisuUserManagement _userManagement;

        public IVisualManagerViewSettings ViewSettings => _settings;
        public VisuUserManagement UserManagement => _userManagement;

        /// <summary>The user management of this manager, created on first use.</summary>
        public IVisuUserManagement CreateVisuUserManagement() => _userManagement ?? (_userManagement = new VisuUserManagement());

        public override bool AcceptsParentObject(IObject parentObject) => parentObject is IApplicationObject;
        public override bool AcceptsChildObject(Type childObjectType) =>
            typeof(IRemoteTargetVisualizationObject).IsAssignableFrom(childObjectType) || typeof(IWebVisualizationObject).IsAssignableFrom(childObjectType);
    }

    public class RemoteTargetVisualization : HostObject, IRemoteTargetVisualizationObject
    {
        [DefaultSerialization("ViewSettings")]
        private readonly VisualViewSettings _settings = new VisualViewSettings();
        public IVisualViewSettings ViewSettings => _settings;
        public override bool AcceptsParentObject(IObject parentObject) => parentObject is IVisualManagerObject;
    }

    public class WebVisualization : HostObject, IWebVisualizationObject
    {
        [DefaultSerialization("ViewSettings")]
        private readonly VisualViewSettings _settings = new VisualViewSettings();
        public IWebVisualizationViewSettings ViewSettings => _settings;
        public override bool AcceptsParentObject(IObject parentObject) => parentObject is IVisualManagerObject;
    }

    [TypeGuid("{03E744DB-FA4E-4651-A932-0696D74D306E}")]
    public class VisualManagerObjectFactory : HostObjectFactory<VisualManagerObject>
    {
        public VisualManagerObjectFactory() : base("Visualization Manager", "Manages the visualizations of an application") { }
    }

    [TypeGuid("{C351E8A2-C063-47de-A429-EE0BED555955}")]
    public class VisualObjectFactory : HostObjectFactory<Visualization>
    {
        public VisualObjectFactory() : base("Visualization", "A visualization") { }
    }

    [TypeGuid("{DDD3A0BA-9CE0-4d7f-AEAF-9ED787831D07}")]
    public class RemoteTargetVisualizationFactory : HostObjectFactory<RemoteTargetVisualization>
    {
        public RemoteTargetVisualizationFactory() : base("TargetVisu", "Shows the visualizations on the target's display") { }
    }

    [TypeGuid("{00C1D27B-9568-43bd-A700-F52CA5155D5F}")]
    public class WebVisualizationFactory : HostObjectFactory<WebVisualization>
    {
        public WebVisualizationFactory() : base("WebVisu", "Shows the visualizations in a web browser") { }
    }

    public class VisualStyle : IVisualStyle
    {
        public VisualStyle(string displayNameToStore) { DisplayNameToStore = displayNameToStore; }
        public string DisplayNameToStore { get; }
        public override string ToString() => DisplayNameToStore;
    }

    [TypeGuid("{8C1E3F52-6A57-4E1B-9D0C-52E1F0B6A2C4}")]
    public class StyleListHelper : IStyleListHelper
    {
        /// <summary>The visualization styles installed on this machine, oldest first.</summary>
        public static readonly List<IVisualStyle> Installed = new List<IVisualStyle>
        {
            new VisualStyle("Default Style, 3.5.17.0 (System)"),
            new VisualStyle("Zallevia Design Theme, 3.5.15.0 (Zallevia)"),
            new VisualStyle("Zallevia Design Theme, 3.5.16.0 (Zallevia)"),
        };

        public IEnumerable<IVisualStyle> GetAllAvailableStyles(object context, bool bIncludeDefault)
        {
            return Installed.Where(s => bIncludeDefault || !s.DisplayNameToStore.StartsWith("Default Style")).ToList();
        }
    }

    /// <summary>The visualization settings of the project (one set for the session of the stand-in).</summary>
    [TypeGuid("{0F4B8E5D-2C61-4B7A-A3E9-7D5C1B2A9E36}")]
    public class VisualProjectSettings : IVisualProjectSettings
    {
        private static bool _usePropertyHandling;
        public bool UsePropertyHandling { get => _usePropertyHandling; set => _usePropertyHandling = value; }
    }
}
