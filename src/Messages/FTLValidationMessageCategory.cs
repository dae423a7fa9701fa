/*
 * Message category for validation messages, created once on first access through Instance with the
 * category text and an icon from the resources. Messages in this category are deleted when the
 * primary project switches.
 */
using _3S.CoDeSys.Core.Messages;
using Zallevia.Robotics.Resources;
using System.Drawing;

namespace Zallevia.Robotics.Messages
{
    [_3S.CoDeSys.Core.Components.TypeGuid("{6E1F19D9-004A-4672-B6D4-5E25C4A96111}")]
    public class FTLValidationMessageCategory : IMessageCategory2
    {
        private static FTLValidationMessageCategory _instance;
        public static FTLValidationMessageCategory Instance { get => _instance ?? (_instance = new FTLValidationMessageCategory(Common.FTL_VALIDATION_MESSAGE_CATEGORY, Resources.Resources.ftl_variables)); }

        /// <summary>
        /// Private, so Instance is the only way to obtain the category.
        /// </summary>
        private FTLValidationMessageCategory(string text, Icon icon)
        {
            Text = text;
            Icon = icon;
            DeleteOnPrimaryProjectSwitch = true;
        }

        public string Text { get; }

        public Icon Icon { get; }

        public bool DeleteOnPrimaryProjectSwitch { get; }
    }
}
