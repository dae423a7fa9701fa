using System;
using System.Collections.Generic;
using System.Linq;

namespace Zallevia.Robotics
{
    /// <summary>
    /// A keyword or bracket that opens, continues or closes a block, with the nodes it pairs with
    /// forwards and backwards; the token marker's bracket matching walks these.
    /// </summary>
    public class BracketNode
    {
        private static readonly Dictionary<string, BracketNode> KeywordNodes = new Dictionary<string, BracketNode>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, BracketNode> OperatorNodes = new Dictionary<string, BracketNode>();

        static BracketNode()
        {
            AddBlock(KeywordNodes, new[] { "IF" }, new[] { "ELSIF", "ELSE" }, "END_IF");
            AddBlock(KeywordNodes, new[] { "WHILE" }, null, "END_WHILE");
            AddBlock(KeywordNodes, new[] { "LOOP" }, null, "END_LOOP");
            AddBlock(KeywordNodes, new[] { "VAR", "VAR_GLOBAL", "VAR_INPUT", "VAR_OUTPUT", "VAR_IN_OUT", "VAR_EXTERNAL" }, null, "END_VAR");
            AddBlock(KeywordNodes, new[] { "TYPE" }, null, "END_TYPE");
            AddBlock(KeywordNodes, new[] { "STRUCT" }, null, "END_STRUCT");
            AddBlock(KeywordNodes, new[] { "CLASS" }, null, "END_CLASS");
            AddBlock(KeywordNodes, new[] { "METHOD" }, null, "END_METHOD");
            AddBlock(KeywordNodes, new[] { "PROGRAM" }, null, "END_PROGRAM");
            AddBlock(KeywordNodes, new[] { "FUNCTION" }, null, "END_FUNCTION");
            AddBlock(KeywordNodes, new[] { "FUNCTION_BLOCK" }, null, "END_FUNCTION_BLOCK");
            AddBlock(OperatorNodes, new[] { "(" }, null, ")");
            AddBlock(OperatorNodes, new[] { "[" }, null, "]");
        }

        private BracketNode(bool isBlock)
        {
            IsBlock = isBlock;
        }

        /// <summary>
        /// True for openers and closers; a middle keyword such as ELSE is not a block.
        /// </summary>
        public bool IsBlock { get; }

        /// <summary>
        /// The closers an opener or middle keyword pairs with; empty for a closer.
        /// </summary>
        public BracketNode[] ForwardNodes { get; private set; } = new BracketNode[0];

        /// <summary>
        /// The openers a closer or middle keyword pairs with; empty for an opener.
        /// </summary>
        public BracketNode[] BackwardNodes { get; private set; } = new BracketNode[0];

        /// <summary>
        /// The node for a keyword or operator token, or null when the token takes no part in a block.
        /// </summary>
        public static BracketNode Get(int tokenId, string text)
        {
            BracketNode node = null;
            if (text == null)
                return null;
            if (tokenId == FTLTokenMarker.KEYWORD)
                KeywordNodes.TryGetValue(text, out node);
            else if (tokenId == FTLTokenMarker.OPERATOR)
                OperatorNodes.TryGetValue(text, out node);
            return node;
        }

        private static void AddBlock(Dictionary<string, BracketNode> nodes, string[] openers, string[] middles, string closer)
        {
            var closeNode = new BracketNode(true);
            var openNodes = openers.Select(_ => new BracketNode(true)).ToArray();
            closeNode.BackwardNodes = openNodes;
            nodes.Add(closer, closeNode);

            for (int i = 0; i < openers.Length; i++)
            {
                openNodes[i].ForwardNodes = new[] { closeNode };
                nodes.Add(openers[i], openNodes[i]);
            }

            foreach (var middle in middles ?? new string[0])
            {
                nodes.Add(middle, new BracketNode(false) { ForwardNodes = new[] { closeNode }, BackwardNodes = openNodes });
            }
        }
    }
}
