using System;

namespace SelroLia.DOCs.Common.Extensions
{
	/// <summary>
	/// Splits the first length items of a buffer at each occurrence of the separator without
	/// copying: every part is an ArraySegment over the buffer. Items between two adjacent
	/// separators give an empty part; a buffer without a separator gives one part.
	/// </summary>
	public readonly struct SpanSplitter<T> where T : IEquatable<T>
	{
		private readonly T[] _buffer;
		private readonly int _length;
		private readonly T[] _separator;

		public SpanSplitter(T[] buffer, int length, T[] separator)
		{
			if (separator == null || separator.Length == 0)
				throw new ArgumentException("The separator is empty.", nameof(separator));

			_buffer = buffer ?? Array.Empty<T>();
			_length = length;
			_separator = separator;
		}

		public SpanSplitter(T[] buffer, T[] separator)
			: this(buffer, buffer?.Length ?? 0, separator)
		{
		}

		public SpanSplitEnumerator<T> GetEnumerator() => new SpanSplitEnumerator<T>(_buffer, _length, _separator);
	}

	public struct SpanSplitEnumerator<T> where T : IEquatable<T>
	{
		private readonly T[] _buffer;
		private readonly int _length;
		private readonly T[] _separator;
		private int _start;
		private bool _finished;

		internal SpanSplitEnumerator(T[] buffer, int length, T[] separator)
		{
			_buffer = buffer;
			_length = length;
			_separator = separator;
			_start = 0;
			_finished = false;
			Current = default;
		}

		public ArraySegment<T> Current { get; private set; }

		public bool MoveNext()
		{
			if (_finished || _buffer == null)
				return false;

			int index = IndexOfSeparator(_start);
			if (index < 0)
			{
				Current = new ArraySegment<T>(_buffer, _start, _length - _start);
				_finished = true;
			}
			else
			{
				Current = new ArraySegment<T>(_buffer, _start, index - _start);
				_start = index + _separator.Length;
			}

			return true;
		}

		private int IndexOfSeparator(int start)
		{
			int last = _length - _separator.Length;
			for (int i = start; i <= last; i++)
			{
				int j = 0;
				while (j < _separator.Length && _buffer[i + j].Equals(_separator[j]))
					j++;

				if (j == _separator.Length)
					return i;
			}

			return -1;
		}
	}
}
