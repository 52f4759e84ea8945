/*
 * Typed reference for modifications. It can be opened from a server connection with the fixed
 * ReferenceId, or built from a master parameter group by the internal factory. When it creates an
 * object, the class decides the object type: ModificationObject for classes inheriting the
 * Modification key, ModificationReferenceObject for any other ModificationType, and null
 * otherwise.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Modifications
{
	/// <summary>
	/// Ссылка "Изменения".
	/// </summary>
	public class ModificationReference : SpecialReference<ModificationReferenceObject>
	{
		/// <summary>
		/// Identifier passed to the base constructor when the reference is opened straight from a
		/// connection.
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("c9a4bb1b-cacb-4f2d-b61a-265f1bfc7fb9");

		/// <summary>
		/// Фабрика создания ссылки "Изменения".
		/// </summary>
		internal class Factory : SpecialReferenceFactory<ModificationReference, ModificationTypes>
		{
			internal Factory()
			{
			}

			public override ModificationReference CreateReference(ParameterGroup masterGroup)
			{
				return new ModificationReference(masterGroup);
			}

			public override ModificationTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new ModificationTypes(masterGroup);
			}
		}

		/// <summary>
		/// Создаёт ссылку "Изменения".
		/// </summary>
		public ModificationReference(ServerConnection connection)
			: base(connection, ReferenceId)
		{
		}

		/// <summary>
		/// Создаёт ссылку "Изменения".
		/// </summary>
		/// <param name="masterGroup">Главная группа параметров.</param>
		private ModificationReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		/// <summary>
		/// Дерево типов классов ссылки "Изменения".
		/// </summary>
		public new ModificationTypes Classes
		{
			get
			{
				return (ModificationTypes)base.Classes;
			}
		}

		/// <summary>
		/// Example: a class derived from the Modification key gives a ModificationObject. A
		/// ModificationType outside that branch gives a plain ModificationReferenceObject. A
		/// ClassObject of another type makes the `as` cast return null, so the method returns null.
		/// </summary>
		protected override ModificationReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			ModificationType classType = classObject as ModificationType;
			if (classType == null)
				return null;

			if (classType.IsModification)
				return new ModificationObject(this);

			return new ModificationReferenceObject(this);
		}
	}
}
