/*
 * Stream-backed preprocessor reader that reads an embedded manifest resource from the given
 * assembly, using SourceName as the resource name. Open returns false when already open, and Reset
 * closes and reopens to start again at the first line.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace SelroLia.DOCs.Common.PreprocessorReaders
{
	internal sealed class PreprocessorResourceReader : PreprocessorStreamReader
	{
		private readonly Assembly _assembly;

		public PreprocessorResourceReader(Assembly assembly, string sourceName, Encoding encoding)
			: base(encoding)
		{
			_assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
			SourceName = sourceName ?? throw new ArgumentNullException(nameof(sourceName));
		}

		public override bool Open()
		{
			if (IsOpen)
				return false;

			// GetManifestResourceStream returns null for an unknown resource name, and that null
			// is handed to the base Open as the stream.
			Stream = _assembly.GetManifestResourceStream(SourceName);

			return base.Open();
		}

		public override void Reset()
		{
			if (IsOpen)
				Close();

			Open();
		}

		public override string TypedSourceName => "PreprocessorResourceReader." + SourceName;
	}
}
