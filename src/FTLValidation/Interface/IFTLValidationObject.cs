/*
 * An object that can be validated: it has a default name, a text variable-declaration interface
 * and a settable list of validation messages.
 */
using System.Collections.Generic;
using _3S.CoDeSys.Core.Messages;
using _3S.CoDeSys.VarDeclObject;

namespace Zallevia.Robotics.FTLValidation.Interface
{
    public interface IFTLValidationObject
    {
        string DefaultName { get; }
        ITextVarDeclObject Interface { get; }
        List<IMessage> FTLValidationMessages { get; set; }
    }
}
