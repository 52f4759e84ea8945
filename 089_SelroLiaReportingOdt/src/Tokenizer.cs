/*
 * Splits the text of one paragraph node into template tokens: {path} placeholders, @-keywords such
 * as @foreach, @tr, @th, @table and @merge with their end forms, and the bare words where and
 * hide. Characters are read one at a time through a caret, with a NUL character standing for the
 * end of the text. Other text is skipped and yields no token. Every token carries the paragraph it
 * came from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Resources;
using SelroLia.Reporting.Odt.DocumentNodes;

namespace SelroLia.Reporting.Odt
{
    internal class Tokenizer
    {
        private readonly IDocumentNode _paragraphNode;

        /// <summary>
        /// Returned by GetNextChar once the caret has passed the end of the text.
        /// </summary>
        private const char EOF = (char)0;
        private string _text;
        /// <summary>
        /// Index of the next character to read; it is always one past _currentChar.
        /// </summary>
        private int _caretPosition;
        private char _currentChar;
        private Token _currentToken;

        public Tokenizer(IDocumentNode paragraphNode)
        {
            _paragraphNode = paragraphNode;
        }

        public IList<Token> GetAllParagraphTokens()
        {
            _text = _paragraphNode.GetText();

            // A paragraph with no text, or with text that yields no token, still returns one Path
            // token with no Value, so the paragraph is not lost.
            if (string.IsNullOrEmpty(_text))
            {
                return new List<Token>
                {
                    new Token(TokenType.Path){DocumentNode = _paragraphNode}
                };
            }

            // Primes _currentChar before the loop. The loop stops when the caret reaches the end,
            // which happens right after the last character has been read into _currentChar.
            GetNextChar();

            List<Token> tokens = new List<Token>();
            while (_caretPosition < _text.Length)
            {
                GetToken();
                if (_currentToken != null)
                {
                    tokens.Add(_currentToken);
                    _currentToken = null;
                }
            }

            if (tokens.Count == 0)
            {
                return new List<Token>
                {
                    new Token(TokenType.Path){DocumentNode = _paragraphNode}
                };
            }

            return tokens;
        }

        /// <summary>
        /// Reads at most one token per call; a call may consume characters and still leave
        /// _currentToken null.
        /// </summary>
        private void GetToken()
        {
            while (_currentChar == ' ')
            {
                GetNextChar();
            }

            if (_currentChar == '{')
            {
                // The caret is already past the brace here, so this is the index of the first
                // character inside it. For {Name} at index 0, start is 1, the closing brace leaves
                // the caret at 6, and the length 6 - 1 - 1 = 4 gives Name.
                int bracketsStartPosition = _caretPosition;
                int bracketsEndPosition = -1;

                while (_currentChar != '}' && _currentChar != EOF)
                {
                    GetNextChar();
                }

                if (_currentChar == '}')
                    bracketsEndPosition = _caretPosition;

                // An unclosed brace runs to EOF and produces no token.
                if (bracketsEndPosition > -1)
                {
                    _currentToken = new Token(TokenType.Path)
                    {
                        Value = _text.Substring(bracketsStartPosition, bracketsEndPosition - bracketsStartPosition - 1),
                        DocumentNode = _paragraphNode
                    };
                    return;
                }
            }
            else if (_currentChar == '@')
            {
                GetNextChar();
                // An @ followed by an unlisted word consumes that word and yields nothing.
                string keyWord = GetKeyword();
                if (keyWord.Equals("foreach"))
                {
                    _currentToken = new Token(TokenType.BeginForeach) { DocumentNode = _paragraphNode };
                    return;
                }

                if (keyWord.Equals("endforeach"))
                {
                    _currentToken = new Token(TokenType.EndForeach) { DocumentNode = _paragraphNode };
                    return;
                }

                if (keyWord.Equals("endth"))
                {
                    _currentToken = new Token(TokenType.EndTableHeader) { DocumentNode = _paragraphNode };
                    return;
                }

                if (keyWord.Equals("endtr"))
                {
                    _currentToken = new Token(TokenType.EndTableRow) { DocumentNode = _paragraphNode };
                    return;
                }

                if (keyWord.Equals("th"))
                {
                    _currentToken = new Token(TokenType.TableHeader) { DocumentNode = _paragraphNode };
                    return;
                }

                if (keyWord.Equals("tr"))
                {
                    _currentToken = new Token(TokenType.TableRow) { DocumentNode = _paragraphNode };
                    return;
                }

                if (keyWord.Equals("table"))
                {
                    _currentToken = new Token(TokenType.Table) { DocumentNode = _paragraphNode };
                    return;
                }

                if (keyWord.Equals("merge"))
                {
                    _currentToken = new Token(TokenType.Merge) { DocumentNode = _paragraphNode };
                    return;
                }
            }
            else if (_currentChar == 'w')
            {
                // The letters w and h are tested only at the start of a word; a word like awhere
                // is consumed whole by the last branch and is not matched.
                string keyWord = GetKeyword();
                if (keyWord.Equals("where"))
                {
                    _currentToken = new Token(TokenType.Where) { DocumentNode = _paragraphNode };
                    return;
                }
            }
            else if (_currentChar == 'h')
            {
                string keyWord = GetKeyword();
                if (keyWord.Equals("hide"))
                {
                    _currentToken = new Token(TokenType.Hide) { DocumentNode = _paragraphNode };
                    return;
                }
            }
            else
            {
                // A run of letters is consumed as one word; any other character is skipped one at
                // a time, including a } left over from a path token.
                if (GetKeyword().Length == 0)
                    GetNextChar();
                return;
            }
        }

        private string GetKeyword()
        {
            var sb = new StringBuilder();
            while ((_currentChar >= 'A' && _currentChar <= 'Z') ||
                   (_currentChar >= 'a' && _currentChar <= 'z'))
            {
                sb.Append(_currentChar);
                GetNextChar();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Letters, digits and '.' are ignored, and '[' and '{' push their expected closer. Every
        /// other character, spaces included, must equal the closer on top of the stack. {a[0]}
        /// returns true, while {a]} and a b return false.
        /// </summary>
        public bool VerifyParenthesesBalance(string str)
        {
            Stack<char> stack = new Stack<char>();

            foreach (char ch in str)
            {
                if (char.IsPunctuation(ch) && ch == '.')
                    continue;

                if (char.IsLetterOrDigit(ch))
                    continue;

                if (ch == '[')
                {
                    stack.Push(']');
                    continue;
                }

                if (ch == '{')
                {
                    stack.Push('}');
                    continue;
                }

                if (stack.Count == 0)
                    return false;

                char check = stack.Peek();

                if (ch != check)
                {
                    return false;
                }

                stack.Pop();
            }

            if (stack.Count > 0)
                return false;

            return true;
        }

        private void GetNextChar()
        {
            if (_caretPosition >= _text.Length)
            {
                _currentChar = EOF;
                return;
            }

            _currentChar = _text[_caretPosition];
            _caretPosition++;
        }
    }
}
