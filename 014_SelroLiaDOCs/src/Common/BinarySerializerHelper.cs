using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Saves an object graph to a file in binary form and reads it back (settings, caches and
	/// statistics kept between runs). The types written must be serializable.
	/// </summary>
	public static class BinarySerializerHelper
	{
		/// <summary>
		/// Writes the object to the file, replacing the file if it exists.
		/// </summary>
		public static void SaveBinary(string fileName, object value, SerializationBinder binder = null)
		{
			using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
			{
				CreateFormatter(binder).Serialize(stream, value);
			}
		}

		/// <summary>
		/// Reads an object of the given type from the file; throws when the file is missing or holds
		/// something else.
		/// </summary>
		public static T OpenBinary<T>(string fileName, SerializationBinder binder = null)
		{
			using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				return (T)CreateFormatter(binder).Deserialize(stream);
			}
		}

		private static BinaryFormatter CreateFormatter(SerializationBinder binder)
		{
			var formatter = new BinaryFormatter();
			if (binder != null)
				formatter.Binder = binder;
			return formatter;
		}
	}
}
