using System;
using System.IO;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.CSV
{
	/// <summary>
	/// Reads the delimited file named by the connection's ServerName line by line, in the
	/// connection's encoding. The first line is skipped when ColumnNamesInFirstRow is set, and
	/// Offset data lines are skipped before the first read. Each line's values are split at the
	/// connection's delimiter over one reused buffer, so they are valid until the next read.
	/// </summary>
	internal sealed class CsvFileReadWrapper : IDisposable
	{
		private readonly StreamReader _reader;
		private readonly char[] _separator;
		private readonly bool _skipHeader;
		private char[] _buffer = new char[256];
		private int _row = -1;
		private bool _started;

		public CsvFileReadWrapper(ConnectionParameters parameters)
		{
			_separator = parameters.GetDelimeter().ToCharArray();
			_skipHeader = parameters.ColumnNamesInFirstRow;
			_reader = new StreamReader(parameters.ServerName, parameters.Encoding, true);
		}

		/// <summary>
		/// Data lines to skip before the first line is returned; they still count in the row
		/// numbers.
		/// </summary>
		public int Offset { get; set; }

		/// <summary>
		/// rowNumber is the zero-based number of the data line in the file. Empty lines are
		/// skipped.
		/// </summary>
		public bool TryReadLine(out int rowNumber, out SpanSplitter<char> values)
		{
			if (!_started)
			{
				_started = true;
				if (_skipHeader)
					_reader.ReadLine();

				for (int i = 0; i < Offset && _reader.ReadLine() != null; i++)
					_row++;
			}

			string line;
			do
			{
				line = _reader.ReadLine();
				if (line == null)
				{
					rowNumber = _row;
					values = default;
					return false;
				}

				_row++;
			}
			while (line.Length == 0);

			if (_buffer.Length < line.Length)
				_buffer = new char[Math.Max(line.Length, _buffer.Length * 2)];

			line.CopyTo(0, _buffer, 0, line.Length);
			rowNumber = _row;
			values = new SpanSplitter<char>(_buffer, line.Length, _separator);
			return true;
		}

		public void Dispose()
		{
			_reader.Dispose();
		}
	}
}
