using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.References.Labels
{
	/// <summary>
	/// Класс, описывающий дерево классов специального справочника "LabelsReference".
	/// </summary>
	/// <seealso cref="SpecialClassTree{ClassObjectType}"/>
	/// <seealso cref="LabelsReference"/>
	/// <seealso cref="LabelsType"/>
	public class LabelsTypes : SpecialClassTree<LabelsType>
	{
		/// <summary>
		/// Ключи для поиска классов "LabelsTypes".
		/// </summary>
		public class Keys
		{
			/// <summary>
			/// Класс, содержащий объекты типа "LabelObject".
			/// </summary>
			/// <remarks>
			/// Метки
			/// </remarks>
			public static readonly Guid LabelObject = new Guid("cd1739d2-4a1f-4b1a-b519-5ae95c239c89");
		}

		/// <summary>
		/// Создает объект "LabelsTypes".
		/// </summary>
		/// <param name="group">Группа параметров.</param>
		internal LabelsTypes(ParameterGroup group) : base(group)
		{
		}

		/// <summary>
		/// Класс с ключом <see cref="Keys.LabelObject"/>.
		/// </summary>
		public LabelsType LabelObject => Find(Keys.LabelObject);

		/// <summary>
		/// Создает класс с <paramref name="classGuid"/> и его группу параметров.
		/// </summary>
		/// <param name="classGuid"><see cref="SelroLia.DOCs.Model.Classes.ClassObject"/> для создания нового класса.</param>
		/// <returns>Созданный класс.</returns>
		protected override LabelsType CreateClassObject(Guid classGuid)
		{
			// The guid is ignored; every class in the labels tree is created the same way, and the
			// base class supplies its identity and parameters.
			return new LabelsType(this);
		}
	}
}
