using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Stages
{
	/// <summary>Информация о переходе объекта в стадию</summary>
	[DataContract]
	public class ObjectStageData
	{
		/// <summary>Идентификатор стадии</summary>
		[DataMember( Order = 1 , EmitDefaultValue = false )]
		public virtual int StageId { get; set; }

		/// <summary>Дата перехода в стадию</summary>
		[DataMember( Order = 2 , EmitDefaultValue = false )]
		public virtual DateTime StartDate { get; set; }

		/// <summary>Дата перехода из стадии. Пусто, если стадия актуальна.</summary>
		[DataMember( Order = 3 , EmitDefaultValue = false )]
		public virtual DateTime? EndDate { get; set; }

		/// <summary>Идентификатор пользователя, который перевёл объект в стадию</summary>
		[DataMember( Order = 4 , EmitDefaultValue = false )]
		public virtual int UserId { get; set; }

		/// <summary>Актуальная ли стадия для объекта</summary>
		[DataMember( Order = 5 , EmitDefaultValue = false )]
		public virtual bool IsActual { get; set; }

		/// <summary>Комментарий</summary>
		[DataMember( Order = 6 , EmitDefaultValue = false )]
		public virtual String Comment { get; set; }
	}
}
