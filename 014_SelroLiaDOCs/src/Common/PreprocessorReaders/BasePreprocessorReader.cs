/*
 * Abstract line reader over a named source that can also be walked as a string enumerator.
 * Subclasses supply opening, closing, reading and moving, while this base keeps the source name,
 * the text encoding (UTF-8 when none is given) and the current line. Dispose closes the reader
 * only when it reports itself open.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SelroLia.DOCs.Common.PreprocessorReaders
{
	internal abstract class BasePreprocessorReader : IDisposable, IEnumerator<string>
	{
		public string SourceName { get; protected set; } = string.Empty;

		public abstract string TypedSourceName { get; }

		public abstract bool IsOpen { get; }

		public abstract bool CanRead { get; }

		public BasePreprocessorReader(string sourceName = null, Encoding encoding = null)
		{
			SourceName = sourceName ?? string.Empty;
			Encoding = encoding ?? Encoding.UTF8;
		}


		public abstract bool Open();

		public abstract bool Close();

		public abstract bool MoveNext();

		public abstract void Reset();


		public virtual void Dispose()
		{
			if (IsOpen)
				Close();
		}

		public Encoding Encoding { get; private set; }

		public abstract string ReadLine();

		public abstract string ReadAllLines();


		public virtual int CurrentLineNumber { get; protected set; }

		public virtual string Current { get; protected set; }

		/// <summary>
		/// The non-generic enumerator view returns the same string as the typed Current.
		/// </summary>
		object System.Collections.IEnumerator.Current
		{
			get => Current;
		}
	}
}
