// Stand-in for CODESYS: statement and expression nodes of the language model and the visitor over them.
namespace _3S.CoDeSys.Core.LanguageModel
{
    public interface ISourcePosition
    {
        long Position { get; }
        short PositionOffset { get; }
        short Length { get; }
    }

    public interface ILMNode
    {
        ISourcePosition Position { get; }
        void AcceptVisitor(IExprVisitor2 visitor);
    }

    public interface IStatement : ILMNode { }
    public interface IExpression : ILMNode { }
    public interface ISequenceStatement : IStatement
    {
        IStatement[] Statements { get; }
    }

    /// <summary>A VAR_... END_VAR block.</summary>
    public interface IVariableDeclarationListStatement : IStatement
    {
        IVariableDeclaration[] Declarations { get; }
    }

    /// <summary>One declaration line: names, type, initial value; errors and warnings attached by checks.</summary>
    public interface IVariableDeclaration
    {
        string[] VariableNames { get; }
        ICompiledType DeclaredType { get; }
        void AddError(string message);
        void AddWarning(string message);
    }

    public interface ICompiledType
    {
        ICompiledType BaseType { get; }
    }

    public interface IArrayDimension
    {
        IExpression LowerBorder { get; }
        IExpression UpperBorder { get; }
    }

    public interface IArrayType : ICompiledType
    {
        IArrayDimension[] Dimensions { get; }
    }

    public interface IExpressionStatement : IStatement
    {
        IExpression Expression { get; }
    }

    public interface IWhileStatement : IStatement { }
    public interface IForStatement : IStatement { }
    public interface IRepeatStatement : IStatement { }
    public interface IExitStatement : IStatement { }
    public interface IContinueStatement : IStatement { }
    public interface IIfStatement : IStatement { }
    public interface IReturnStatement : IStatement { }
    public interface IJumpStatement : IStatement { }
    public interface ILabelStatement : IStatement { }
    public interface ICommentStatement : IStatement { }
    public interface IPragmaStatement : IStatement { }

    public interface IEmptyStatement : IStatement { }
    public interface ICaseLabelStatement : IStatement { }
    public interface ICaseStatement : IStatement { }
    public interface IBreakPointStatement : IStatement { }
    public interface IPragmaIfStatement : IStatement { }
    public interface IDefineStatement : IStatement { }
    public interface IPragmaAssertion : IStatement { }
    public interface IAssignmentExpression : IExpression
    {
        IExpression LValue { get; }
        IExpression RValue { get; }
    }

    public interface IVariableExpression : IExpression { }

    public interface ICallExpression : IExpression { }
    public interface IOperatorExpression : IExpression { }
    public interface IConversionExpression : IExpression { }
    public interface IThisExpression : IExpression { }
    public interface IBaseExpression : IExpression { }
    public interface ILiteralExpression : IExpression { }

    public interface IAddressExpression : IExpression { }
    public interface IIndexAccessExpression : IExpression { }
    public interface ICompoAccessExpression : IExpression { }
    public interface IDeRefAccessExpression : IExpression { }
    public interface IGlobalScopeExpression : IExpression { }
    public interface ICaseRangeExpression : IExpression { }
    public interface IDefineReference : IExpression { }
    public interface IVariableReference : IExpression { }
    public interface ITypeReference : IExpression { }
    public interface IPouReference : IExpression { }
    public interface IDefinedExpression : IExpression { }
    public interface IPragmaOperatorExpression : IExpression { }
    public interface IHasTypeExpression : IExpression { }
    public interface IHasAttributeExpression : IExpression { }
    public interface IHasValueExpression : IExpression { }
    public interface IHasConstantValueExpression : IExpression { }
    public interface IExprVisitor2
    {
        void visit(ISequenceStatement node);
        void visit(IExpressionStatement node);
        void visit(IAssignmentExpression node);
        void visit(IVariableExpression node);
        void visit(IWhileStatement node);
        void visit(IForStatement node);
        void visit(IRepeatStatement node);
        void visit(IExitStatement node);
        void visit(IContinueStatement node);
        void visit(IIfStatement node);
        void visit(IReturnStatement node);
        void visit(IJumpStatement node);
        void visit(ILabelStatement node);
        void visit(ICommentStatement node);
        void visit(IPragmaStatement node);
        void visit(ICallExpression node);
        void visit(IOperatorExpression node);
        void visit(IConversionExpression node);
        void visit(IThisExpression node);
        void visit(IBaseExpression node);
        void visit(ILiteralExpression node);
        void visit(IAddressExpression node);
        void visit(IIndexAccessExpression node);
        void visit(ICompoAccessExpression node);
        void visit(IDeRefAccessExpression node);
        void visit(IGlobalScopeExpression node);
        void visit(IEmptyStatement node);
        void visit(ICaseRangeExpression node);
        void visit(ICaseLabelStatement node);
        void visit(ICaseStatement node);
        void visit(IBreakPointStatement node);
        void visit(IDefineReference node);
        void visit(IVariableReference node);
        void visit(ITypeReference node);
        void visit(IPouReference node);
        void visit(IDefinedExpression node);
        void visit(IPragmaOperatorExpression node);
        void visit(IPragmaIfStatement node);
        void visit(IDefineStatement node);
        void visit(IHasTypeExpression node);
        void visit(IHasAttributeExpression node);
        void visit(IHasValueExpression node);
        void visit(IPragmaAssertion node);
        void visit(IHasConstantValueExpression node);
    }
}
