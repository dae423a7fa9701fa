/*
 * Validates the variable declarations in a parsed statement sequence and collects the accepted
 * ones. A sequence visit clears the previous results, walks its statements in order and passes
 * each declaration list to AnalyzeDeclarationStatement, which checks the declared type, the array
 * shape and every name. Problems are attached to the declaration itself as errors or warnings.
 * Names that pass are added to ValidVariableNames and, with their type, to the FtlTree in
 * ValidFTLVariables. Expression statements and assignments only forward the walk to their parts,
 * and all other visit methods do nothing.
 */
using _3S.CoDeSys.Core.LanguageModel;
using CSharpWrapperZalleviaTeachLanguage;
using Zallevia.Robotics.Messages;
using Zallevia.Robotics.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zallevia.Robotics.Robot
{
    public class RobotVariableDeclarationVisitor : IExprVisitor2
    {
        /// <summary>
        /// List of valid variable names.
        /// </summary>
        public List<string> ValidVariableNames { get; } = new List<string>();

        /// <summary>
        /// Tree of valid ftl-variables.
        /// </summary>
        public FtlTree ValidFTLVariables { get; private set; } = new FtlTree();

        /// <summary>
        /// Liste aller Messages bei Deklarations-Errors
        /// </summary>
        public List<FTLValidationMessage> FTLValidationMessages { get; set; }

        /// <summary>
        /// Replaced, not appended to, on each sequence visit, so it holds only the statements of
        /// the last sequence seen.
        /// </summary>
        public List<IStatement> LastStatements { get; } = new List<IStatement>();

        //---------------------------------------------------------

        public void visit(ISequenceStatement seq)
        {
            LastStatements?.Clear();
            LastStatements?.AddRange(seq.Statements);

            // recreate tree and valid variables every time we visit a sequence, so that all its
            // declaration lists are kept. A new tree object is made rather than cleared, so a
            // reference taken earlier keeps the old result.
            ValidVariableNames.Clear();
            ValidFTLVariables = new FtlTree();

            // Statements are handled in order, so ValidVariableNames keeps declaration order; a
            // name declared twice is added twice, since nothing checks for duplicates.
            foreach (var current in seq.Statements)
            {
                current.AcceptVisitor(this);

                if (current is IVariableDeclarationListStatement varDeclListStatement)
                {
                    AnalyzeDeclarationStatement(varDeclListStatement);
                }
            }
        }

        /// <summary>
        /// Passes the walk on to the expression; nothing is recorded at this level.
        /// </summary>
        public void visit(IExpressionStatement expstat)
        {
            expstat.Expression.AcceptVisitor(this);
        }

        /// <summary>
        /// Both sides are visited, but the visit methods reached for ordinary operands are empty,
        /// so this adds nothing to the results.
        /// </summary>
        public void visit(IAssignmentExpression assign)
        {
            assign.LValue.AcceptVisitor(this);
            assign.RValue.AcceptVisitor(this);
        }

        /// <summary>
        /// All remaining node kinds are ignored, including the bodies of IF, WHILE, FOR and CASE,
        /// which are not descended into.
        /// </summary>
        public void visit(IVariableExpression variable) { }
        public void visit(IWhileStatement whilst) { }
        public void visit(IForStatement forloop) { }
        public void visit(IRepeatStatement repeat) { }
        public void visit(IExitStatement exit) { }
        public void visit(IContinueStatement cont) { }
        public void visit(IIfStatement ifst) { }
        public void visit(IReturnStatement returnst) { }
        public void visit(IJumpStatement gotost) { }
        public void visit(ILabelStatement label) { }
        public void visit(ICommentStatement comment) { }
        public void visit(IPragmaStatement pragma) { }
        public void visit(ICallExpression call) { }
        public void visit(IOperatorExpression op) { }
        public void visit(IConversionExpression conv) { }
        public void visit(IThisExpression thisexp) { }
        public void visit(IBaseExpression baseexp) { }
        public void visit(ILiteralExpression literal) { }
        public void visit(IAddressExpression address) { }
        public void visit(IIndexAccessExpression indexaccess) { }
        public void visit(ICompoAccessExpression compo) { }
        public void visit(IDeRefAccessExpression deref) { }
        public void visit(IGlobalScopeExpression globexp) { }
        public void visit(IEmptyStatement empty) { }
        public void visit(ICaseRangeExpression caserange) { }
        public void visit(ICaseLabelStatement caselabel) { }
        public void visit(ICaseStatement casest) { }
        public void visit(IBreakPointStatement bpstate) { }
        public void visit(IDefineReference defref) { }
        public void visit(IVariableReference varref) { }
        public void visit(ITypeReference typeref) { }
        public void visit(IPouReference pouref) { }
        public void visit(IDefinedExpression defexp) { }
        public void visit(IPragmaOperatorExpression popexp) { }
        public void visit(IPragmaIfStatement pifst) { }
        public void visit(IDefineStatement defstate) { }
        public void visit(IHasTypeExpression hastype) { }
        public void visit(IHasAttributeExpression hasattribute) { }
        public void visit(IHasValueExpression hasvalue) { }
        public void visit(IPragmaAssertion assertion) { }
        public void visit(IHasConstantValueExpression hasvalue) { }

        private void AnalyzeDeclarationStatement(IVariableDeclarationListStatement varDeclListStatement)
        {
            foreach (var decl in varDeclListStatement.Declarations)
            {
                // A declaration without a resolved type gets one error and is skipped, so none of
                // its names are recorded.
                if (decl.DeclaredType == null)
                {
                    //default error message - Variable type must be one of the following:
                    string errorMessage = Resources.Resources.Error_FTLValidator_ErrorIn + ": " + string.Format(FtlGvl.FTLGlobalVarList.DefaultName + " " + Resources.Resources.Error_FTL_InvalidDeclaredType_Message, decl, String.Join(", ", Common.FTL_VALID_DATATYPES));

                    decl.AddError(errorMessage);
                    continue;
                }

                // Placeholders that are read only when isArray ends up true.
                int lowerBound = -1, upperBound = -1;

                bool validDeclaration = true, isArray = false;

                if (decl.DeclaredType is IArrayType theArray)
                {
                    // A wrong dimension count marks the declaration invalid, but the first
                    // dimension is still parsed, so a two-dimensional array with non-numeric
                    // borders collects two errors.
                    if (theArray.Dimensions.Length != 1)
                    {
                        validDeclaration = false;
                        string errorMesg = Resources.Resources.Error_FTLValidator_ErrorIn + ": " + string.Format(Resources.Resources.Error_FTL_InvalidArrayDimensions, theArray.Dimensions.Length);
                        decl.AddError(errorMesg);
                    }

                    var first = theArray.Dimensions.First();


                    // Only the first dimension is read. For ARRAY[1..10] the borders give "1" and
                    // "10", which parse to lowerBound 1 and upperBound 10.
                    string start = first.LowerBorder.ToString();
                    string end = first.UpperBorder.ToString();

                    // Bounds that are not integer literals, such as constants, fail to parse and
                    // give an error, and the names are rejected like those of a wrong dimension
                    // count.
                    isArray = int.TryParse(start, out lowerBound) && int.TryParse(end, out upperBound);
                    if (!isArray)
                    {
                        validDeclaration = false;
                        string errorMesg = Resources.Resources.Error_FTLValidator_ErrorIn + ": " + Resources.Resources.Error_FTL_InvalidIdentifier + ": " + string.Format(Resources.Resources.Error_FTL_InvalidArrayBorders, decl.DeclaredType, start, end);
                        decl.AddError(errorMesg);
                    }

                }

                //Resolution is better than sliced string names:, sometimes you didn't have a proper string in your syntax (WString)
                var baseTypeName = decl.DeclaredType.BaseType.ToString();

                //Variable type must be one of the following:
                if (!Common.FTL_VALID_DATATYPES.Contains(baseTypeName, StringComparer.InvariantCultureIgnoreCase))
                {
                    // The allowed-type check ignores case, so "int" and "INT" are treated alike; a
                    // failure here can add to an array error already reported above.
                    validDeclaration = false;
                    string errorMessage = Resources.Resources.Error_FTLValidator_ErrorIn + ": " + string.Format(Resources.Resources.Error_FTL_InvalidDatatype, decl.DeclaredType, String.Join(", ", Common.FTL_VALID_DATATYPES));
                    decl.AddError(errorMessage);
                }


                // Names are recorded only if no type or array error was added for this
                // declaration; otherwise every name in it is dropped silently, since the errors
                // above already cover it.
                if (validDeclaration)
                {
                    // A declaration such as "a, b : INT" yields a separate entry per name, each
                    // with its own new FtlType object.
                    foreach (var name in decl.VariableNames)
                    {
                        try
                        {
                            string reason;

                            //Variable names must start with a letter or _
                            //Variable names may contain letters/digits/_
                            //Variabls names may have 0 to (MAX_IDENTIFIER_LENGTH-1) chars
                            if (Common.IsValidFTLIdentifier(name?.ToString(), out reason))
                            {
                                ValidVariableNames.Add(name.ToString());

                                FtlType ftlType;
                                if (isArray)
                                {
                                    // For ARRAY[1..10] OF INT this builds an FtlArray with bounds
                                    // 1 and 10 whose element is an FtlBaseType named after the
                                    // base type name.
                                    ftlType = new FtlArray()
                                    {
                                        lowerBound = lowerBound,
                                        upperBound = upperBound,
                                        type =
                                            new FtlBaseType() { name = baseTypeName }
                                    };
                                }
                                else
                                {
                                    ftlType = new FtlBaseType() { name = baseTypeName };

                                }
                                FtlGlobalVar globalVar = new FtlGlobalVar() { name = name.ToString(), type = ftlType };


                                ValidFTLVariables.globalVars.Add(globalVar);

                                // STRING(255) is accepted and recorded, but also gets a warning on
                                // the declaration.
                                if (baseTypeName == "STRING(255)")
                                {
                                    string warnMesg = Resources.Resources.Error_FTLValidator_ErrorIn + ": " + string.Format(Resources.Resources.Warning_FTL_DoNotUseString255, name);
                                    decl.AddWarning(warnMesg);
                                }
                            }
                            else
                            {
                                // The reason text returned by the identifier check is appended,
                                // and the remaining names of the same declaration are still
                                // checked.
                                string errorMessage = Resources.Resources.Error_FTLValidator_ErrorIn
                                                      + ": " + Resources.Resources.Error_FTL_InvalidIdentifier
                                                      + ": " + name + ". "
                                                      + Resources.Resources.Error_FTL_ConsiderRestrictions + ". " + reason;
                                decl.AddError(errorMessage);
                            }
                        }
                        catch (ArgumentNullException)
                        {
                            string errorMessage = Resources.Resources.Error_FTLValidator_ErrorIn +
                                                  ": " + Resources.Resources.Error_FTL_InvalidIdentifier + ": '" + name + "'. " +
                                                  Resources.Resources.Error_FTL_VariableNameNull + ".";
                            decl.AddError(errorMessage);
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            // An out-of-range failure is reported as a name that is too long,
                            // quoting the limit MAX_IDENTIFIER_LENGTH.
                            string errorMessage = Resources.Resources.Error_FTLValidator_ErrorIn +
                                                  ": " +
                                                  $"{Resources.Resources.Error_FTL_InvalidIdentifier}: '{name}'. {Resources.Resources.Error_FTL_VariableNameTooLong} ({Common.MAX_IDENTIFIER_LENGTH}).";
                            decl.AddError(errorMessage);
                        }
                        catch (Exception)
                        {
                            // Any other failure gives a generic identifier error, and the loop
                            // moves on to the next name instead of stopping the visit.
                            string errorMessage = Resources.Resources.Error_FTLValidator_ErrorIn + ": " +
                                                  Resources.Resources.Error_FTL_InvalidIdentifier
                                                  + ": " + name + ". " +
                                                  Resources.Resources.Error_FTL_ConsiderRestrictions + ".";
                            decl.AddError(errorMessage);
                        }
                    }
                }
            }
        }
    }
}
