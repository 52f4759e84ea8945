/*
 * Splits a string into single-character tokens, one per MoveNext. It reads one character ahead:
 * _currentChar holds the next character to emit and _position points just past it, so each token's
 * StartIndex is _position - 1. Characters in the control-sign table get their own token type,
 * digits become Digit, and all others become Character. For "a#", the calls give Character at 0
 * and then Sharp at 1; after that, MoveNext returns false with an Eof token at 2.
 */
using System.Collections;
using System.Collections.Generic;
using SelroLia.Model.Technology.TextEditor.Tokens;

namespace SelroLia.Model.Technology.TextEditor
{
    public class Tokenizer : IEnumerator<Token>
    {
        private readonly string _text;
        private readonly Dictionary<char, TokenType> _controlSigns;
        private int _position;
        private char _currentChar;
        private Token _currentToken;
        /// <summary>
        /// Sentinel stored in _currentChar once the text is used up. A U+0003 inside the text reads
        /// the same way and ends tokenizing there.
        /// </summary>
        private const char Eot = '\x3';


        public Token Current => _currentToken;

        /// <summary>
        /// Setting Position does not refresh the character already read ahead. The next MoveNext
        /// still emits that character, and reading resumes at the new position after it.
        /// </summary>
        public int Position
        {
            get => _position; 
            set => _position = value;
        }

        public Tokenizer(string text)
        {
            _text = text;
            _controlSigns = new Dictionary<char, TokenType>
            {
                { '#', TokenType.Sharp },
                { '{', TokenType.LeftCurlyBracket },
                { '}', TokenType.RightCurlyBracket },
                { '\\', TokenType.Backslash },
                { '~', TokenType.Tilda },
                { '\n', TokenType.NewLine },
                { '\r', TokenType.CaretReturn },
                { '\'', TokenType.Apostrophe },
                { '-', TokenType.Dash },
                { '_', TokenType.Underscore },
                { '\t', TokenType.Tab },
                { '[', TokenType.LeftBracket },
                { ']', TokenType.RightBracket },
                { '*', TokenType.Asterisk },
                { '+', TokenType.Plus },
                { ':', TokenType.Colon },
                { ',', TokenType.Comma },
                { '/', TokenType.Slash },
                { '"', TokenType.Quotation },
                { '!', TokenType.Exclamation },
                { '.', TokenType.Dot },
                { '%', TokenType.Percent },
                { '&', TokenType.Ampersand },
                { ';', TokenType.Semicolon },
                { '<', TokenType.LessThen },
                { '>', TokenType.GreaterThen },
                { '=', TokenType.EqualsSign },
                { '?', TokenType.Question },
                { '@', TokenType.Address },
                { '|', TokenType.VerticalBar },
                { '`', TokenType.Backtick },
                { '^', TokenType.Circumflex },
                { '$', TokenType.Dollar },
                { '(', TokenType.LeftRoundBracket },
                { ')', TokenType.RightRoundBracket },
                { ' ', TokenType.Space }
            };

            // Primes the look-ahead with the first character. For empty text it goes straight to
            // the sentinel, so the first MoveNext returns false.
            MoveToNextChar();
        }
        
        public bool MoveNext()
        {
            if (_currentChar == Eot)
            {
                // Eof is reported only through Current. Each further call also returns false and
                // builds a new Eof token.
                _currentToken = new Token { Type = TokenType.Eof, StartIndex = _position };
                return false;
            }

            do
            {
                GetToken();
            } while ((_currentToken == null) && (_currentChar != Eot));

            return true;
        }

        public void Reset()
        {
            // Rereads the first character but leaves Current holding the last token until the next
            // MoveNext.
            _position = 0;
            MoveToNextChar();
        }

        public bool IsControlSign(char c)
        {
            return _controlSigns.ContainsKey(c);
        }

        private void GetToken()
        {
            // The table lookup comes before the digit test; char.IsDigit accepts any Unicode
            // decimal digit, not only 0-9.
            if (_controlSigns.TryGetValue(_currentChar, out TokenType type))
                _currentToken = new Token(type) { Value = _currentChar.ToString(), StartIndex = _position - 1 };
            else if (char.IsDigit(_currentChar))
                _currentToken = new Token(TokenType.Digit) { Value = _currentChar.ToString(), StartIndex = _position - 1 };
            else
                _currentToken = new Token(TokenType.Character) { Value = _currentChar.ToString(), StartIndex = _position - 1 };

            MoveToNextChar();
        }

        private void MoveToNextChar()
        {
            // Past the end, _position stays at _text.Length, which becomes the Eof token's
            // StartIndex.
            if (_position >= _text.Length)
            {
                _currentChar = Eot;
                return;
            }
            _currentChar = _text[_position];
            ++_position;
        }

        
        
        public void Dispose()
        {
        }

        object IEnumerator.Current => Current;
    }
}
