/*
 * Message that is not tied to any project location: it reports handle -1, an empty object guid,
 * and zero position, offset and length, and carries only severity and text. PostMessage stores one
 * under the HMI category, and Clear removes every message of that category.
 */
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Messages;
using Zallevia.Robotics.Resources;
using System;

namespace Zallevia.Robotics.Messages
{
    [_3S.CoDeSys.Core.Components.TypeGuid("{9D20AC00-AFE6-49E6-B0C5-23EC9A26D9D6}")]
    public class HMIMessage : IMessage
    {
        string _text;
        Severity _severity;
        public HMIMessage(Severity severity, string text)
        {
            _severity = severity;
            _text = text;
        }

        public short Length => 0;

        public Guid ObjectGuid => Guid.Empty;

        public long Position => 0;

        public short PositionOffset => 0;

        public int ProjectHandle => -1;

        public Severity Severity => _severity;

        public string Text => _text;

        public static void PostMessage(Severity severity, string text)
        {
            SystemInstances.MessageStorage.AddMessage(HMIMessageCategory.Instance, new HMIMessage(severity, text));
        }

        public static void Clear()
        {
            SystemInstances.MessageStorage.ClearMessages(HMIMessageCategory.Instance);
        }
    }
}
