using System.IO;

namespace SelroLia.DOCs.Common.PreprocessorReaders
{
	/// <summary>
	/// Reads preprocessor source lines from a text held in memory.
	/// </summary>
	internal sealed class PreprocessorStringReader : BasePreprocessorReader
	{
		private readonly string _text;
		private StringReader _reader;

		public PreprocessorStringReader(string text)
		{
			_text = text ?? string.Empty;
		}

		/// <summary>
		/// Each text is a source of its own, so nested texts are never refused as repeats.
		/// </summary>
		public override string TypedSourceName => "PreprocessorStringReader." + GetHashCode();

		public override bool IsOpen => _reader != null;

		public override bool CanRead => _reader != null && _reader.Peek() >= 0;

		public override bool Open()
		{
			if (IsOpen)
				return false;

			_reader = new StringReader(_text);
			CurrentLineNumber = 0;
			Current = null;
			return true;
		}

		public override bool Close()
		{
			if (!IsOpen)
				return false;

			_reader.Dispose();
			_reader = null;
			return true;
		}

		public override bool MoveNext()
		{
			Current = ReadLine();
			return Current != null;
		}

		public override void Reset()
		{
			Close();
			Open();
		}

		public override string ReadLine()
		{
			var line = _reader?.ReadLine();
			if (line != null)
				CurrentLineNumber++;
			return line;
		}

		public override string ReadAllLines()
		{
			return _reader?.ReadToEnd();
		}
	}
}
