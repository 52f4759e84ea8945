using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Modifications
{
	/// <summary>
	/// Дерево типов классов ссылки "Действия модификации".
	/// </summary>
	public class ModificationActionTypes : SpecialClassTree<ModificationActionType>
	{
		/// <summary>
		/// Action type keys; several flags on ModificationActionType may be true at once only if
		/// the stored type hierarchy nests these types.
		/// </summary>
		public new class Keys
		{
			public static readonly Guid ReplaceAction = new Guid("91ae695c-b2b9-45f3-8ef3-83bcc6dfea34");
			public static readonly Guid AddAction = new Guid("89d86391-a5fd-4845-9794-7ecb8d4aee1d");
			public static readonly Guid DeleteAction = new Guid("6a36f001-d4b1-47d8-83b7-4d3158a4dffe");
			public static readonly Guid EditAction = new Guid("c09e7640-ff71-46da-aa49-ab5af3220212");
			public static readonly Guid EditObjectAction = new Guid("30463268-995d-40aa-887b-7cd5fda07b5c");
		}

		/// <summary>
		/// Создаёт объект дерева типов классов ссылки "Действия модификации".
		/// </summary>
		/// <param name="group">Группа параметров, для которых загружается дерево типов классов.</param>
		internal ModificationActionTypes(ParameterGroup group) : base(group)
		{
		}

		/// <summary>
		/// One CLR type for all classes; the action kind is read through the Is*Action flags
		/// instead.
		/// </summary>
		protected override ModificationActionType CreateClassObject(Guid classGuid)
		{
			return new ModificationActionType(this);
		}
	}
}
