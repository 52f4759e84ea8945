/*
 * Turns words and operator characters scanned from macro code into a tree of code blocks,
 * attaching each new block to the block built so far. The public TryParseWord first checks a
 * single-fragment word against the comparison keywords ==, is, !=, not and null. Any other word
 * goes to each language in turn, with string, double and int constants as the fallback. The
 * private TryParseWord overload decides where the new block goes: an operator takes the current
 * block as its left side, while a value fills an operator's right side, the next empty branch of
 * an if-operator, or an inverse's inner block. Callers pass the current block by ref and get the
 * updated insertion point back through it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
    internal static class WordParser
    {
        /// <summary>
        /// Reuses the existing fragment by restarting it at startIndex + 1 and makes it the only
        /// entry in the list.
        /// </summary>
        public static void ResetWords(List<CodeFragment> texts, ref CodeFragment text, int startIndex)
        {
            text.New(startIndex + 1);
            texts.Clear();
            texts.Add(text);
        }

        /// <summary>
        /// Appends a fresh fragment starting after startIndex, so one word can span several
        /// fragments; keywords and constants are only recognised when there is exactly one.
        /// </summary>
        public static void AddWordPart(List<CodeFragment> texts, ref CodeFragment text, int startIndex)
        {
            text = new CodeFragment(startIndex + 1);
            texts.Add(text);
        }

        /// <summary>
        /// Wraps the block built so far as the left side of an equality comparison; fails when
        /// nothing precedes the operator, as in a word list starting with "==".
        /// </summary>
        private static bool TryParseEqual(ref CodeBlock currentCodeBlock)
        {
            if (currentCodeBlock is null)
            {
                return false;
            }
            currentCodeBlock = new CompareOperatorCodeBlock(currentCodeBlock, CompareOperatorCodeBlock.Op.Equals);
            return true;
        }

        private static bool TryParseNotEqual(ref CodeBlock currentCodeBlock)
        {
            if (currentCodeBlock is null)
            {
                return false;
            }
            currentCodeBlock = new CompareOperatorCodeBlock(currentCodeBlock, CompareOperatorCodeBlock.Op.NotEquals);
            return true;
        }

        /// <summary>
        /// Succeeds only when a comparison was already built, so "is not" turns Equals into
        /// NotEquals; SetOperator's result decides success.
        /// </summary>
        private static bool TryParseNot(ref CodeBlock currentCodeBlock)
        {
            return currentCodeBlock is CompareOperatorCodeBlock op && op.SetOperator(CompareOperatorCodeBlock.Op.NotEquals);
        }

        /// <summary>
        /// Any pending operator block gets the shared Null block as its right side; with no
        /// operator in progress the word fails.
        /// </summary>
        private static bool TryParseNull(ref CodeBlock currentCodeBlock)
        {
            if(currentCodeBlock is not OperatorCodeBlock operatorCodeBlock)
            {
                return false;
            }
            operatorCodeBlock.Right = CodeBlock.Null;
            return true;
        }

        public static bool TryParseWord(List<CodeFragment> texts, ref CodeBlock currentCodeBlock, string code, CodeLanguage[] langs)
        {
            // Only the first fragment's text is matched against keywords and handed to the
            // languages.
            ReadOnlySpan<char> text = texts[0].GetWord(code);
            if (texts.Count == 1)
            {
                // Ordinal comparison is case-sensitive, so "IS" or "Null" falls through to
                // ParseWord.
                if (text.Equals("==".AsSpan(), StringComparison.Ordinal) || text.Equals("is".AsSpan(), StringComparison.Ordinal))
                {
                    return TryParseEqual(ref currentCodeBlock);
                }
                if (text.Equals("!=".AsSpan(), StringComparison.Ordinal))
                {
                    return TryParseNotEqual(ref currentCodeBlock);
                }
                if (text.Equals("not".AsSpan(), StringComparison.Ordinal))
                {
                    return TryParseNot(ref currentCodeBlock);
                }
                if (text.Equals("null".AsSpan(), StringComparison.Ordinal))
                {
                    return TryParseNull(ref currentCodeBlock);
                }
            }
            CodeBlock codeBlock = ParseWord(texts, text, code, langs);
            if (codeBlock is null)
            {
                return false;
            }
            return TryParseWord(codeBlock, ref currentCodeBlock);
        }

        /// <summary>
        /// For "&amp;&amp;" and "||" the helper sets skipNext so the caller passes over the second
        /// character.
        /// </summary>
        public static bool TryParseOperatorWord(char word, string code, int i, ref CodeBlock currentCodeBlock, ref bool skipNext)
        {
            return TryParseWord(ParseOperatorWord(in word, code, i, ref skipNext), ref currentCodeBlock);
        }

        private static bool TryParseWord(CodeBlock codeBlock, ref CodeBlock currentCodeBlock)
        {
            if (currentCodeBlock is null)
            {
                currentCodeBlock = codeBlock;
            }
            else
            {
                // An operator wraps the current block as its Left and becomes current; for "a +
                // b", a is current, + wraps it, then b fills Right.
                if (codeBlock is OperatorCodeBlock operatorCodeBlockFromWord)
                {
                    // Runs before rewiring, while the current block's owner can still be looked
                    // up, so the operator replaces the current block in its if-branch.
                    ChangeOwnerBlock(codeBlock, currentCodeBlock);
                    operatorCodeBlockFromWord.Left = currentCodeBlock;
                    currentCodeBlock = operatorCodeBlockFromWord;
                }
                else if (currentCodeBlock is OperatorCodeBlock operatorCodeBlock)
                {
                    if(codeBlock is OperatorCodeBlock)
                    {
                        return false;
                    }
                    // A "!" placed as an operator's right operand stays there and receives the
                    // following value, as in "a && !b".
                    if (operatorCodeBlock.Right is InverseCodeBlock inverseCodeBlock)
                    {
                        inverseCodeBlock.Inner = codeBlock;
                    }
                    else
                    {
                        operatorCodeBlock.Right = codeBlock;
                    }
                }
                else if (currentCodeBlock is IfOperatorCodeBlock ifOperatorCodeBlock)
                {
                    // Yes is filled before No; a third value fails. The value then becomes current
                    // so later operators attach inside that branch.
                    if (ifOperatorCodeBlock.Yes is null)
                    {
                        ifOperatorCodeBlock.Yes = codeBlock;
                    }
                    else if (ifOperatorCodeBlock.No is null)
                    {
                        ifOperatorCodeBlock.No = codeBlock;
                    }
                    else
                    {
                        return false;
                    }
                    codeBlock.SetOwner(ifOperatorCodeBlock);
                    currentCodeBlock = codeBlock;
                }
                else if (currentCodeBlock is InverseCodeBlock inverseCodeBlock)
                {
                    // An inverse at the root takes the value as Inner and remains the current
                    // block.
                    inverseCodeBlock.Inner = codeBlock;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// If the current block belongs to an if-operator, the operator replaces No when it is set,
        /// otherwise Yes. Since No is filled only after Yes, this is the branch filled last.
        /// </summary>
        private static void ChangeOwnerBlock(CodeBlock codeBlock, CodeBlock currentCodeBlock)
        {
            if(currentCodeBlock.GetOwner() is IfOperatorCodeBlock ifOperatorCodeBlock)
            {
                if (ifOperatorCodeBlock.No != null)
                {
                    ifOperatorCodeBlock.No = codeBlock;
                }
                else if (ifOperatorCodeBlock.Yes != null)
                {
                    ifOperatorCodeBlock.Yes = codeBlock;
                }
            }
        }

        /// <summary>
        /// Single-character operators map directly. "&amp;&amp;" and "||" need the following
        /// character, read only after the bounds check, and a lone &amp; or | yields null.
        /// </summary>
        private static CodeBlock ParseOperatorWord(in char word, string code, int i, ref bool skipNext)
        {
            if (word == '+')
            {
                return new AdditionOperatorCodeBlock();
            }
            if (word == '-')
            {
                return new SubtractionOperatorCodeBlock();
            }
            if (word == '*')
            {
                return new MultiplicationOperatorCodeBlock();
            }
            if (word == '/')
            {
                return new DivideOperatorCodeBlock();
            }
            if (word == '!')
            {
                return new InverseCodeBlock();
            }
            if (code.Length > i + 1)
            {
                char op2 = code[i + 1];
                if (word == '&' && op2 == '&')
                {
                    skipNext = true;
                    return new ConditionalAndOperatorCodeBlock();
                }
                if (word == '|' && op2 == '|')
                {
                    skipNext = true;
                    return new ConditionalOrOperatorCodeBlock();
                }
            }
            return null;
        }

        /// <summary>
        /// Languages are asked in order and the first non-null block wins; a language reporting
        /// needSearch stops the loop, but the constant fallback below still runs.
        /// </summary>
        private static CodeBlock ParseWord(List<CodeFragment> texts, ReadOnlySpan<char> word, string code, CodeLanguage[] langs)
        {
            CodeBlock codeBlock = null;
            foreach (CodeLanguage lang in langs)
            {
                codeBlock = lang.ParseWord(texts, word, code, out bool needSearch);
                if (codeBlock != null)
                {
                    return codeBlock;
                }
                if (needSearch)
                {
                    break;
                }
            }
            if (texts.Count == 1)
            {
                // A quoted word such as "abc" with its quotes becomes the string constant abc; the
                // length check keeps a single quote character out.
                if(word.Length >= 2 && word[0] == '\"' && word[word.Length - 1] == '\"')
                {
                    return new ConstCodeBlock(word.Slice(1, word.Length - 2).ToString());
                }
                if (word.Length > 0)
                {
                    // Invariant culture is tried first, so "1.5" parses under any current culture,
                    // then the current culture. Integer text such as 42 already succeeds here and
                    // becomes a double constant.
                    if (double.TryParse(word.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double doub) || double.TryParse(word.ToString(), out doub))
                    {
                        return new ConstCodeBlock(doub);
                    }
                    if (int.TryParse(word.ToString(), out int result))
                    {
                        return new ConstCodeBlock(result);
                    }
                }
            }
            // Only reached without a language match, so this returns null, which makes
            // TryParseWord fail.
            return codeBlock;
        }
    }
}
