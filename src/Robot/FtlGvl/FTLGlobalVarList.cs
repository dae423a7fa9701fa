/*
 * Defines a project object that holds one global variable list of FTL declarations under a robot
 * container, plus its editor factory, text document provider and a unique id generator. When the
 * language model is built, the declaration text is parsed and passed through the inherited
 * declaration visitor. That visitor's valid names drive a second generated list of VAR_INFO
 * entries, and its invalid entries become validation warnings. A third warning list is added only
 * when messages are pending and message storage exists. The document provider and editor factory
 * both work on the object's Interface text document.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.LanguageModel.Nodes;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.ObjectManagerUtilities;
using _3S.CoDeSys.Engine;

using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.VarDeclObject;
using _3S.CoDeSys.VisualObject;
using _3S.CoDeSys.TextDocument;
using _3S.CoDeSys.Online;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.IECTextEditor;
using _3S.CoDeSys.Utilities;
using _3S.CoDeSys.Core.Views;
using Zallevia.Robotics.Helper;
using Zallevia.Robotics.Messages;
using Zallevia.Robotics.FTLValidation;
using Zallevia.Robotics.FTLValidation.Interface;
using CSharpWrapperZalleviaTeachLanguage;

namespace Zallevia.Robotics.Robot.FtlGvl
{
  [TypeGuid("2EFDCFB5-4B2A-4385-8D87-20CE60F0903C")]
  [StorageVersion("1.2.0.0")]
  public class FTLGlobalVarList : GenericValidationObjectBase, IFTLGlobalVarList, IFTLValidationVariables
  {
    #region Default definition

    /// <summary>
    /// Fallback name used when the object has no name, and also the name shown by the editor
    /// factory and in the document provider's error message.
    /// </summary>
    public static string DefaultName = "FTLGvl";

    #endregion

    #region Fields and Properties

    /// <summary>
    /// Default declaration text; the qualified-only attribute means the variables must be
    /// referenced through the list name.
    /// </summary>
    private static readonly string GvlDefaultInterface =
      "{attribute '" + CompileAttributes.ATTRIBUTE_QUALIFIED_ONLY + "'}\r\n" +
      "VAR_GLOBAL\r\n" +
      "END_VAR";

    /// <summary>
    /// Created on first access of UniqueIdGenerator and reused afterwards.
    /// </summary>
    private LocalUniqueIdGenerator _localUniqueIdGenerator;

    /// <summary>
    /// Guid.Empty marks "not looked up yet"; the PlcDeviceObjectGuid getter fills it on demand.
    /// </summary>
    private Guid _plcDeviceObjectGuid = Guid.Empty;

    /// <summary>
    /// The list of invalid variable names inside the object.
    /// </summary>
    public List<string> InvalidVariableNames { get; set; }

    /// <summary>
    /// The FTL parsed tree of the object.
    /// </summary>
    public FtlTree ValidFTLVariables { get; set; }

    /// <summary>
    /// The count of valid declared variables inside this global var list.
    /// </summary>
    public int VariablesCount
    {
      get
      {
        // Counts the names the declaration visitor accepted, so the value depends on the last
        // visit run in GetStructuredLanguageModel.
        return RobotVariableDeclarationVisitor.ValidVariableNames.Count;
      }
    }

    private Guid PlcDeviceObjectGuid
    {
      get
      {
        // The device node is looked up once and cached; if the lookup yields Guid.Empty, it is
        // repeated on the next access.
        if (_plcDeviceObjectGuid == Guid.Empty)
        {
          _plcDeviceObjectGuid = CoDeSysHelper.GetPlcDeviceNode(MetaObject.ProjectHandle, MetaObject.ObjectGuid).ObjectGuid;
        }

        return _plcDeviceObjectGuid;
      }
    }

    #endregion

    #region Constructor

    public FTLGlobalVarList()
    {
      // If creating the declaration object throws NullReferenceException, the remaining
      // assignments in this block are skipped.
      try
      {
        Interface = APEnvironment.CreateVarDeclObject;
        Interface.TextDocument.Text = GvlDefaultInterface;

        InvalidVariableNames = new List<string>();
        ValidFTLVariables = new FtlTree();

        // Each new instance gets its own GUID for the generated var-info list.
        VarInfoGuid = Guid.NewGuid();
      }
      catch (NullReferenceException)
      {
        // cannot create interface
      }
    }

    #endregion

    #region Single instance object related

    /// <summary>
    /// Renaming is refused; the object keeps its name.
    /// </summary>
    public override bool CanRename
    {
      get
      {
        return false;
      }
    }

    protected override bool IsValidParent(_3S.CoDeSys.Core.Objects.IObject parentObject)
    {
      return _IsValidParent(parentObject);
    }

    /// <summary>
    /// No child object type is accepted.
    /// </summary>
    protected override bool IsValidChild(System.Type childObjectType)
    {
      return false;
    }

    private static bool _IsValidParent(_3S.CoDeSys.Core.Objects.IObject parentObject)
    {
      return parentObject is IRobotContainerObject;
    }

    public override bool AcceptsParentObject(_3S.CoDeSys.Core.Objects.IObject parentObject)
    {
      return AcceptsParent(parentObject);
    }

    /// <summary>
    /// Accepts a parent only if it is a robot container that has no IFTLGlobalVarList child yet.
    /// For example, a container already holding one list gives a count of 1, so the result is
    /// false, which keeps the list to one per container.
    /// </summary>
    public static bool AcceptsParent(_3S.CoDeSys.Core.Objects.IObject parentObject)
    {
      if (!_IsValidParent(parentObject))
      {
        return false;
      }

      return (APEnvironment.ObjectMgrUtilities.GetChildObjectCount(parentObject, typeof(IFTLGlobalVarList)) == 0);
    }
    #endregion

    #region Global var list related (Interface property, Snippets)

    /// <summary>
    /// Stored under the key "FTLTypesGuid" and copied on deep duplication; it is used as the GUID
    /// passed when the var-info list is created.
    /// </summary>
    [DefaultSerialization("FTLTypesGuid")]
    [StorageVersion("1.2.0.0")]
    [DefaultDuplication(DuplicationMethod.Deep)]
    [StorageDefaultValue(null)]
    public Guid VarInfoGuid;

    /// <summary>
    /// Builds IEC declaration text for the var-info list, or an empty string when there is no
    /// MetaObject. For names a and b on object G, it emits a count of 2, then via := __VARINFO(G.a)
    /// and vib := __VARINFO(G.b), then an array [0..1] initialised with via and vib.
    /// </summary>
    private string GetVarInfoSnippet(IList<string> variableNames)
    {
      if (MetaObject == null)
      {
        return string.Empty;
      }

      StringBuilder sb = new StringBuilder();

      sb.AppendLine("{attribute '" + CompileAttributes.ATTRIBUTE_GLOBAL_INIT_SLOT +
                    "' := '" + Common.ATTRIBUTE_GLOBAL_INIT_SLOT_FTL_GLOBAL_VARLIST_OBJECT + "'}");
      sb.AppendLine("{attribute '" + CompileAttributes.ATTRIBUTE_QUALIFIED_ONLY + "'}");
      sb.AppendLine("{attribute '" + CompileAttributes.ATTRIBUTE_LINK_ALWAYS + "'}");
      sb.AppendLine("VAR_GLOBAL");

      // The count variable is initialised to the number of names passed in.
      sb.AppendFormat(
        string.Format("{0} : UDINT := {1};\n", LangModelNamingConstants.VarInfo_VariablesCountVarName, variableNames.Count));

      foreach (var item in variableNames)
      {
        sb.AppendFormat("vi" + item + " : __SYSTEM.VAR_INFO := __VARINFO(" + MetaObject.Name + "." + item + ");\n");
      }

      // For an empty list, the upper bound is clamped to 0 so the range reads [0..0] instead of
      // [0..-1].
      var maxIndex = (variableNames.Count == 0) ? 0 : variableNames.Count - 1;
      sb.AppendFormat(string.Format("{0} : ARRAY[0..{1}] OF __SYSTEM.VAR_INFO := [\n", LangModelNamingConstants.VarInfo_VariablesArrayVarName, maxIndex));

      foreach (var item in variableNames)
      {
        // Every array entry except the last is followed by a comma.
        bool isLast = (variableNames.IndexOf(item) == variableNames.Count - 1);
        sb.AppendFormat("\tvi" + item + (!isLast ? "," : "") + "\n");
      }

      sb.AppendLine("];");
      sb.AppendLine("END_VAR");

      return sb.ToString();
    }

    #endregion

    #region Language model generation / compile

    /// <summary>
    /// Builds the language model of the global var list and its variable info list.
    /// Declarations that are not supported are reported as validation messages.
    /// </summary>
    /// <param name="lmBuilder"></param>
    /// <returns></returns>
    /// <exception cref="NullReferenceException"></exception>
    public override ILanguageModel GetStructuredLanguageModel(ILanguageModelBuilder lmBuilder)
    {
      // The builder must be non-null, the object must have a MetaObject, and the builder must
      // support ILanguageModelBuilder8; otherwise an exception is thrown before any model is
      // created.
      if (lmBuilder == null)
        throw new ArgumentNullException(nameof(lmBuilder));

      if (MetaObject == null)
        throw new NullReferenceException(Resources.Resources.Error_CouldNotCreate_Message + " MetaObject (FTLGlobalVarList)");

      ILanguageModelBuilder8 lmBuilder8 = lmBuilder as ILanguageModelBuilder8;

      if (lmBuilder8 == null)
        throw new ArgumentException(string.Format(Resources.Resources.Error_ObjectTypeNotSupported_Message, nameof(FTLGlobalVarList)), nameof(lmBuilder));

      // The language model is tied to the nearest parent application, so an object outside any
      // application cannot be compiled.
      var appObj = CoDeSysHelper.GetFirstParentOfType<IApplicationObject>(MetaObject.ProjectHandle, MetaObject.ObjectGuid);

      if (appObj == null)
        throw new NullReferenceException(Resources.Resources.Error_CouldNotCreate_Message + " IApplicationObject (IApplicationObject)");

      // create language model
      ILanguageModel lm = lmBuilder8.CreateLanguageModel(appObj.ObjectGuid, PlcDeviceObjectGuid, MetaObject.ObjectGuid, string.Empty);

      // global variable list variables of this object:
      // 1. the global variables are generated from the FTL global variable collection object
      // 2. get the variable information from the 'declaration visits': RobotVariableDeclarationVisitor and co
      ILanguageModelBuilder3 lmBuilder3 = lmBuilder as ILanguageModelBuilder3;
      // Parses the current declaration text of Interface into statements that the visitor can
      // walk.
      ISequenceStatement varDeclarationVisitorStatements =
        lmBuilder3.ParseInterfaceSnippet(Interface.GetDeclarationSnippet(), false);

      // visit declarations
      if (varDeclarationVisitorStatements != null)
      {
        // This visit must run before GetVarInfoSnippet below, because that call reads the
        // visitor's ValidVariableNames.
        varDeclarationVisitorStatements.AcceptVisitor(RobotVariableDeclarationVisitor);
      }

      ILMGlobVarlist globVarlist = lmBuilder8.CreateGlobVarlist(MetaObject.Name, MetaObject.ObjectGuid);
      globVarlist.Interface = varDeclarationVisitorStatements;

      ISequenceStatement varInfoDeclarationVisitorStatements =
        lmBuilder3.ParseInterfaceSnippet(GetVarInfoSnippet(RobotVariableDeclarationVisitor?.ValidVariableNames), false);

      // The var-info list gets a name made of the object name plus VarInfoGvlSuffix and a
      // generated GUID of its own. Its ObjectGuid is then set to this object below.
      ILMGlobVarlist varInfoGlobVarlist = lmBuilder8.CreateGlobVarlist(MetaObject.Name + LangModelNamingConstants.VarInfoGvlSuffix, VarInfoGuid);
      // The var-info list is fed from the valid names only, so rejected declarations get no
      // VAR_INFO entry.
      varInfoGlobVarlist.Interface = varInfoDeclarationVisitorStatements;

      // Both generated lists report this object as their owner, whatever GUID they were created
      // with.
      globVarlist.ObjectGuid = MetaObject.ObjectGuid;
      varInfoGlobVarlist.ObjectGuid = MetaObject.ObjectGuid;

      lm.AddGlobalVariableList(globVarlist);
      lm.AddGlobalVariableList(varInfoGlobVarlist);

      ValidFTLVariables = RobotVariableDeclarationVisitor?.ValidFTLVariables;
      // Invalid names are all declared names minus the valid ones. For example, if x, y and z are
      // declared and x and z are valid, the result is [y].
      InvalidVariableNames = RobotVariableDeclarationVisitor?.LastStatements?.OfType<IVariableDeclarationListStatement>().SelectMany(s => s.Declarations)
        .SelectMany(d => d.VariableNames).Select(n => n.ToString()).Except(RobotVariableDeclarationVisitor.ValidVariableNames).ToList();

      string errorString = "!!!'ERROR'!!!";
      // Statements whose text contains the error marker are each turned into one warning at that
      // statement's position.
      IEnumerable<IStatement> invalidStatements = RobotVariableDeclarationVisitor?.LastStatements?.Where(d => d.ToString().Contains(errorString));
      if (invalidStatements != null)
      {
        foreach (IStatement invalidStatement in invalidStatements)
        {
          string message =
              $"{Resources.Resources.Error_FTL_InvalidIdentifier}: {invalidStatement}. {Resources.Resources.Error_FTL_ConsiderRestrictions}.";
          string errorInString = $"{Resources.Resources.Error_FTLValidator_ErrorIn}: {message}";

          // Missing project handle, GUID or position parts default to zero or Guid.Empty, so a
          // message is still created.
          FTLValidationMessages.Add(new FTLValidationMessage(MetaObject?.ProjectHandle ?? 0
            , MetaObject?.ObjectGuid ?? Guid.Empty
            , invalidStatement?.Position?.Position ?? 0
            , invalidStatement?.Position?.PositionOffset ?? 0
            , invalidStatement?.Position?.Length ?? 0
            , errorInString, _3S.CoDeSys.Core.Messages.Severity.Warning));
        }
      }

      // The warning list and the stored messages are only produced when message storage exists.
      // Pending messages are cleared below either way, so they are not kept for a later
      // build.
      if (SystemInstances.IsMessageStorageAvailable)
      {
        if (FTLValidationMessages?.Count > 0)
        {
          ISequenceStatement varDeclarationVisitorStatementsWarning =
            lmBuilder3.ParseInterfaceSnippet(GetDeclarationSnippetForWarningGvl(), false);

          // The warning list is named after GetDefaultName plus the warning suffix, so an unnamed
          // object falls back to DefaultName.
          ILMGlobVarlist globVarListWarning = lmBuilder8.CreateGlobVarlist(GetDefaultName() + LangModelNamingConstants.WarningGvlSuffix, MetaObject.ObjectGuid);
          globVarListWarning.Interface = varDeclarationVisitorStatementsWarning;
          globVarListWarning.ObjectGuid = MetaObject.ObjectGuid;
          lm?.AddGlobalVariableList(globVarListWarning);

          foreach (var validationMessage in FTLValidationMessages)
          {
            // A message is added only if no message with the same text is already stored in the
            // FTL validation category, so rebuilding does not duplicate it.
            var foundMessage = SystemInstances.MessageStorage
              .GetMessages(FTLValidationMessageCategory.Instance)
              .Any(m => m.Text.Equals(validationMessage.Text));

            if (!foundMessage)
            {
              SystemInstances.MessageStorage.AddMessage(FTLValidationMessageCategory.Instance, validationMessage);
            }
          }
        }
      }

      FTLValidationMessages?.Clear();
      return lm;
    }

    #endregion

    #region Unique Id generator

    public override IUniqueIdGenerator UniqueIdGenerator
    {
      get
      {
        // Lazily creates the generator, so every caller shares one instance per object.
        if (_localUniqueIdGenerator == null)
          _localUniqueIdGenerator = new LocalUniqueIdGenerator();

        return _localUniqueIdGenerator;
      }
    }

    /// <summary>
    /// Always returns an empty string.
    /// </summary>
    public string GetLanguageModel()
    {

      return String.Empty;
    }

    #endregion

    protected override string GetDefaultName()
    {
      // Uses DefaultName when the MetaObject is missing or its name is empty.
      if (String.IsNullOrEmpty(MetaObject?.Name))
      {
        return DefaultName;
      }
      else
      {
        return MetaObject?.Name;
      }
    }
  }

  /// <summary>
  /// Each IUniqueIdGenerator member is implemented explicitly and forwards to the matching
  /// DefaultUniqueIdGenerator method.
  /// </summary>
  internal class LocalUniqueIdGenerator : _3S.CoDeSys.Utilities.DefaultUniqueIdGenerator, IUniqueIdGenerator
  {
    public LocalUniqueIdGenerator()
    {
    }

    #region IUniqueIdGenerator Members

    void IUniqueIdGenerator.Reset()
    {
      base.Reset();
    }

    long IUniqueIdGenerator.GetNext(bool bMarkAsUsed)
    {
      return base.GetNext(bMarkAsUsed);
    }

    void IUniqueIdGenerator.Use(long nId)
    {
      base.Use(nId);
    }

    bool IUniqueIdGenerator.IsUsed(long nId)
    {
      return base.IsUsed(nId);
    }

    void IUniqueIdGenerator.RestoreFromString(string st)
    {
      base.RestoreFromString(st);
    }

    string IUniqueIdGenerator.StoreToString()
    {
      return base.StoreToString();
    }

    #endregion
  }

  internal class FTLGlobalVarListDocumentProvider : _3S.CoDeSys.IECTextEditor.ITextDocumentProvider
  {
    #region ITextDocumentProvider Members

    /// <summary>
    /// Returns the object's declaration text document; it throws ArgumentException when the object
    /// is not an IFTLGlobalVarList or its Interface is null.
    /// </summary>
    public _3S.CoDeSys.TextDocument.ITextDocument GetTextDocument(_3S.CoDeSys.Core.Objects.IObject obj)
    {
      IFTLGlobalVarList globalVarList = obj as IFTLGlobalVarList;
      if (globalVarList?.Interface != null)
        return globalVarList.Interface.TextDocument;
      throw new System.ArgumentException(Resources.Resources.Error_FailedToCreateObject_Message + ": '" + FTLGlobalVarList.DefaultName + "'");
    }

    #endregion
  }

  [TypeGuid("66A0E5D8-D4D2-485D-A61A-458038C993D0")]
  public class FTLGlobalVarListEditorFactory : IModelessEditorViewFactory
  {
    #region IEditorViewFactory Members

    /// <summary>
    /// Liefert true, wenn die Unterst³tzung f³r Objekte des ³bergebenen Typs gegeben ist, sonst false.
    /// </summary>
    public bool AcceptsObjectType(System.Type objectType, System.Type[] embeddedObjectTypes)
    {
      // Matches IFTLGlobalVarList and any type that implements it; embedded types are ignored.
      return typeof(IFTLGlobalVarList).IsAssignableFrom(objectType);
    }

    /// <summary>
    /// Liefert den Namen der Objektart, welche von diesem EditorViewFactory unterst³tzt wird.
    /// </summary>
    public string Name
    {
      get
      {
        return FTLGlobalVarList.DefaultName;
      }
    }

    /// <summary>
    /// Liefert die Beschreibung des von diesem EditorViewFactory zu erzeugenden EditorView.
    /// </summary>
    public string Description
    {
      get
      {
        return Resources.Resources.FTLGVLEditorFactory_Description + " " + Name;
      }
    }

    /// <summary>
    /// Liefert das kleine Icon (16x16) des von diesem EditorViewFactory zu erzeugenden EditorView.
    /// </summary>
    public System.Drawing.Icon SmallIcon
    {
      get
      {
        // A new 16x16 icon is built from the resource on every access.
        return new Icon(Resources.Resources.ftl_gvl, new Size(16, 16));
      }
    }

    /// <summary>
    /// Liefert das gro▀e Icon (32x32) des von diesem EditorViewFactory zu erzeugenden EditorView.
    /// </summary>
    public System.Drawing.Icon LargeIcon
    {
      get
      {
        // The large icon is the same 16x16 icon and is not scaled to 32x32.
        return SmallIcon;
      }
    }

    /// <summary>
    /// Erzeugt den EditorView f³r das behandelte Objekt.
    /// </summary>
    public IEditorView Create()
    {
      // Each call returns a new editor instance.
      return new FTLGlobalVarListEditor();
    }

    #endregion
  }
}
