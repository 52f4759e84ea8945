using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Modifications
{
	/// <summary>
	/// Ссылка "Исходные версии".
	/// </summary>
	public class SourceRevisionsReference : SpecialReference<SourceRevisionReferenceObject>
	{
		/// <summary>
		/// Фабрика создания ссылки "Исходные версии".
		/// </summary>
		public class Factory : SpecialReferenceFactory<SourceRevisionsReference, SourceRevisionsTypes>
		{
			internal Factory()
			{
			}

			public override SourceRevisionsReference CreateReference(ParameterGroup masterGroup)
			{
				return new SourceRevisionsReference(masterGroup);
			}

			public override SourceRevisionsTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new SourceRevisionsTypes(masterGroup);
			}
		}

		/// <summary>
		/// Создаёт ссылку "Исходные версии".
		/// </summary>
		/// <param name="masterGroup">Главная группа параметров.</param>
		private SourceRevisionsReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		/// <summary>
		/// Дерево типов классов ссылки "Исходные версии".
		/// </summary>
		public new SourceRevisionsTypes Classes
		{
			get
			{
				return (SourceRevisionsTypes)base.Classes;
			}
		}

		/// <summary>
		/// Only SourceRevisionsType classes yield objects; other classes get null.
		/// </summary>
		protected override SourceRevisionReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			if (classObject is SourceRevisionsType)
			{
				return new SourceRevisionReferenceObject(this);
			}

			return null;
		}
	}
}
