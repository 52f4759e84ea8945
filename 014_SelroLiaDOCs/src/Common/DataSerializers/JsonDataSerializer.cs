using System.IO;
using System.Runtime.Serialization.Json;

namespace SelroLia.DOCs.Common.DataSerializers
{
	/// <summary>
	/// Reads and writes data contracts as JSON files (the client update description beside the
	/// update package: written by the server setup, read by the auto-update service).
	/// </summary>
	public static class JsonDataSerializer
	{
		public static void SerializeToFile<T>(T value, string fileName)
		{
			using (var stream = File.Create(fileName))
				new DataContractJsonSerializer(typeof(T)).WriteObject(stream, value);
		}

		/// <summary>
		/// The object the file holds; default when the file is empty.
		/// </summary>
		public static T DeserializeFromFile<T>(string fileName)
		{
			using (var stream = File.OpenRead(fileName))
			{
				if (stream.Length == 0)
					return default(T);

				return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
			}
		}
	}
}
