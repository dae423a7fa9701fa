/*
 * Immutable validation message that exposes its values through IMessage. The constructor sets the
 * project handle, object guid, position, position offset, length, text and severity once, and the
 * get-only properties return them unchanged. The TypeGuid attribute gives the type a fixed
 * identity.
 */
using _3S.CoDeSys.Core.Messages;
using System;

namespace Zallevia.Robotics.Messages
{
    [_3S.CoDeSys.Core.Components.TypeGuid("{EE9DA7D8-43BA-4FAB-85F5-FBB4C98C18A4}")]
    public class FTLValidationMessage : IMessage
    {
        public int ProjectHandle { get; }

        public Guid ObjectGuid { get; }
        public long Position { get; }
        public short PositionOffset { get; }
        public short Length { get; }
        public string Text { get; }
        public Severity Severity { get; }

        public FTLValidationMessage(int projectHandle, Guid objectGuid, long position, short positionOffset, short length, string text, Severity severity)
        {
            ProjectHandle = projectHandle;
            ObjectGuid = objectGuid;
            Position = position;
            PositionOffset = positionOffset;
            Length = length;
            Text = text;
            Severity = severity;
        }
    }
}
