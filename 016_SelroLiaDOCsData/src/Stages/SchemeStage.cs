using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data.Stages
{
	/// <summary>
	/// Стадия, входящая в схему.
	/// </summary>
	[DataContract]
	public class SchemeStage
	{
		public SchemeStage()
		{
		}

		/// <summary>
		/// Id включённой в данную схему стадии.
		/// </summary>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		[XmlAttribute]
		public virtual Int32 StageId { get; set; }

		/// <summary>
		/// Действие, произведённое с объектом при смене стадии.
		/// </summary>
		[DataMember( Order = 2, EmitDefaultValue = false )]
		[XmlIgnore]
		public virtual EditAction Action { get; set; }

		/// <summary>
		/// Throws if the referenced stage was not registered during import. Stages must therefore
		/// be processed before schemes.
		/// </summary>
		public void ReplaceImported( IImportContext context )
		{
			int stageId = context.FindNewObject( StageId, ImportedObjectType.Stage );

			if( stageId == 0 )
			{
				throw new InvalidOperationException( "Stage id not found" );
			}

			StageId = stageId;
		}
	}
}
