/*
 * Lists files in one or more folders that match wildcard masks, optionally searching subfolders,
 * and skips paths that match exclude masks. The exclude masks are compiled to Regex objects once,
 * in the constructor. Enumeration is lazy: Directory.GetFiles runs for each folder and mask pair
 * only while the selector is enumerated, and each new enumeration scans the disk again. The Create
 * overloads wrap single strings in arrays. Most CreateEnumerable overloads are iterators, so
 * argument checks and their exceptions are deferred until the first MoveNext.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;

namespace SelroLia.DOCs.Common.Helpers
{
	public class FilesByMaskSelector : IEnumerable<string>
	{
		private readonly IEnumerable<string> _folders;
		private readonly IEnumerable<string> _fileMasks;
		/// <summary>
		/// Null when there are no usable exclude masks, which lets GetEnumerator skip matching
		/// altogether.
		/// </summary>
		private readonly List<Regex> _excludeFileMasks;
		private readonly bool _recursive;
		private const string _allFilesMask = "*.*";

		internal FilesByMaskSelector(IEnumerable<string> folders, IEnumerable<string> fileMasks, IEnumerable<string> excludeFileMasks, bool recursive, bool excludedMasksIgnoreCase = false)
		{
			// An empty folder collection also throws ArgumentNullException. Note that folders is
			// enumerated here and again on every enumeration.
			if (folders == null || !folders.Any())
			{
				throw new ArgumentNullException(nameof(folders));
			}

			_folders = folders;
			// Null or empty masks fall back to "*.*", so every file is included.
			_fileMasks = fileMasks != null && fileMasks.Any() ? fileMasks : new[] { _allFilesMask };
			_recursive = recursive;

			if (excludeFileMasks != null && excludeFileMasks.Any())
			{
				_excludeFileMasks = new List<Regex>(8);

				foreach (var fileMask in excludeFileMasks)
				{
					// Null or empty exclude masks are skipped rather than rejected.
					if (string.IsNullOrEmpty(fileMask))
					{
						continue;
					}

					_excludeFileMasks.Add(RegexHelper.ToRegex(fileMask, excludedMasksIgnoreCase));
				}

				// If every exclude mask was empty, the list is dropped, which behaves the same as
				// having no exclusions.
				if (_excludeFileMasks.Count == 0)
				{
					_excludeFileMasks = null;
				}
			}
		}

		public static FilesByMaskSelector Create(IEnumerable<string> folders, IEnumerable<string> fileMasks, IEnumerable<string> excludeFileMasks, bool recursive,
			bool excludedMasksIgnoreCase = false)
		{
			return new FilesByMaskSelector(folders, fileMasks, excludeFileMasks, recursive, excludedMasksIgnoreCase);
		}

		public static FilesByMaskSelector Create(IEnumerable<string> folders, string fileMask, bool recursive)
		{
			return new FilesByMaskSelector(folders, new[] { string.IsNullOrEmpty(fileMask) ? _allFilesMask : fileMask }, null, recursive);
		}

		public static FilesByMaskSelector Create(string folder, IEnumerable<string> fileMasks, IEnumerable<string> excludeFileMasks, bool recursive,
			bool excludedMasksIgnoreCase = false)
		{
			// The throw expression runs while the array is built, so a null or empty folder fails
			// before the constructor is reached.
			return new FilesByMaskSelector(new[] { string.IsNullOrEmpty(folder) ? throw new ArgumentNullException(nameof(folder)) : folder }, fileMasks, excludeFileMasks, recursive,
				excludedMasksIgnoreCase);
		}

		public static FilesByMaskSelector Create(string folder, string fileMask, IEnumerable<string> excludeFileMasks, bool recursive, bool excludedMasksIgnoreCase = false)
		{
			return new FilesByMaskSelector(new[] { string.IsNullOrEmpty(folder) ? throw new ArgumentNullException(nameof(folder)) : folder },
				new[] { string.IsNullOrEmpty(fileMask) ? _allFilesMask : fileMask }, excludeFileMasks, recursive, excludedMasksIgnoreCase);
		}

		public static FilesByMaskSelector Create(string folder, string fileMask, string excludeFileMask, bool recursive, bool excludedMasksIgnoreCase = false)
		{
			return new FilesByMaskSelector(new[] { string.IsNullOrEmpty(folder) ? throw new ArgumentNullException(nameof(folder)) : folder },
				new[] { string.IsNullOrEmpty(fileMask) ? _allFilesMask : fileMask }, string.IsNullOrEmpty(excludeFileMask) ? null : new[] { excludeFileMask }, recursive,
				excludedMasksIgnoreCase);
		}

		public static IEnumerable<string> CreateEnumerable(IEnumerable<string> folders, IEnumerable<string> fileMasks, IEnumerable<string> excludeFileMasks, bool recursive,
			bool excludedMasksIgnoreCase = false)
		{
			var enumerator = Create(folders, fileMasks, excludeFileMasks, recursive, excludedMasksIgnoreCase).GetEnumerator();
			while (enumerator.MoveNext())
			{
				yield return enumerator.Current;
			}
		}

		public static IEnumerable<string> CreateEnumerable(IEnumerable<string> folders, IEnumerable<string> fileMasks, bool recursive)
		{
			var enumerator = Create(folders, fileMasks, null, recursive, true).GetEnumerator();
			while (enumerator.MoveNext())
			{
				yield return enumerator.Current;
			}
		}

		public static IEnumerable<string> CreateEnumerable(IEnumerable<string> folders, string fileMask, bool recursive)
		{
			var enumerator = Create(folders, fileMask, recursive).GetEnumerator();
			while (enumerator.MoveNext())
			{
				yield return enumerator.Current;
			}
		}

		public static IEnumerable<string> CreateEnumerable(string folder, IEnumerable<string> fileMasks, IEnumerable<string> excludeFileMasks, bool recursive,
			bool excludedMasksIgnoreCase = false)
		{
			var enumerator = Create(folder, fileMasks, excludeFileMasks, recursive, excludedMasksIgnoreCase).GetEnumerator();
			while (enumerator.MoveNext())
			{
				yield return enumerator.Current;
			}
		}

		public static IEnumerable<string> CreateEnumerable(string folder, string fileMask, IEnumerable<string> excludeFileMasks, bool recursive, bool excludedMasksIgnoreCase = false)
		{
			var enumerator = Create(folder, fileMask, excludeFileMasks, recursive, excludedMasksIgnoreCase).GetEnumerator();
			while (enumerator.MoveNext())
			{
				yield return enumerator.Current;
			}
		}

		public static IEnumerable<string> CreateEnumerable(string folder, string fileMask, bool recursive)
		{
			// Unlike the other overloads, this one calls Directory.GetFiles immediately and
			// returns an array, so any errors appear at call time rather than during enumeration.
			return Directory.GetFiles(folder, string.IsNullOrEmpty(fileMask) ? _allFilesMask : fileMask, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
		}

		public static IEnumerable<string> CreateEnumerable(string folder, string fileMask, string excludeFileMask, bool recursive, bool excludedMasksIgnoreCase = false)
		{
			var enumerator = Create(folder, fileMask, excludeFileMask, recursive, excludedMasksIgnoreCase).GetEnumerator();
			while (enumerator.MoveNext())
			{
				yield return enumerator.Current;
			}
		}

		public IEnumerator<string> GetEnumerator()
		{
			foreach (var folder in _folders)
			{
				foreach (var fileMask in _fileMasks)
				{
					// Loops run folder first, then mask. A file matched by two masks, or reached
					// through overlapping folders, is yielded more than once; there is no
					// deduplication.
					foreach (var fileName in Directory.GetFiles(folder, fileMask, _recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
					{
						// Each exclude regex is tested against the path returned by
						// Directory.GetFiles, which includes the folder prefix, not only the file
						// name.
						if (_excludeFileMasks == null || !_excludeFileMasks.Exists(excludeFileMask => excludeFileMask.IsMatch(fileName)))
						{
							yield return fileName;
						}
					}
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
