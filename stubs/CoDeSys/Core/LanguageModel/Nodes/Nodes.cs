// Stand-in for CODESYS: the language model nodes that parsed IEC declarations are made of.
using System;
using System.Collections.Generic;
using System.Linq;

namespace _3S.CoDeSys.Core.LanguageModel.Nodes
{
    public sealed class SourcePosition : ISourcePosition
    {
        public SourcePosition(long position, int length)
        {
            Position = position;
            Length = (short)Math.Min(length, short.MaxValue);
        }

        public long Position { get; }
        public short PositionOffset => 0;
        public short Length { get; }
    }

    public abstract class Node : ILMNode
    {
        protected Node(string text, ISourcePosition position)
        {
            Text = text;
            Position = position;
        }

        public string Text { get; }
        public ISourcePosition Position { get; }
        public abstract void AcceptVisitor(IExprVisitor2 visitor);
        public override string ToString() => Text;
    }

    public sealed class LiteralExpressionNode : Node, ILiteralExpression
    {
        public LiteralExpressionNode(string text, ISourcePosition position) : base(text, position) { }
        public override void AcceptVisitor(IExprVisitor2 visitor) => visitor.visit(this);
    }

    public sealed class VariableExpressionNode : Node, IVariableExpression
    {
        public VariableExpressionNode(string name, ISourcePosition position) : base(name, position) { }
        public string Name => Text;
        public override void AcceptVisitor(IExprVisitor2 visitor) => visitor.visit(this);
    }

    /// <summary>An expression of several operands and operators, kept as its text.</summary>
    public sealed class OperatorExpressionNode : Node, IOperatorExpression
    {
        public OperatorExpressionNode(string text, ISourcePosition position) : base(text, position) { }
        public override void AcceptVisitor(IExprVisitor2 visitor) => visitor.visit(this);
    }

    public sealed class AssignmentExpressionNode : Node, IAssignmentExpression
    {
        public AssignmentExpressionNode(IExpression lValue, IExpression rValue, ISourcePosition position)
            : base(lValue + " := " + rValue, position)
        {
            LValue = lValue;
            RValue = rValue;
        }

        public IExpression LValue { get; }
        public IExpression RValue { get; }
        public override void AcceptVisitor(IExprVisitor2 visitor) => visitor.visit(this);
    }

    public sealed class PragmaStatementNode : Node, IPragmaStatement
    {
        public PragmaStatementNode(string pragma, ISourcePosition position) : base(pragma, position) { }
        public string Pragma => Text;
        public override void AcceptVisitor(IExprVisitor2 visitor) => visitor.visit(this);
    }

    public class NamedType : ICompiledType
    {
        public NamedType(string name) { Name = name; }
        public string Name { get; }
        public virtual ICompiledType BaseType => this;
        public override string ToString() => Name;
    }

    public sealed class ArrayDimension : IArrayDimension
    {
        public ArrayDimension(IExpression lower, IExpression upper)
        {
            LowerBorder = lower;
            UpperBorder = upper;
        }

        public IExpression LowerBorder { get; }
        public IExpression UpperBorder { get; }
        public override string ToString() => LowerBorder + ".." + UpperBorder;
    }

    public sealed class ArrayTypeNode : IArrayType
    {
        public ArrayTypeNode(IArrayDimension[] dimensions, ICompiledType elementType)
        {
            Dimensions = dimensions;
            ElementType = elementType;
        }

        public IArrayDimension[] Dimensions { get; }
        public ICompiledType ElementType { get; }
        public ICompiledType BaseType => ElementType.BaseType;
        public override string ToString() => "ARRAY [" + string.Join(", ", Dimensions.Select(d => d.ToString())) + "] OF " + ElementType;
    }

    public sealed class VariableDeclarationNode : IVariableDeclaration
    {
        public const string ErrorMarker = "!!!'ERROR'!!!";
        public const string WarningMarker = "!!!'WARNING'!!!";

        private readonly List<string> _errors = new List<string>();
        private readonly List<string> _warnings = new List<string>();

        public VariableDeclarationNode(string[] names, ICompiledType type, string typeText, IExpression init, string[] attributes, ISourcePosition position)
        {
            VariableNames = names;
            DeclaredType = type;
            TypeText = typeText;
            Initialization = init;
            Attributes = attributes;
            Position = position;
        }

        public string[] VariableNames { get; }
        public ICompiledType DeclaredType { get; }
        /// <summary>The type as written, also when it could not be resolved.</summary>
        public string TypeText { get; }
        public IExpression Initialization { get; }
        public string[] Attributes { get; }
        public ISourcePosition Position { get; }
        public IList<string> Errors => _errors;
        public IList<string> Warnings => _warnings;

        public void AddError(string message) => _errors.Add(message);
        public void AddWarning(string message) => _warnings.Add(message);

        public override string ToString()
        {
            var text = string.Concat(Attributes.Select(a => a + " ")) + string.Join(", ", VariableNames) + " : " +
                       (DeclaredType?.ToString() ?? TypeText) + (Initialization != null ? " := " + Initialization : "") + ";";
            text += string.Concat(_errors.Select(e => " (* " + ErrorMarker + " " + e + " *)"));
            text += string.Concat(_warnings.Select(w => " (* " + WarningMarker + " " + w + " *)"));
            return text;
        }
    }

    public sealed class VariableDeclarationListNode : IVariableDeclarationListStatement
    {
        public VariableDeclarationListNode(string kind, string[] attributes, VariableDeclarationNode[] declarations, ISourcePosition position)
        {
            Kind = kind;
            Attributes = attributes;
            DeclarationNodes = declarations;
            Position = position;
        }

        /// <summary>VAR_GLOBAL, VAR_GLOBAL CONSTANT, ...</summary>
        public string Kind { get; }
        public string[] Attributes { get; }
        public VariableDeclarationNode[] DeclarationNodes { get; }
        public IVariableDeclaration[] Declarations => DeclarationNodes;
        public ISourcePosition Position { get; }

        /// <summary>Visits the initialisations as assignments of the declared variables.</summary>
        public void AcceptVisitor(IExprVisitor2 visitor)
        {
            foreach (var decl in DeclarationNodes.Where(d => d.Initialization != null))
                foreach (var name in decl.VariableNames)
                    new AssignmentExpressionNode(new VariableExpressionNode(name, decl.Position), decl.Initialization, decl.Position).AcceptVisitor(visitor);
        }

        public override string ToString()
        {
            return Kind + " " + string.Concat(DeclarationNodes.Select(d => d + " ")) + "END_VAR";
        }
    }

    public sealed class SequenceStatementNode : ISequenceStatement
    {
        public SequenceStatementNode(string source, IStatement[] statements)
        {
            Source = source;
            Statements = statements;
            Position = new SourcePosition(0, source.Length);
        }

        /// <summary>The declaration text this sequence was parsed from.</summary>
        public string Source { get; }
        public IStatement[] Statements { get; }
        public ISourcePosition Position { get; }

        public IEnumerable<VariableDeclarationNode> AllDeclarations =>
            Statements.OfType<VariableDeclarationListNode>().SelectMany(l => l.DeclarationNodes);

        public void AcceptVisitor(IExprVisitor2 visitor) => visitor.visit(this);

        public override string ToString() => string.Join(Environment.NewLine, Statements.Select(s => s.ToString()));
    }
}
