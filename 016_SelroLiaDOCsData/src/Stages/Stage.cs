/*
 * Describes one lifecycle stage with a key, name and comment for data-contract and XML
 * serialization. ReplaceImported registers the key with the import context before setting its Id
 * to 0.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data.Stages
{
	/// <summary>
	/// Стадия жизненного цикла документа.
	/// </summary>
	[DataContract]
	public class Stage
	{
		/// <summary>
		/// Name and Comment start as empty strings, which matches their DefaultValue of "".
		/// </summary>
		public Stage()
		{
			Name = String.Empty;
			Comment = String.Empty;
		}

		/// <summary>
		/// Id стадии.
		/// </summary>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual GuidKey Key { get; set; }

		/// <summary>
		/// Имя стадии.
		/// </summary>
		[DataMember( Order = 2, EmitDefaultValue = false )]
		[DefaultValue("")]
		[XmlAttribute]
		public virtual String Name { get; set; }

		/// <summary>
		/// Комментарий к стадии.
		/// </summary>
		[DataMember( Order = 3, EmitDefaultValue = false )]
		[DefaultValue( "" )]
		[XmlAttribute]
		public virtual String Comment { get; set; }


		public void ReplaceImported( IImportContext context )
		{
			context.RegisterExistingImportedObject( Key, ImportedObjectType.Stage );
			Key.Id = 0;
		}

		public override string ToString()
		{
			// Returns Name, so a newly constructed stage prints as an empty string.
			return Name;
		}
	}
}
