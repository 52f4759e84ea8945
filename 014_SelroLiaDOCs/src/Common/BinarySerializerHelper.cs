using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Binary caches and settings files: an object graph of [Serializable] types written and read
	/// with the BinaryFormatter.
	/// </summary>
	public static class BinarySerializerHelper
	{
		/// <summary>
		/// Writes the value to the file, replacing it; the binder (if any) names the written types.
		/// </summary>
		public static void SaveBinary<T>(string fileName, T value, SerializationBinder binder = null)
		{
			using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
			{
				new BinaryFormatter { Binder = binder }.Serialize(stream, value);
			}
		}

		/// <summary>
		/// Reads a value written by SaveBinary; the binder (if any) maps stored type names to types.
		/// </summary>
		public static T OpenBinary<T>(string fileName, SerializationBinder binder = null)
		{
			using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				return (T)new BinaryFormatter { Binder = binder }.Deserialize(stream);
			}
		}

		/// <summary>
		/// Reads a file holding several values written one after another (a value saved in parts):
		/// each part read is joined to the ones before by the defragmentation method, which starts
		/// the whole from the default value.
		/// </summary>
		public static T OpenBinary<T>(string fileName, Func<T, T, T> defragmentation, SerializationBinder binder = null)
		{
			using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				var formatter = new BinaryFormatter { Binder = binder };
				T result = default;
				while (stream.Position < stream.Length)
				{
					result = defragmentation(result, (T)formatter.Deserialize(stream));
				}

				return result;
			}
		}
	}
}
