// Stand-in for CODESYS: visualizations, the visualization manager (view settings, users and groups), remote target and web visu, styles.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.VisualElem;

namespace _3S.CoDeSys.VisualObject
{
    public enum VisualClientSizeMode
    {
        None,
        UseAllVisualizations,
        TargetVisuSize,
        Specified
    }

    public enum TimeUnit
    {
        Second,
        Minute,
        Hour
    }

    public interface IVisualObject : IObject
    {
        IList<IVisualElem> VisualElemList { get; }
    }

    public interface IVisualObject3 : IVisualObject
    {
        Guid UniqueId { get; }
    }

    public interface IVisualViewSettings
    {
        string StartVisu { get; set; }
        bool BestFit { get; set; }
        VisualClientSizeMode ClientSizeMode { get; set; }
    }

    public interface IVisualManagerViewSettings : IVisualViewSettings
    {
    }

    public interface IVisualManagerViewSettings5 : IVisualManagerViewSettings
    {
        string VisualizationStyle { get; set; }
    }

    public interface IVisuUser
    {
        string Name { get; }
        string FullName { get; }
        string GroupName { get; }
    }

    public interface IVisuGroup
    {
        string Name { get; }
        int GroupNameIndex { get; set; }
        void AddMember(IVisuUser user);
    }

    public interface IVisuGroups
    {
        IVisuGroup Create(string stName, bool bAdministrator, int nLogoutTime, TimeUnit logoutTimeUnit, bool bLogoutOnInactivity, string stDescription);
        void AddGroupToObject(IVisuGroup group, int nIndex, IVisuUserManagement userManagement);
        /// <summary>Adds the group name to the global text list of the visualizations and returns its index there.</summary>
        int AddGroupNameToGlobalTextList(Guid visuManagerObjectGuid, string stGroupName);
    }

    public interface IVisuUsers
    {
        IVisuUser Create(string stName, string stFullName, string stPassword, string stGroupName, string stDescription, bool predefined, bool active);
        void AddUserToObject(IVisuUser user, int nIndex, IVisuUserManagement userManagement);
    }

    public interface IVisuUserManagement
    {
        IVisuGroups GetGroups();
        IVisuUsers GetUser();
    }

    public interface IVisualManagerObject : IObject
    {
        IVisualManagerViewSettings ViewSettings { get; }
    }

    public interface IVisualManagerObject5 : IVisualManagerObject
    {
        IVisuUserManagement CreateVisuUserManagement();
    }

    public interface IRemoteTargetVisualizationObject : IObject
    {
        IVisualViewSettings ViewSettings { get; }
    }

    public interface IWebVisualizationViewSettings : IVisualViewSettings
    {
        string HtmFileName { get; set; }
        int UpdateRate { get; set; }
        int CommBufferSize { get; set; }
        Size ClientSize { get; set; }
    }

    public interface IWebVisualizationObject : IObject
    {
        IWebVisualizationViewSettings ViewSettings { get; }
    }

    public interface IVisualStyle
    {
        string DisplayNameToStore { get; }
    }

    public interface IStyleListHelper
    {
        IEnumerable<IVisualStyle> GetAllAvailableStyles(object context, bool bIncludeDefault);
    }

    public interface IVisualProjectSettings
    {
        bool UsePropertyHandling { get; set; }
    }
}
