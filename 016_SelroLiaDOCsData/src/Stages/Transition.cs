using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data.Stages
{
	/// <summary>
	/// Переход стадий жизненного цикла.
	/// </summary>
	[DataContract]
	public class Transition
	{
		/// <summary>
		/// Manual defaults to true to match [DefaultValue(true)], so an omitted XML attribute reads
		/// back as true. Objects created by DataContractSerializer skip this constructor, and
		/// because of EmitDefaultValue = false a false Manual is not sent, so it arrives as false.
		/// </summary>
		public Transition()
		{
			Manual = true;
		}

		/// <summary>
		/// Id стадии, из которой осуществляется переход.
		/// </summary>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		[XmlAttribute]
		public virtual Int32 FromStageId { get; set; }

		/// <summary>
		/// Id стадии, в которую осуществляется переход.
		/// </summary>
		[DataMember( Order = 2, EmitDefaultValue = false )]
		[XmlAttribute]
		public virtual Int32 ToStageId { get; set; }

		/// <summary>
		/// Признак автоматического перехода в стадию из предыдущей стадии.
		/// Не может использоваться для начальной стадии (FromStageId);
		/// </summary>
		[DataMember( Order = 3, EmitDefaultValue = false )]
		[DefaultValue( false )]
		[XmlAttribute]
		public virtual Boolean Automatic { get; set; }

		/// <summary>
		/// Признак, позволяющий пользователям переводить объекты в стадию вручную.
		/// Не может использоваться для начальной стадии (FromStageId);
		/// </summary>
		[DataMember( Order = 4, EmitDefaultValue = false )]
		[DefaultValue( true )]
		[XmlAttribute]
		public virtual Boolean Manual { get; set; }

		/// <summary>
		/// Действие, произведённое с объектом при смене стадии.
		/// </summary>
		[DataMember( Order = 5, EmitDefaultValue = false )]
		[XmlIgnore]
		public virtual EditAction Action { get; set; }

		/// <summary>
		/// Both ends are remapped, and either missing stage throws. FromStageId is overwritten
		/// before ToStageId is looked up, so a failure on ToStageId leaves the transition half
		/// remapped.
		/// </summary>
		public void ReplaceImported( IImportContext context )
		{
			int stageId = context.FindNewObject( FromStageId, ImportedObjectType.Stage );

			if( stageId == 0 )
			{
				throw new InvalidOperationException( "Stage id not found" );
			}

			FromStageId = stageId;

			int nextStageId = context.FindNewObject( ToStageId, ImportedObjectType.Stage );

			if( nextStageId == 0 )
			{
				throw new InvalidOperationException( "Stage id not found" );
			}

			ToStageId = nextStageId;
		}
	}
}
