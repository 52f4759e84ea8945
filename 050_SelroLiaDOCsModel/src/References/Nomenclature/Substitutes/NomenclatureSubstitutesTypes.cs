/*
 * Class tree of the substitutes reference. Every class in it is wrapped as the same node type, and
 * it offers shortcuts to the analogue and equivalent key classes, looked up by the GUIDs in Keys.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature.Substitutes
{
	public class NomenclatureSubstitutesTypes : SpecialClassTree<NomenclatureSubstitutesType>
	{
		#region Свойства

		public NomenclatureSubstitutesType NomenclatureAnalogueReferenceObject
		{
			get { return (Find(Keys.NomenclatureAnalogueReferenceObject)); }
		}

		public NomenclatureSubstitutesType NomenclatureEquivalentReferenceObject
		{
			get { return (Find(Keys.NomenclatureEquivalentReferenceObject)); }
		}

		#endregion


		#region Конструкторы

		internal NomenclatureSubstitutesTypes(ParameterGroup group) : base(group) 
		{
		}

		#endregion


		#region Методы

		/// <summary>
		/// classGuid is ignored: every class gets the same wrapper, and analogue or equivalent is
		/// told apart later through IsInherit on the node.
		/// </summary>
		protected override NomenclatureSubstitutesType CreateClassObject(Guid classGuid)
		{
			return new NomenclatureSubstitutesType(this);
		}

		#endregion


		#region Список ключевых классов

		/// <summary>
		/// Fixed class GUIDs used both by the shortcut properties here and by the node's
		/// inheritance checks.
		/// </summary>
		public class Keys
		{
			public Keys()
			{
			}

			/// <summary>
			/// Класс 'Ссылочных объектов аналогов номенклатуры'.
			/// </summary>
			public static readonly Guid NomenclatureAnalogueReferenceObject = new Guid("c06dbc36-5a4a-40b9-93d1-690505aec22d");

			/// <summary>
			/// Класс 'Ссылочных объектов эквивалентов номенклатуры'.
			/// </summary>
			public static readonly Guid NomenclatureEquivalentReferenceObject = new Guid("9c55c03a-19a9-4b8b-9b33-1c59efc6b6ca");
		}

		#endregion
	}
}
