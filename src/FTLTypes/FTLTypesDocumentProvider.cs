/*
 * Supplies the text editor with an FTL types object's document by returning the text document held
 * in its declaration interface; other objects, or ones with no interface, are rejected.
 */
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.IECTextEditor;
using _3S.CoDeSys.TextDocument;
using Zallevia.Robotics.FTLTypes.Interface;

namespace Zallevia.Robotics.FTLTypes
{
    internal class FTLTypesDocumentProvider : ITextDocumentProvider
    {
        #region Methods

        #region Methods of the interface ITextDocumentProvider

        public ITextDocument GetTextDocument(IObject obj)
        {
            // Both the type match and the non-null interface are required; otherwise an
            // ArgumentException naming the default object name is thrown instead of returning
            // null.
            if (obj is IFTLTypes ftlTypesObj && ftlTypesObj.Interface != null)
                return ftlTypesObj.Interface.TextDocument;
            throw new System.ArgumentException(Resources.Resources.Error_FailedToCreateObject_Message + ": '" + 
                                               FTLTypesObject.DefaultName + "'");
        }

        #endregion Methods of the interface ITextDocumentProvider

        #endregion Methods
    }
}
