/*
 * Recursive-descent parser that turns the tokens of all document nodes, in document order, into a
 * template tree. The root is an operators list. An operator is a loop (@foreach {path} list
 * @endforeach), a table header (@th [hide] @table list @endth), a table row (@tr @table @endtr), a
 * merge marker, or a paragraph of placeholders. Position is held in _index and _currentToken, and
 * _index is never reset, so each instance parses one token list.
 */
using System.Collections.Generic;
using Strings = SelroLia.DOCs.Resources.Strings;
using SelroLia.Reporting.Odt.DocumentNodes;
using SelroLia.Reporting.Odt.TemplateNodes;

namespace SelroLia.Reporting.Odt
{
    internal class Parser
    {
        private IList<Token> _tokens;
        private Token _currentToken;
        private int _index;

        public ITemplateNode Parse(IList<IDocumentNode> documentNodes)
        {
            // Tokens are kept in _tokens, which GetDocumentTemplate overwrites with the same list.
            _tokens = GatherAllTokens(documentNodes);
            return GetDocumentTemplate(_tokens);
        }

        internal IList<Token> GatherAllTokens(IList<IDocumentNode> documentNodes)
        {
            IList<Token> tokens = new List<Token>();
            foreach (IDocumentNode paragraphNode in documentNodes)
            {
                Tokenizer tokenizer = new Tokenizer(paragraphNode);
                foreach (Token token in tokenizer.GetAllParagraphTokens())
                {
                    tokens.Add(token);
                }
            }

            return tokens;
        }
     
        internal ITemplateNode GetDocumentTemplate(IList<Token> tokens)
        {
            _tokens = tokens;
            // Loads the first token so _currentToken is valid before parsing.
            StepToNextNode();
            return GetOperatorsList();
        }

        private void StepToNextNode()
        {
            if (_index >= _tokens.Count)
            {
                // Past the end, an EOF token is returned repeatedly; EOF is not an operator start,
                // so every list loop stops on it.
                _currentToken = new Token(TokenType.EOF);
                return;
            }

            _currentToken = _tokens[_index];
            _index++;
        }

        private ITemplateNode GetOperatorsList()
        {
            OperatorsListNode listNode = new OperatorsListNode(null);
            // Any other token type ends the list: EndForeach and EndTableHeader close nested
            // lists, and at top level the remaining tokens are left unread.
            while (_currentToken.Type == TokenType.BeginForeach ||
                   _currentToken.Type == TokenType.TableRow ||
                   _currentToken.Type == TokenType.TableHeader ||
                   _currentToken.Type == TokenType.Path ||
                   _currentToken.Type == TokenType.Merge)
            {
                listNode.Add(GetOperator());
            }

            return listNode;
        }

        /// <summary>
        /// The caller's loop admits only these five types, so one branch always matches.
        /// </summary>
        private ITemplateNode GetOperator()
        {
            NodeBase node = null;
            if (_currentToken.Type == TokenType.BeginForeach)
            {
                node = GetLoopOperator();
            }
            else if (_currentToken.Type == TokenType.TableHeader)
            {
                node = GetTableHeaderOperator();
            }
            else if (_currentToken.Type == TokenType.TableRow)
            {
                node = GetTableRowOperator();
            }
            else if (_currentToken.Type == TokenType.Path)
            {
                node = GetParagraph();
            }
            else if (_currentToken.Type == TokenType.Merge)
            {
                node = GetMergeOperator();
            }

            return node;
        }

        private NodeBase GetMergeOperator()
        {
            MergeNode PathNode = new MergeNode(_currentToken.DocumentNode);
            StepToNextNode();
            return PathNode;
        }

        /// <summary>
        /// Consecutive Path tokens with the same document node Number form one paragraph. For
        /// example, "{A} and {B}" in node 3 gives one ParagraphTemplateNode with PathNodes "A" and
        /// "B". A node without tokens arrives as one Path token with a null Value and becomes a
        /// paragraph that is copied unchanged.
        /// </summary>
        private NodeBase GetParagraph()
        {
            ParagraphTemplateNode templateNode = new ParagraphTemplateNode(_currentToken.DocumentNode);
            int number = _currentToken.DocumentNode.Number;
            while (_currentToken.Type == TokenType.Path &&
                   _currentToken.DocumentNode.Number == number)
            {
                templateNode.Add(new PathNode(_currentToken.DocumentNode) { Text = _currentToken.Value });
                StepToNextNode();
            }
            return templateNode;
        }

        private NodeBase GetTableRowOperator()
        {
            StepToNextNode();
            if (_currentToken.Type != TokenType.Table)
            {
                throw new WrongTokenTypeException(Strings.Messages.OdtGeneratorTableTokenNotFound);
            }

            var node = new TableNode(_currentToken.DocumentNode);
            StepToNextNode();
            if (_currentToken.Type != TokenType.EndTableRow)
            {
                throw new WrongTokenTypeException(Strings.Messages.OdtGeneratorExpectedTableRowToken);
            }
            StepToNextNode();
            return node;
        }

        private NodeBase GetTableHeaderOperator()
        {
            StepToNextNode();
            bool hideTableHeader = false;
            if (_currentToken.Type==TokenType.Hide)
            {
                hideTableHeader = true;
                StepToNextNode();
            }
            if (_currentToken.Type != TokenType.Table)
            {
                throw new WrongTokenTypeException(Strings.Messages.OdtGeneratorTableTokenNotFound);
            }

            var node = new TableHeaderNode(_currentToken.DocumentNode) { Hide= hideTableHeader };
            StepToNextNode();
            // Operators between @table and @endth become the header's single child list.
            ITemplateNode listNode = GetOperatorsList();
            node.Add(listNode);
            if (_currentToken.Type != TokenType.EndTableHeader)
            {
                throw new WrongTokenTypeException(Strings.Messages.OdtGeneratorExpectedEndTableHeaderToken);
            }
            StepToNextNode();
            return node;
        }

        private NodeBase GetLoopOperator()
        {
            NodeBase loopHeader = GetLoopHeader();
            ITemplateNode operatorsList = GetOperatorsList();
            loopHeader.Add(operatorsList);

            if (_currentToken.Type != TokenType.EndForeach)
            {
                throw new WrongTokenTypeException(Strings.Messages.OdtGeneratorEndForeachNotFound);
            }
            StepToNextNode();

            return loopHeader;
        }

        private NodeBase GetLoopHeader()
        {
            StepToNextNode();

            if (_currentToken.Type != TokenType.Path)
            {
                throw new WrongTokenTypeException(Strings.Messages.OdtGeneratorExpectedPathToken);
            }

            LoopNode loopHeader = new LoopNode(_currentToken.DocumentNode);
            loopHeader.Path = _currentToken.Value;

            StepToNextNode();
            return loopHeader;
        }
    }
}
