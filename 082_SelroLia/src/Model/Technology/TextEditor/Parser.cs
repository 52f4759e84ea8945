/*
 * Turns the token stream of a Tokenizer into a tree of text objects. The tree is a TextObject
 * whose items are paragraphs; the paragraphs hold words, numbers, formulas, tolerances, images,
 * tables, hyperlinks, symbols, CAD symbols, parameters, special tables and optional text. Parse
 * loads the first token and calls GetText, which loops until end of input and hands each construct
 * to a Get method chosen by the current token's type. All methods share one cursor, _currentToken,
 * which only NextToken moves; each method leaves it on the first token after what it read. Markup
 * that breaks its expected pattern is kept as a WordTextObject holding the raw text read so far,
 * so malformed input still yields text. Two fields pass state between calls: GetSpecialTable
 * leaves trailing text for GetText in _attachedTextToSpecialTable, and _optionalTextDepth tells a
 * nested GetText to stop at ']'.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SelroLia.Model.Technology.TextEditor.Tokens;

namespace SelroLia.Model.Technology.TextEditor
{
    /// <summary>
    /// Парсер разметки текста. 
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// Source of tokens; NextToken advances it and copies its Current into _currentToken.
        /// </summary>
        private readonly Tokenizer _tokenizer;
        /// <summary>
        /// Cursor shared by every parse method. It is null until Parse calls NextToken, and each
        /// Get method reads its construct starting here and leaves it on the following token.
        /// </summary>
        private Token _currentToken;
        /// <summary>
        /// Text that followed the last '|' of a special table. GetSpecialTable sets it, and GetText
        /// adds it right after the table and clears it, so it never carries over to a later table.
        /// </summary>
        private WordTextObject _attachedTextToSpecialTable;
        /// <summary>
        /// Number of GetOptionalText calls currently open. While it is above zero, GetText returns
        /// at ']' so the enclosing call can close the optional block; at zero, ']' is kept as an
        /// ordinary word.
        /// </summary>
        private int _optionalTextDepth;

        /// <summary>
        /// Конструктор парсера. 
        /// </summary>
        /// <param name="tokenizer">Токенайзер, с результатом которого работает парсер.</param>
        public Parser(Tokenizer tokenizer)
        {
            _tokenizer = tokenizer;
        }

        /// <summary>
        /// Осуществляет разбор размеченного текста.
        /// </summary>
        /// <returns>Абстрактное объектное дерево.</returns>
        public TextObjectBase Parse()
        {
            // The first token must be loaded before GetText, which reads _currentToken straight
            // away.
            NextToken();
            return GetText();
        }

        /// <summary>
        /// Builds one TextObject whose Index is the position of the first token read. It returns at
        /// end of input or, inside optional text, at a ']' that it leaves unconsumed for
        /// GetOptionalText; nested calls from GetOptionalText reuse this same loop.
        /// </summary>
        private TextObjectBase GetText()
        {
            var text = new TextObject { Index = _currentToken.StartIndex };
            ParagraphTextObject paragraph = null;

            while (_currentToken.Type != TokenType.Eof)
            {
                // Paragraphs are opened lazily, at the start and after a table, so a paragraph is
                // added only when a token is about to be placed in it; while paragraph is not null
                // it is the text's last item.
                if (paragraph == null)
                {
                    paragraph = new ParagraphTextObject();
                    text.Add(paragraph);
                }

                if (_currentToken.Type == TokenType.LessThen) // <
                {
                    // The '<' is consumed before the tag name, so tag methods start just past the
                    // name and rebuild "<name" in their own text.
                    NextToken();
                    var tagName = string.Empty;
                    if (_currentToken.Type == TokenType.Character)
                    {
                        tagName = GetString();
                    }

                    // No name after '<': "<$" opens a legacy image, "<<" opens a tolerance without
                    // a base, a lone '<' at end of input becomes a one-character word, and any
                    // other following token is kept together with the '<' as a two-character word.
                    if (string.IsNullOrEmpty(tagName))
                    {
                        if (_currentToken.Type == TokenType.Dollar)
                        {
                            paragraph.Add(GetLegacyImage());
                        }
                        else if (_currentToken.Type == TokenType.Eof)
                        {
                            // The current token is the end marker; its start minus one is used so
                            // the word covers the '<' just read.
                            var wordTextObject = new WordTextObject
                            {
                                Index = _currentToken.StartIndex - 1,
                                Length = 1,
                                Value = "<",
                            };
                            
                            paragraph.Add(wordTextObject);
                            break;
                        }
                        else if (_currentToken.Type == TokenType.LessThen)
                        {
                            // The current token is the second '<'. Passing "<" as the prefix makes
                            // the tolerance text start with both brackets and its Index fall on
                            // the first one.
                            paragraph.Add(GetTolerance("<"));
                        }
                        else
                        {
                            // Length is fixed at 2, the '<' plus the following token. That token
                            // is consumed here so the loop does not read it again.
                            var wordTextObject = new WordTextObject
                            {
                                Index = _currentToken.StartIndex - 1, 
                                Length = 2,
                                Value = "<" + _currentToken.Value
                            };
                            paragraph.Add(wordTextObject);
                            NextToken();
                        }
                    }
                    else if (tagName.Equals("img"))
                    {
                        paragraph.Add(GetImage());
                    }
                    else if (tagName.Equals("table"))
                    {
                        // GetTable yields a TableTextObject only for a complete "<table name>";
                        // anything else comes back as a word and stays inline in the paragraph.
                        var table = GetTable();
                        if (table is TableTextObject)
                        {
                            // The open paragraph is the text's last item. When it is still empty,
                            // the table takes its slot instead of leaving an empty paragraph
                            // before it.
                            if (paragraph.TextObjects.Count == 0)
                            {
                                text.TextObjects[text.TextObjects.Count - 1] = table;
                            }
                            else
                            {
                                text.Add(table);
                            }

                            // Content after the table starts a fresh paragraph on the next pass.
                            paragraph = null;
                        }
                        else
                        {
                            paragraph.Add(table);
                        }
                    }
                    else if (tagName.Equals("a"))
                    {
                        paragraph.Add(GetHyperLink());
                    }
                    else if (tagName.Equals("symbol"))
                    {
                        paragraph.Add(GetTechnologicalSymbol());
                    }
                    else
                    {
                        // Unknown tag names are kept as the plain text "<name"; the token that
                        // ended the name is left for the loop.
                        var wordTextObject = new WordTextObject
                        {
                            Index = _currentToken.StartIndex - tagName.Length,
                            Length = tagName.Length + 1,
                            Value = "<" + tagName
                        };
                        paragraph.Add(wordTextObject);
                    }
                }
                else if (_currentToken.Type == TokenType.Dollar) // $
                {
                    var formula = GetFormula();
                    paragraph.Add(formula);
                }
                else if (_currentToken.Type == TokenType.Percent) // %
                {
                    var cadSymbol = GetCadSymbol();
                    paragraph.Add(cadSymbol);
                }
                else if (_currentToken.Type == TokenType.Character || _currentToken.Type == TokenType.Digit)
                {
                    // A word or number may be followed by '(' and then by a tolerance
                    // "<<top^bottom>>", which then uses the word or number as its base.
                    TextObjectBase textObject;
                    if (_currentToken.Type == TokenType.Character)
                    {
                        textObject = GetWord();
                    }
                    else
                    {
                        textObject = GetNumber();
                    }

                    // The '(' is folded into the base so that "d(<<...>>)" parses as one
                    // tolerance; the matching ')' is folded in after the tolerance below.
                    if (_currentToken.Type == TokenType.LeftRoundBracket) // (
                    {
                        textObject.Value += "(";
                        textObject.Length += 1;

                        NextToken();
                    }

                    if (_currentToken.Type == TokenType.LessThen) // <<
                    {
                        // The prefix is empty because the current token is the first '<' of the
                        // pair; GetTolerance reads the second itself.
                        var tolerance = GetTolerance("");
                        var toleranceTextObject = tolerance as ToleranceTextObject;
                        if (toleranceTextObject != null)
                        {
                            // Merges the base into the tolerance. Example: "10<<+0.1^-0.2>>" gives
                            // base "10" of Length 2 and tolerance "<<+0.1^-0.2>>" of Length 13.
                            // The result has the base's Index, Length 15, Value "10<<+0.1^-0.2>>",
                            // TopValue "+0.1" and BottomValue "-0.2".
                            toleranceTextObject.ToleranceBase = textObject.Value;

                            toleranceTextObject.Index = textObject.Index;
                            toleranceTextObject.Length = textObject.Length + toleranceTextObject.Length;
                            toleranceTextObject.Value = textObject.Value + toleranceTextObject.Value;

                            // A closing ')' is taken into the tolerance only after a successful
                            // merge; after a failed one it stays for the loop.
                            if (_currentToken.Type == TokenType.RightRoundBracket) // )
                            {
                                toleranceTextObject.Value += ")";
                                toleranceTextObject.Length += 1;

                                NextToken();
                            }
                        }
                        else
                        {
                            // The tolerance failed and came back as a word, so the base and the
                            // raw text are added as two separate words, base first.
                            paragraph.Add(textObject);
                        }

                        paragraph.Add(tolerance);
                    }
                    else
                    {
                        paragraph.Add(textObject);
                    }
                }
                else if (_currentToken.Type == TokenType.VerticalBar) // |
                {
                    // GetSpecialTable may return a table and leave trailing text in
                    // _attachedTextToSpecialTable. That text is added right after the table so the
                    // original order is kept.
                    paragraph.Add(GetSpecialTable());

                    if (_attachedTextToSpecialTable != null)
                    {
                        paragraph.Add(_attachedTextToSpecialTable);
                        _attachedTextToSpecialTable = null;
                    }
                }
                else if (_currentToken.Type == TokenType.LeftCurlyBracket) // {
                {
                    paragraph.Add(GetParameter());
                }
                else if (_currentToken.Type == TokenType.LeftBracket) // [
                {
                    // GetOptionalText consumes '[' and its closing ']'. It returns either an
                    // OptionalTextObject or, if input ends first, the nested text itself.
                    paragraph.Add(GetOptionalText());
                }
                else if (_currentToken.Type == TokenType.CaretReturn)
                {
                    // A carriage return needs the next token to decide its meaning: with '\n' it
                    // is a line break, and with anything else both characters are kept as a word.
                    var startIndex = _currentToken.StartIndex;
                    NextToken();

                    if (_currentToken.Type != TokenType.NewLine)
                    {
                        // Index is the carriage return's own position, saved before advancing.
                        var wordTextObject = new WordTextObject
                        {
                            Index = startIndex,
                            Length = 2,
                            Value = "\r" + _currentToken.Value,
                        };
                        paragraph.Add(wordTextObject);
                        NextToken();
                    }
                    else if (text.TextObjects.Count >= 2 && text.TextObjects[text.TextObjects.Count - 2] is TableTextObject && paragraph.TextObjects.Count == 0)
                    {
                        NextToken();
                    }
                    else // абзац
                    {
                        // Any other line break starts a new paragraph, so two line breaks in a row
                        // leave an empty paragraph between them.
                        paragraph = new ParagraphTextObject();
                        text.Add(paragraph);
                        NextToken();
                    }
                }
                else if (_currentToken.Type == TokenType.RightBracket && _optionalTextDepth > 0) // ]
                {
                    // ']' closes optional text and is not consumed here; at top level it is kept
                    // as a word.
                    break;
                }
                else
                {
                    // Every other token, such as a space, punctuation or a ']' outside optional
                    // text, becomes a one-character word and is consumed.
                    var wordTextObject = new WordTextObject
                    {
                        Index = _currentToken.StartIndex,
                        Length = 1,
                        Value = _currentToken.Value
                    };
                    paragraph.Add(wordTextObject);

                    NextToken();
                }
            }

            return text;
        }

        /// <summary>
        /// Reads the rest of `&lt;symbol Name="value"&gt;`, starting just past "symbol". Spaces are
        /// allowed before Name and around '=', but none between the closing quote and '&gt;'. The
        /// attribute name must be exactly "Name". On a mismatch it returns a word of the markup
        /// read so far and consumes one more token; at end of input inside the quotes it returns
        /// the word without advancing. Example: `&lt;symbol Name="diam"&gt;` gives Name and Value
        /// "diam", the whole tag as FullText, and Length 20.
        /// </summary>
        private TextObjectBase GetTechnologicalSymbol()
        {
            var operatorBuilder = new StringBuilder();
            operatorBuilder.Append("<symbol");
            // The current token sits right after "<symbol", so stepping back seven characters
            // gives the start.
            var startIndex = _currentToken.StartIndex - operatorBuilder.Length;

            while (_currentToken.Type == TokenType.Space)
            {
                operatorBuilder.Append(_currentToken.Value);
                NextToken();
            }

            if (_currentToken.Type != TokenType.Character)
            {
                var wordTextObject = new WordTextObject
                {
                    Value = operatorBuilder.ToString(),
                    Index = startIndex,
                    Length = operatorBuilder.Length
                };
                NextToken();
                return wordTextObject;
            }

            //объявление обязательного параметра name
            var attribute = GetString();
            operatorBuilder.Append(attribute);
            if (!attribute.Equals("Name"))
            {
                var wordTextObject = new WordTextObject
                {
                    Value = operatorBuilder.ToString(),
                    Index = startIndex,
                    Length = operatorBuilder.Length
                };
                NextToken();
                return wordTextObject;
            }

            //пробелы перед знаком равенства
            while (_currentToken.Type == TokenType.Space)
            {
                operatorBuilder.Append(_currentToken.Value);
                NextToken();
            }

            if (_currentToken.Type != TokenType.EqualsSign)
            {
                var wordTextObject = new WordTextObject
                {
                    Value = operatorBuilder.ToString(),
                    Index = startIndex,
                    Length = operatorBuilder.Length
                };
                NextToken();
                return wordTextObject;
            }

            operatorBuilder.Append(_currentToken.Value);
            NextToken();

            while (_currentToken.Type == TokenType.Space)
            {
                operatorBuilder.Append(_currentToken.Value);
                NextToken();
            }

            if (_currentToken.Type != TokenType.Quotation)
            {
                var wordTextObject = new WordTextObject
                {
                    Value = operatorBuilder.ToString(),
                    Index = startIndex,
                    Length = operatorBuilder.Length
                };
                NextToken();
                return wordTextObject;
            }

            operatorBuilder.Append(_currentToken.Value);
            NextToken();

            // Everything up to the next quote, spaces included, goes into the name.
            var nameBuilder = new StringBuilder();
            while (_currentToken.Type != TokenType.Quotation)
            {
                if (_currentToken.Type == TokenType.Eof)
                {
                    operatorBuilder.Append(nameBuilder);
                    return new WordTextObject{Value = operatorBuilder.ToString(),
                        Index = startIndex,
                        Length = operatorBuilder.Length };
                }
                
                nameBuilder.Append(_currentToken.Value);
                NextToken();
            }

            operatorBuilder.Append(nameBuilder);
            operatorBuilder.Append(_currentToken.Value);
            NextToken();

           
            //error
            if (_currentToken.Type != TokenType.GreaterThen)
            {
                var wordTextObject = new WordTextObject
                {
                    Value = operatorBuilder.ToString(),
                    Index = startIndex,
                    Length = operatorBuilder.Length
                };
                NextToken();
                return wordTextObject;
            }
           
            NextToken();

            operatorBuilder.Append(">");

            var symbol = new SymbolTextObject
            {
                Index = startIndex,
                Name = nameBuilder.ToString(),
                Length = operatorBuilder.Length,
                FullText = operatorBuilder.ToString(),
                Value= nameBuilder.ToString()
            };
            
            return symbol;
        }

        /// <summary>
        /// A word is the run of consecutive Character and Digit tokens, so "M10" is one word;
        /// Length is the length of the joined text.
        /// </summary>
        private TextObjectBase GetWord()
        {
            var startIndex = _currentToken.StartIndex;
            var value = GetString();
            return new WordTextObject { Index = startIndex, Length = value.Length, Value = value };
        }

        /// <summary>
        /// Reads "%%", then a marker token, "&lt;&lt;", a first part up to '&gt;', the '&gt;', a
        /// second part up to '&gt;', and the closing '&gt;'. For example "%%L&lt;&lt;A&gt;B&gt;"
        /// becomes a CadSymbolObject with that Value and Length 9. A Character marker other than
        /// 'l' or 'L' ends it as a plain word, as does any other token out of place; that token is
        /// appended and consumed, so the word covers it.
        /// </summary>
        private TextObjectBase GetCadSymbol()
        {
            var startIndex = _currentToken.StartIndex;
            var builder = new StringBuilder();
            builder.Append("%");
            NextToken();

            // A single '%' is kept with its following token as a two-part word.
            if (_currentToken.Type != TokenType.Percent)
            {
                builder.Append(_currentToken.Value);
                var wordTextObject = new WordTextObject { Value = builder.ToString(), Index = startIndex, Length = builder.Length };
                NextToken();
                return wordTextObject;
            }
            builder.Append("%");
            NextToken();

            if (_currentToken.Type == TokenType.Character && _currentToken.Value != "l" && _currentToken.Value != "L")
            {
                builder.Append(_currentToken.Value);
                var wordTextObject = new WordTextObject { Value = builder.ToString(), Index = startIndex, Length = builder.Length };
                NextToken();
                return wordTextObject;
            }

            builder.Append(_currentToken.Value);
            NextToken();

            if (_currentToken.Type != TokenType.LessThen)
            {
                builder.Append(_currentToken.Value);
                var wordTextObject = new WordTextObject { Value = builder.ToString(), Index = startIndex, Length = builder.Length };
                NextToken();
                return wordTextObject;
            }
            builder.Append("<");
            NextToken();

            if (_currentToken.Type != TokenType.LessThen)
            {
                builder.Append(_currentToken.Value);
                var wordTextObject = new WordTextObject { Value = builder.ToString(), Index = startIndex, Length = builder.Length };
                NextToken();
                return wordTextObject;
            }

            builder.Append("<");
            NextToken();

            if (_currentToken.Type != TokenType.Character)
            {
                builder.Append(_currentToken.Value);
                var wordTextObject = new WordTextObject { Value = builder.ToString(), Index = startIndex, Length = builder.Length };
                NextToken();
                return wordTextObject;
            }

            // The first part may hold any tokens up to '>'; only end of input stops it early.
            while (_currentToken.Type != TokenType.GreaterThen)
            {
                builder.Append(_currentToken.Value);
                NextToken();
                if (_currentToken.Type == TokenType.Eof) break;
            }

            // This is reached only at end of input.
            if (_currentToken.Type != TokenType.GreaterThen)
            {
                builder.Append(_currentToken.Value);
                var wordTextObject = new WordTextObject { Value = builder.ToString(), Index = startIndex, Length = builder.Length };
                NextToken();
                return wordTextObject;
            }
            builder.Append(">");
            NextToken();

            if (_currentToken.Type != TokenType.Character)
            {
                builder.Append(_currentToken.Value);
                var wordTextObject = new WordTextObject { Value = builder.ToString(), Index = startIndex, Length = builder.Length };
                NextToken();
                return wordTextObject;
            }

            while (_currentToken.Type != TokenType.GreaterThen)
            {
                builder.Append(_currentToken.Value);
                NextToken();
                if (_currentToken.Type == TokenType.Eof) break;
            }

            while (_currentToken.Type == TokenType.Semicolon)
            {
                builder.Append(_currentToken.Value);
                NextToken();

                if (_currentToken.Type != TokenType.Character) break;
                
                while (_currentToken.Type != TokenType.Semicolon)
                {
                    builder.Append(_currentToken.Value);
                    NextToken();

                    if (_currentToken.Type == TokenType.Eof) break;
                }
            }

            if (_currentToken.Type != TokenType.GreaterThen)
            {
                builder.Append(_currentToken.Value);
                var wordTextObject = new WordTextObject { Value = builder.ToString(), Index = startIndex, Length = builder.Length };
                NextToken();
                return wordTextObject;
            }

            builder.Append(">");
            NextToken();

            return new CadSymbolObject
            {
                Index = startIndex,
                Length = builder.Length,
                Value = builder.ToString()
            };
        }

        /// <summary>
        /// Text between two '$' becomes a formula whose Value omits the dollars and whose Length
        /// counts them: "$x+1$" gives Value "x+1" and Length 5. Without a closing '$', the gathered
        /// text is returned as a word whose Length is one more than its value, to account for the
        /// opening '$'.
        /// </summary>
        private TextObjectBase GetFormula()
        {
            var result = new StringBuilder();
            int startIndex = _currentToken.StartIndex;

            if (_currentToken.Type == TokenType.Dollar)
            {
                NextToken();

                while (_currentToken.Type != TokenType.Dollar)
                {
                    result.Append(_currentToken.Value);
                    NextToken();

                    if (_currentToken.Type == TokenType.Eof) break;
                }
            }

            if (_currentToken.Type != TokenType.Dollar)
            {
                NextToken();
                return new WordTextObject
                {
                    Index = startIndex,
                    Value = result.ToString(),
                    Length = result.Length + 1
                };
            }

            NextToken();
            return new FormulaObject { Index = startIndex, Value = $"{result}", Length = result.Length + 2 };

        }

        /// <summary>
        /// Reads "&lt;&lt;top^bottom&gt;&gt;" starting at a '&lt;', with prefix placed in front of
        /// the text. Top is every token before '^', bottom is every token before the first '&gt;',
        /// and both closing '&gt;' are required. Index is one before the current token; callers
        /// that merge a base overwrite it. On failure the text read so far is returned as a word,
        /// and the token that stopped it is left for GetText.
        /// </summary>
        private TextObjectBase GetTolerance(string prefix)
        {
            var operatorBuilder = new StringBuilder();
            var startIndex = _currentToken.StartIndex - 1;

            var topValueBuilder = new StringBuilder();
            var bottomValueBuilder = new StringBuilder();

            operatorBuilder.Append(prefix + "<");
            NextToken();

            // Takes a second '<' if present; when called with an empty prefix, this is the pair's
            // second bracket.
            if (_currentToken.Type == TokenType.LessThen)
            {
                operatorBuilder.Append("<");
                NextToken();
            }

            while (_currentToken.Type != TokenType.Circumflex)
            {
                operatorBuilder.Append(_currentToken.Value);
                topValueBuilder.Append(_currentToken.Value);
                NextToken();
                if (_currentToken.Type == TokenType.Eof) break;
            }

            if (_currentToken.Type != TokenType.Circumflex)
            {
                return new WordTextObject {Index = startIndex, Value = operatorBuilder.ToString(), Length = operatorBuilder.Length};
            }

            operatorBuilder.Append(_currentToken.Value);
            NextToken();

            // The bottom value ends at the first '>', so "<<1^2>>" yields top "1" and bottom "2".
            while (_currentToken.Type != TokenType.GreaterThen)
            {
                operatorBuilder.Append(_currentToken.Value);
                bottomValueBuilder.Append(_currentToken.Value);
                NextToken();
                if (_currentToken.Type == TokenType.Eof) break;
            }

            if (_currentToken.Type != TokenType.GreaterThen)
            {
                return new WordTextObject {Index = startIndex, Value = operatorBuilder.ToString(), Length = operatorBuilder.Length};
            }

            operatorBuilder.Append(_currentToken.Value);
            NextToken();

            if (_currentToken.Type != TokenType.GreaterThen)
            {
                return new WordTextObject {Index = startIndex, Value = operatorBuilder.ToString(), Length = operatorBuilder.Length};
            }

            operatorBuilder.Append(_currentToken.Value);
            NextToken();

            return new ToleranceTextObject
            {
                Index = startIndex,
                Value = operatorBuilder.ToString(),
                Length = operatorBuilder.Length,
                TopValue = topValueBuilder.ToString(),
                BottomValue = bottomValueBuilder.ToString()
            };
        }

        /// <summary>
        /// Reads the rest of `&lt;a href="url"&gt;text&lt;/a&gt;`, starting just past "a". Spaces
        /// are allowed around '=', after both quotes, after '&gt;' and around "/a". The attribute
        /// must be exactly "href", and the link text runs to the next '&lt;'. Any mismatch returns
        /// a word of the markup read so far and leaves the offending token for GetText. Example:
        /// `&lt;a href="doc"&gt;see&lt;/a&gt;` gives Link "doc", Value "see" and the whole markup
        /// as FullText; Length is not set here.
        /// </summary>
        private TextObjectBase GetHyperLink()
        {
            var operatorBuilder = new StringBuilder();
            // Stepping back two characters from the token after "a" gives the position of the '<'.
            var startIndex = _currentToken.StartIndex - 2;

            operatorBuilder.Append("<a");

            while (_currentToken.Type == TokenType.Space)
            {
                operatorBuilder.Append(_currentToken.Value);
                NextToken();
            }

            if (_currentToken.Type != TokenType.Character)
            {
                return new WordTextObject { Index = startIndex, Length = operatorBuilder.Length, Value = operatorBuilder.ToString() };
            }

            //объявление обязательного параметра href
            var attribute = GetString();
            operatorBuilder.Append(attribute);
            if (!attribute.Equals("href"))
            {
                return new WordTextObject { Index = startIndex, Length = operatorBuilder.Length, Value = operatorBuilder.ToString() };
            }

            //пробелы перед знаком равенства
            while (_currentToken.Type == TokenType.Space)
            {
                operatorBuilder.Append(_currentToken.Value);
                NextToken();
            }

            if (_currentToken.Type != TokenType.EqualsSign)
            {
                return new WordTextObject { Index = startIndex, Length = operatorBuilder.Length, Value = operatorBuilder.ToString() };
            }

            operatorBuilder.Append("=");
            NextToken();

            //пробелы после знака равенства
            while (_currentToken.Type == TokenType.Space)
            {
                operatorBuilder.Append(_currentToken.Value);
                NextToken();
            }

            if (_currentToken.Type != TokenType.Quotation)
            {
                return new WordTextObject { Index = startIndex, Length = operatorBuilder.Length, Value = operatorBuilder.ToString() };
            }

            operatorBuilder.Append("\"");
            NextToken();

            //пробелы после открывающейся кавычки
            while (_currentToken.Type == TokenType.Space)
            {
                operatorBuilder.Append(_currentToken.Value);
                NextToken();
            }

            // Spaces right after the opening quote are kept in the full text but not in the link.
            var urlBuilder = new StringBuilder();
            while (_currentToken.Type != TokenType.Quotation)
            {
                urlBuilder.Append(_currentToken.Value);
                NextToken();
                if (_currentToken.Type == TokenType.Eof)
                {
                    operatorBuilder.Append(urlBuilder);
                    return new WordTextObject { Index = startIndex, Length = operatorBuilder.Length, Value = operatorBuilder.ToString() };
                }
            }

            operatorBuilder.Append(urlBuilder);
            operatorBuilder.Append("\"");
            NextToken();

            //пробелы после закрывающейся кавычки
            while (_currentToken.Type == TokenType.Space)
            {
                operatorBuilder.Append(_currentToken.Value);
                NextToken();
            }

            if (_currentToken.Type != TokenType.GreaterThen)
            {
                return new WordTextObject { Index = startIndex, Length = operatorBuilder.Length, Value = operatorBuilder.ToString() };
            }

            operatorBuilder.Append(">");
            NextToken();

            while (_currentToken.Type == TokenType.Space)
            {
                operatorBuilder.Append(_currentToken.Value);
                NextToken();
            }

            // Spaces after '>' go to the full text only; the link text is every token up to the
            // next '<'.
            var textLinkBuilder = new StringBuilder();
            while (_currentToken.Type != TokenType.LessThen)
            {
                textLinkBuilder.Append(_currentToken.Value);
                NextToken();
                if (_currentToken.Type == TokenType.Eof)
                {
                    operatorBuilder.Append(textLinkBuilder);
                    return new WordTextObject { Index = startIndex, Length = operatorBuilder.Length, Value = operatorBuilder.ToString() };
                }
            }

            operatorBuilder.Append(textLinkBuilder);
            operatorBuilder.Append("<");
            NextToken();

            if (_currentToken.Type != TokenType.Slash)
            {
                return new WordTextObject { Index = startIndex, Length = operatorBuilder.Length, Value = operatorBuilder.ToString() };
            }

            operatorBuilder.Append("/");
            NextToken();

            while (_currentToken.Type == TokenType.Space)
            {
                operatorBuilder.Append(_currentToken.Value);
                NextToken();
            }

            if (_currentToken.Type != TokenType.Character || _currentToken.Value != "a")
            {
                return new WordTextObject { Index = startIndex, Length = operatorBuilder.Length, Value = operatorBuilder.ToString() };
            }

            operatorBuilder.Append("a");
            NextToken();

            while (_currentToken.Type == TokenType.Space)
            {
                operatorBuilder.Append(_currentToken.Value);
                NextToken();
            }

            if (_currentToken.Type != TokenType.GreaterThen)
            {
                return new WordTextObject { Index = startIndex, Length = operatorBuilder.Length, Value = operatorBuilder.ToString() };
            }

            operatorBuilder.Append(">");
            NextToken();

            var link = new HyperLinkTextObject
            {
                Index = startIndex,
                Value = textLinkBuilder.ToString(),
                Link = urlBuilder.ToString(),
                FullText = operatorBuilder.ToString()
            };

            return link;
        }

        /// <summary>
        /// Parses a bar-separated row such as "|a|b|". Words, numbers, CAD symbols and symbol tags
        /// queue up until the next '|', which turns them into a column. Length starts at 1 for the
        /// opening bar and grows by each column's text plus its closing bar, so "|a|b|" has two
        /// columns and Length 5. The first token of any other kind ends the row and is left for
        /// GetText. A '|' with no closing bar gives the word "|" followed by the text read.
        /// </summary>
        private TextObjectBase GetSpecialTable()
        {
            var startIndex = _currentToken.StartIndex;

            SpecialTableTextObject table = null;
            // Holds the elements read since the last '|'; operatorBuilder holds their text for the
            // length count and for any trailing word.
            var internalContent = new Queue<TextObjectBase>();

            var operatorBuilder = new StringBuilder();
            TextObjectBase element;

            // Consumes the opening bar; the table object is created only when a second bar closes
            // the first column.
            NextToken();

            while (true)
            {
                if (_currentToken.Type == TokenType.Character)
                {
                    var word = GetString();
                    element = new WordTextObject { Length = word.Length, Value = word };
                    internalContent.Enqueue(element);
                    operatorBuilder.Append(word);
                }
                else if (_currentToken.Type == TokenType.Percent)
                {
                    var cadSymbol = GetCadSymbol();
                    element = cadSymbol;
                    internalContent.Enqueue(element);
                    operatorBuilder.Append(cadSymbol.Value);
                }
                else if (_currentToken.Type == TokenType.LessThen)
                {
                    // A '<' is consumed together with its tag name; only "symbol" adds an element,
                    // and other names add nothing before the loop goes on.
                    NextToken();
                    var tagName = GetString();

                    if (tagName.Equals("symbol"))
                    {
                        element = GetTechnologicalSymbol();
                        operatorBuilder.Append(element.Value);
                        internalContent.Enqueue(element);
                    }

                    continue;
                }
                else if (_currentToken.Type == TokenType.Digit)
                {
                    element = GetNumber();
                    internalContent.Enqueue(element);
                    operatorBuilder.Append(element.Value);
                }
                else if (_currentToken.Type == TokenType.VerticalBar)
                {
                    if (table == null)
                    {
                        table = new SpecialTableTextObject { Index = startIndex, Length = 1 };
                    }

                    var column = new ColumnTextObject();
                    while (internalContent.Count > 0)
                    {
                        column.Add(internalContent.Dequeue());
                    }

                    table.Add(column);
                    table.Length += operatorBuilder.Length + 1;
                    operatorBuilder.Clear();
                    NextToken();
                }
                else
                {
                    break;
                }
            }

            if (table == null)
            {
                return new WordTextObject { Index = startIndex, Length = operatorBuilder.Length + 1, Value = $"|{operatorBuilder}" };
            }

            // Text after the last bar does not form a column: its elements stay out of the table
            // and only its text is passed on, placed right after the table. Example: "|a|b " gives
            // one column [a], Length 3, and a trailing word "b" at Index start + 3.
            if (operatorBuilder.Length > 0)
            {
                _attachedTextToSpecialTable = new WordTextObject();
                _attachedTextToSpecialTable.Index = startIndex + table.Length;
                _attachedTextToSpecialTable.Length = operatorBuilder.Length;
                _attachedTextToSpecialTable.Value = operatorBuilder.ToString();
            }

            return table;
        }

        /// <summary>
        /// Reads the rest of "&lt;img name&gt;", starting just past "img": spaces, then a name of
        /// Character and Digit tokens, then '&gt;' at once. Example: "&lt;img pic1&gt;" gives Name
        /// and Value "pic1", the whole tag as FullText, and Length 10. On a mismatch it returns a
        /// word of the tag read so far and consumes the token that broke the pattern.
        /// </summary>
        private TextObjectBase GetImage()
        {
            var operatorBuilder = new StringBuilder();
            operatorBuilder.Append("<img");
            // Stepping back four characters from the token after "img" gives the position of the
            // '<'.
            var startIndex = _currentToken.StartIndex - operatorBuilder.Length;

            while (_currentToken.Type == TokenType.Space)
            {
                operatorBuilder.Append(_currentToken.Value);
                NextToken();
            }

            if (_currentToken.Type != TokenType.Character && _currentToken.Type != TokenType.Digit)
            {
                var wordTextObject = new WordTextObject
                {
                    Value = operatorBuilder.ToString(),
                    Index = startIndex,
                    Length = operatorBuilder.Length
                };
                NextToken();
                return wordTextObject;
            }

            var name = GetString();
            operatorBuilder.Append(name);

            if (_currentToken.Type != TokenType.GreaterThen)
            {
                var wordTextObject = new WordTextObject
                {
                    Value = operatorBuilder.ToString(),
                    Index = startIndex,
                    Length = operatorBuilder.Length
                };
                NextToken();
                return wordTextObject;
            }

            NextToken();
            operatorBuilder.Append(">");

            var image = new ImageTextObject
            {
                Index = startIndex,
                Name = name,
                Length = operatorBuilder.Length,
                FullText = operatorBuilder.ToString(),
                Value = name
            };

            return image;
        }

        /// <summary>
        /// Reads "&lt;$", an optional name, '.' and '&gt;', starting on the '$' that follows an
        /// already consumed '&lt;'. The resulting ImageTextObject carries only Index and Length,
        /// with no name. A mismatch returns the text read so far as a word and consumes the
        /// offending token.
        /// </summary>
        private TextObjectBase GetLegacyImage()
        {
            // The '<' sits one character before the '$'.
            var startIndex = _currentToken.StartIndex - 1;

            NextToken();
            var image = new StringBuilder();
            image.Append("<$");

            if (_currentToken.Type == TokenType.Character)
            {
                image.Append(GetString());
            }

            if (_currentToken.Type != TokenType.Dot)
            {
                var wordTextObject = new WordTextObject { Value = image.ToString(), Index = startIndex, Length = image.Length };
                NextToken();
                return wordTextObject;
            }

            image.Append("");

            NextToken();

            if (_currentToken.Type != TokenType.GreaterThen)
            {
                var wordTextObject = new WordTextObject { Value = image.ToString(), Index = startIndex, Length = image.Length };
                NextToken();
                return wordTextObject;
            }

            image.Append(">");
            NextToken();

            return new ImageTextObject { Index = startIndex, Length = image.Length };
        }

        /// <summary>
        /// Reads the rest of "&lt;table name&gt;", starting just past "table". Spaces before the
        /// name are skipped and not added to the text, but Length is taken from positions, from the
        /// '&lt;' to the '&gt;', so it covers them: for "&lt;table  t1&gt;" Length is 11 while
        /// Value is "t1". A mismatch returns "&lt;table" plus any name as a word and consumes the
        /// offending token.
        /// </summary>
        private TextObjectBase GetTable()
        {
            var operatorBuilder = new StringBuilder();
            operatorBuilder.Append("<table");
            var startIndex = _currentToken.StartIndex - operatorBuilder.Length;

            while (_currentToken.Type == TokenType.Space)
            {
                NextToken();
            }

            if (_currentToken.Type != TokenType.Character && _currentToken.Type != TokenType.Digit)
            {
                var wordTextObject = new WordTextObject
                {
                    Value = operatorBuilder.ToString(),
                    Index = startIndex,
                    Length = operatorBuilder.Length
                };
                NextToken();
                return wordTextObject;
            }

            var name = GetString();
            operatorBuilder.Append(name);

            if (_currentToken.Type != TokenType.GreaterThen)
            {
                var wordTextObject = new WordTextObject
                {
                    Value = operatorBuilder.ToString(),
                    Index = startIndex,
                    Length = operatorBuilder.Length
                };

                NextToken();
                return wordTextObject;
            }

            // The position of '>' is saved before advancing; it marks the end of the table's span.
            var endIndex = _currentToken.StartIndex;
            NextToken();

            return new TableTextObject()
            {
                Index = startIndex,
                Length = endIndex - startIndex + 1,
                Value = name,
            };
        }

        /// <summary>
        /// Reads "{name}" into a ParameterTextObject whose Name is the inner text and whose Value
        /// and Length cover the braces: "{d1}" gives Length 4. Everything between the braces,
        /// spaces included, becomes the name. Empty braces "{}" become a word, and without a
        /// closing brace the text read up to end of input becomes a word.
        /// </summary>
        private TextObjectBase GetParameter()
        {
            var startIndex = _currentToken.StartIndex;
            var fullTextBuilder = new StringBuilder();
            var nameBuilder = new StringBuilder();

            fullTextBuilder.Append("{");

            NextToken();

            while (_currentToken.Type != TokenType.RightCurlyBracket)
            {
                nameBuilder.Append(_currentToken.Value);
                fullTextBuilder.Append(_currentToken.Value);
                NextToken();
                if (_currentToken.Type == TokenType.Eof) break;
            }

            if (_currentToken.Type == TokenType.RightCurlyBracket)
            {
                NextToken();
                fullTextBuilder.Append("}");

                if (nameBuilder.Length == 0)
                {
                    return new WordTextObject
                    {
                        Value = fullTextBuilder.ToString(),
                        Index = startIndex,
                        Length = fullTextBuilder.Length
                    };
                }

                return new ParameterTextObject
                {
                    Index = startIndex,
                    Length = fullTextBuilder.Length,
                    Value = fullTextBuilder.ToString(),
                    Name = nameBuilder.ToString()
                };
            }

            var wordTextObject = new WordTextObject
            {
                Value = fullTextBuilder.ToString(),
                Index = startIndex,
                Length = fullTextBuilder.Length
            };
            NextToken();

            return wordTextObject;
        }

        /// <summary>
        /// Consumes '[' and parses up to the matching ']' with a nested GetText; the depth counter
        /// makes the nested loop stop at ']', and inner brackets nest because each level adds its
        /// own increment. When ']' is found, its items are moved into an OptionalTextObject with
        /// each paragraph marked ContinuePreviousParagraph, and the ']' is consumed. At end of
        /// input the nested TextObject itself is returned.
        /// </summary>
        private TextObjectBase GetOptionalText()
        {
            NextToken();

            _optionalTextDepth++;
            var textObject = GetText();
            // The counter is restored before the token check so an outer optional block still sees
            // its own depth.
            _optionalTextDepth--;

            if (_currentToken.Type == TokenType.RightBracket)
            {
                var optionalText = new OptionalTextObject();
                // Index is taken from the closing ']'.
                optionalText.Index = _currentToken.StartIndex;

                foreach (var innerObject in textObject.TextObjects)
                {
                    var paragraph = innerObject as ParagraphTextObject;
                    if (paragraph != null)
                    {
                        paragraph.ContinuePreviousParagraph = true;
                    }

                    optionalText.Add(innerObject);
                }

                NextToken();

                return optionalText;
            }

            NextToken();

            return textObject;
        }

        /// <summary>
        /// Reads digits, then at most one ',' or '.' with further digits, then an optional exponent
        /// 'e' with an optional sign and digits, so "1.5e-3" is read whole. A separator or 'e' is
        /// kept even with no digits after it, so "12," gives "12,". The result is a WordTextObject.
        /// </summary>
        private WordTextObject GetNumber()
        {
            var startIndex = _currentToken.StartIndex;
            var builder = new StringBuilder();

            while (_currentToken.Type == TokenType.Digit)
            {
                builder.Append(_currentToken.Value);
                NextToken();
            }

            if (_currentToken.Type == TokenType.Comma || _currentToken.Type == TokenType.Dot)
            {
                builder.Append(_currentToken.Value);
                NextToken();

                while (_currentToken.Type == TokenType.Digit)
                {
                    builder.Append(_currentToken.Value);
                    NextToken();
                }
            }

            // Only a lowercase 'e' starts an exponent.
            if (_currentToken.Type == TokenType.Character && _currentToken.Value.Equals("e"))
            {
                builder.Append(_currentToken.Value);
                NextToken();

                if (_currentToken.Type == TokenType.Dash)
                {
                    builder.Append(_currentToken.Value);
                    NextToken();
                }else if (_currentToken.Type == TokenType.Plus)
                {
                    builder.Append(_currentToken.Value);
                    NextToken();
                }

                while (_currentToken.Type == TokenType.Digit)
                {
                    builder.Append(_currentToken.Value);
                    NextToken();
                }
            }

            var value = builder.ToString();

            return new WordTextObject { Index = startIndex, Length = builder.Length, Value = value };
        }

        /// <summary>
        /// Joins consecutive Character and Digit tokens; returns an empty string without advancing
        /// when the current token is neither.
        /// </summary>
        private string GetString()
        {
            var builder = new StringBuilder();
            
            while (_currentToken.Type == TokenType.Character || _currentToken.Type == TokenType.Digit)
            {
                builder.Append(_currentToken.Value);
                NextToken();
            }

            return builder.ToString();
        }

        /// <summary>
        /// The only place the cursor moves. End of input is recognised through the Eof token type
        /// rather than through MoveNext's return value.
        /// </summary>
        private void NextToken()
        {
            _tokenizer.MoveNext();
            _currentToken = _tokenizer.Current;
        }
    }

    /// <summary>
    /// Текстовый объект специальной таблицы.
    /// </summary>
    [Serializable]
    public sealed class SpecialTableTextObject : WordTextObject
    {
        public SpecialTableTextObject() :base()
        {
        }

        /// <summary>
        /// Calls the visitor's Visit overload for SpecialTableTextObject, so visitors can handle
        /// special tables apart from the plain words they derive from.
        /// </summary>
        public override void Accept(Model.Technology.Common.Interfaces.IMarkdownObjectsVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
