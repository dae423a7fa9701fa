/*
 * Supplies a message category labelled "HMI" with no icon, shared through one lazily created
 * instance.
 */
namespace Zallevia.Robotics.Messages
{
    using System.Drawing;

    using _3S.CoDeSys.Core.Components;
    using _3S.CoDeSys.Core.Messages;

    [TypeGuid("{3B8C74CA-FA4D-4AFC-8812-E24B1898E133}")]
    public class HMIMessageCategory : IMessageCategory
    {
        private static HMIMessageCategory instance;

        /// <summary>
        /// Built on first read, then the same object is returned.
        /// </summary>
        public static HMIMessageCategory Instance => instance ?? (instance = new HMIMessageCategory());

        public Icon Icon => null;

        public string Text => "HMI";
    }
}
