using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace SelroLia.DOCs.Common.Errors
{
	/// <summary>
	/// Error detail of any data-contract type (ImportFaultDetail, ExportFaultDetail...): the detail
	/// travels as the data contract XML of its type, with the type's full name, and the client reads
	/// it back with Get.
	/// </summary>
	[DataContract]
	public class CustomErrorData : ErrorData
	{
		public CustomErrorData()
		{
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string TypeName { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual string Data { get; set; }

		public static CustomErrorData Create<T>(T detail)
		{
			if (detail == null)
				throw new ArgumentNullException(nameof(detail));

			var serializer = new DataContractSerializer(typeof(T));
			var text = new StringBuilder();
			using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
				serializer.WriteObject(writer, detail);

			return new CustomErrorData { TypeName = typeof(T).FullName, Data = text.ToString() };
		}

		/// <summary>
		/// The detail as T; default(T) when the detail is of another type or empty.
		/// </summary>
		public T Get<T>()
		{
			if (string.IsNullOrEmpty(Data) || TypeName != typeof(T).FullName)
				return default;

			var serializer = new DataContractSerializer(typeof(T));
			using (var reader = XmlReader.Create(new StringReader(Data)))
				return (T)serializer.ReadObject(reader);
		}
	}
}
