using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Processes
{
	/// <summary>
	/// Коллекция объектов описывающих иерархию классов справочника "Бизнес-процессы".
	/// </summary>
	public class ProcessesTypes : SpecialClassTree<ProcessesType>
	{
		#region Конструкторы

		/// <summary>
		/// Built from a parameter group; instances come only from inside this assembly.
		/// </summary>
		internal ProcessesTypes(ParameterGroup group)
			: base(group)
		{
		}

		#endregion // Конструкторы

		#region Методы

		/// <summary>
		/// Создает объект класса <see cref="ProcessesType"/> 
		/// </summary>
		/// <returns>
		/// Созданный и проинициализированный объект класса <see cref="ProcessesType"/> 
		/// </returns>
		protected override ProcessesType CreateClassObject(Guid classGuid)
		{
			// The class guid is ignored: every node in this tree is a ProcessesType, and its class
			// identity comes from the base tree.
			return new ProcessesType(this);
		}

		#endregion // Методы

		#region Свойства

		/// <summary>
		/// Возвращает класс объектов "Рабочий поток"
		/// </summary>
		public ProcessesType Workflow
		{
			// Looks the class up by its fixed guid; the result depends on what Find returns when
			// the class is absent from the tree.
			get { return Find(ProcessesClasses.Workflow); }
		}

		#endregion // Свойства
	}
}
