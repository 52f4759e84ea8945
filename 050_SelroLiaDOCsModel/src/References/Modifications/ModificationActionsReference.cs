/*
 * Typed reference for modification actions. Its nested factory builds the reference and its class
 * tree from a master parameter group. Objects are created only for ModificationActionType classes.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Modifications
{
	public class ModificationActionsReference : SpecialReference<ModificationActionReferenceObject>
	{
		/// <summary>
		/// Фабрика создания ссылки "Действия модификации".
		/// </summary>
		public class Factory : SpecialReferenceFactory<ModificationActionsReference, ModificationActionTypes>
		{
			internal Factory()
			{
			}

			public override ModificationActionsReference CreateReference(ParameterGroup masterGroup)
			{
				return new ModificationActionsReference(masterGroup);
			}

			public override ModificationActionTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new ModificationActionTypes(masterGroup);
			}
		}

		/// <summary>
		/// Создаёт ссылку "Действия модификации".
		/// </summary>
		/// <param name="masterGroup">Главная группа параметров.</param>
		private ModificationActionsReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		/// <summary>
		/// Дерево типов классов ссылки "Действия модификации".
		/// </summary>
		public new ModificationActionTypes Classes
		{
			get
			{
				// The cast throws InvalidCastException if the base tree is not a
				// ModificationActionTypes.
				return (ModificationActionTypes)base.Classes;
			}
		}

		/// <summary>
		/// Every ModificationActionType maps to the same object type; any other class yields null
		/// instead of an object.
		/// </summary>
		protected override ModificationActionReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			if (classObject is ModificationActionType)
			{
				return new ModificationActionReferenceObject(this);
			}

			return null;
		}
	}
}
