/*
 * Typed reference for modification using areas. Its nested factory builds the reference and its
 * class tree from a master parameter group. Objects are created only for ModificationUsingAreaType
 * classes.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Modifications
{
	public class ModificationUsingAreaReference : SpecialReference<ModificationUsingAreaReferenceObject>
	{
		/// <summary>
		/// Фабрика создания ссылки "Область применения".
		/// </summary>
		public class Factory : SpecialReferenceFactory<ModificationUsingAreaReference, ModificationUsingAreaTypes>
		{
			internal Factory()
			{
			}

			public override ModificationUsingAreaReference CreateReference(ParameterGroup masterGroup)
			{
				return new ModificationUsingAreaReference(masterGroup);
			}

			public override ModificationUsingAreaTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new ModificationUsingAreaTypes(masterGroup);
			}
		}

		/// <summary>
		/// Создаёт ссылку "Область применения".
		/// </summary>
		/// <param name="masterGroup">Главная группа параметров.</param>
		private ModificationUsingAreaReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		/// <summary>
		/// Дерево типов классов ссылки "Область применения".
		/// </summary>
		public new ModificationUsingAreaTypes Classes
		{
			get
			{
				// The cast throws InvalidCastException if the base tree is not a
				// ModificationUsingAreaTypes.
				return (ModificationUsingAreaTypes)base.Classes;
			}
		}

		/// <summary>
		/// Every ModificationUsingAreaType maps to the same object type; any other class yields
		/// null.
		/// </summary>
		protected override ModificationUsingAreaReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			if (classObject is ModificationUsingAreaType)
			{
				return new ModificationUsingAreaReferenceObject(this);
			}

			return null;
		}
	}
}
