/*
 * Wraps raw path strings in small types that repository code passes around. AbsolutePath takes its
 * title, file name, extension and directory from System.IO.Path on each read, and it compares and
 * hashes case-insensitively, so it can serve as a key in AbsolutePathDictionary. The collection
 * classes are plain typed List and Dictionary subclasses. RelativePath passes straight through to
 * PathBuilder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelroLia.DOCs.ShellExtension;

namespace SelroLia.PdmFramework.Repository
{

	public class StringPath : IPath
	{
		public StringPath(string path)
		{
			// StringPath has a public setter, unlike AbsolutePath, so its value can change after
			// it is built.
			Path = path;
		}

		#region IPath Members

		public string Path { get; set; }


		#endregion
	}

	public class AbsolutePath : IFileSystemPath
	{
		public AbsolutePath(string path)
		{
			Path = path;
		}

		public string Path
		{
			get;
			// The private setter leaves Path fixed after construction, which keeps the hash stable
			// while the object sits in a dictionary or set.
			private set;
		}

		/// <summary>
		/// For "C:\a\b.txt" these give Title "b", FileName "b.txt", Extension ".txt" and Directory
		/// "C:\a".
		/// </summary>
		public string Title
		{
			get { return System.IO.Path.GetFileNameWithoutExtension(Path); }
		}

		public string FileName
		{
			get { return System.IO.Path.GetFileName(Path); }
		}

		public string Extension
		{
			get { return System.IO.Path.GetExtension(Path); }
		}

		public string Directory
		{
			get { return System.IO.Path.GetDirectoryName(Path); }
		}

		/// <summary>
		/// Hashes case-insensitively, like Equals, so paths differing only in case share a hash
		/// bucket.
		/// </summary>
		public override int GetHashCode()
		{
			// Path must not be null here, since StringComparer.GetHashCode throws on a null
			// string.
			return StringComparer.CurrentCultureIgnoreCase.GetHashCode(Path);
		}

		public override bool Equals(object obj)
		{
			var ap = obj as AbsolutePath;
			if (ap == null)
				return base.Equals(obj);
			// With ignoreCase true, "C:\Dir\A.txt" equals "c:\dir\a.TXT".
			return string.Compare(Path, ap.Path, true) == 0;

		}

		public override string ToString()
		{
			return Path;
		}


		/// <summary>
		/// The two directory flags tell whether each path is a folder; null when the paths share no
		/// root.
		/// </summary>
		public static string RelativePath(string fromPath, bool fromPathIsDirectory, string toPath, bool toPathIsDirectory, bool makeCanonical)
		{
			return PathBuilder.RelativePath(fromPath, fromPathIsDirectory, toPath, toPathIsDirectory, makeCanonical);
		}

	}

	public class AbsolutePathCollection : List<AbsolutePath>
	{
		public AbsolutePathCollection() { }

		public AbsolutePathCollection(IEnumerable<AbsolutePath> collection) : base(collection) { }
	}

	/// <summary>
	/// Key lookups use AbsolutePath's case-insensitive Equals and GetHashCode.
	/// </summary>
	public class AbsolutePathDictionary : Dictionary<AbsolutePath, AbsolutePath>
	{
		public AbsolutePathDictionary() { }

		public AbsolutePathDictionary(IDictionary<AbsolutePath, AbsolutePath> collection) : base(collection) { }
	}

	public class StringPathCollection : List<StringPath>
	{
		public StringPathCollection() { }

		public StringPathCollection(IEnumerable<StringPath> collection) : base(collection) { }
	}

}
