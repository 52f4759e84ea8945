/*
 * Reads preprocessor input from a disk file: Open creates the FileStream before the base reader
 * opens, and Reset closes and reopens to restart reading.
 */
using System;
using System.IO;
using System.Text;

namespace SelroLia.DOCs.Common.PreprocessorReaders
{
	internal sealed class PreprocessorFileReader : PreprocessorStreamReader
	{
		public PreprocessorFileReader(string sourceName, Encoding encoding)
			: base(encoding)
		{
			SourceName = sourceName ?? throw new ArgumentNullException(nameof(sourceName));
		}

		public override bool Open()
		{
			if (IsOpen)
				return false;

			// FileShare.ReadWrite lets other processes keep the file open for writing while it is
			// read.
			Stream = new FileStream(SourceName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

			return base.Open();
		}

		public override void Reset()
		{
			if (IsOpen)
				Close();

			Open();
		}

		public override string TypedSourceName => "PreprocessorFileReader." + SourceName;
	}
}
