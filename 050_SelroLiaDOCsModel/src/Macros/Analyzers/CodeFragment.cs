/*
 * Marks one word of formula text as a start index and length into the source string. AppendStart
 * skips a leading character, Append widens the word, New restarts it empty, and GetWord reads it
 * back as a span.
 */
using System;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
	internal sealed class CodeFragment
	{
		private int _startIndex;
		private int _length;

		public CodeFragment(int startIndex)
		{
			_startIndex = startIndex;
		}

		public int StartIndex => _startIndex;

		public int Length => _length;

		public void New(int startIndex)
        {
			_startIndex = startIndex;
			_length = 0;
        }

        public void AppendStart()
        {
            _startIndex++;
        }

        public void Append()
        {
            _length++;
        }

		public ReadOnlySpan<char> GetWord(string code)
		{
			return code.AsSpan(_startIndex, _length);
		}
	
	}
}
