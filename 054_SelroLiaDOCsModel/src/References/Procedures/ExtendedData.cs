using System;
using SelroLia.DOCs.Model.Processes.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Свойства, передаваемые из Сценария вместе с Ошибкой
	/// </summary>
	[Serializable]
	public class ExtendedData
	{
		/// <summary>
		/// Данные
		/// </summary>
		public String Data
		{
			get;
			set;
		}

		/// <summary>
		/// Тип данных
		/// </summary>
		public String DataType
		{
			get;
			set;
		}
	}
}
