using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using System;

namespace SelroLia.DOCs.Model.References.Remarks.DependeciesOfRemarks
{
	#region DependencyOfRemarkTypes classes
	/// <summary>
	/// Класс Зависимости замечаний
	/// </summary>
	public class DependencyOfRemarkType : ClassObject
	{
		/// <summary>
		/// Created only by DependencyOfRemarkTypes.CreateClassObject.
		/// </summary>
		internal DependencyOfRemarkType(DependencyOfRemarkTypes owner) : base(owner)
		{
		}

		/// <summary>
		/// Коллекция классов Зависимости замечаний
		/// </summary>
		public new DependencyOfRemarkTypes Classes
		{
			get
			{
				// The cast holds because the owner passed in is always a DependencyOfRemarkTypes.
				return (DependencyOfRemarkTypes)base.Classes;
			}
		}

		/// <summary>
		/// Свойство, показывающее, является ли класс потомком класса Зависимости замечаний
		/// </summary>
		public bool IsDependenciesOfRemarks
		{
			get
			{
				// True for the base class itself and for every class derived from it, as decided
				// by IsInherit.
				return this.IsInherit(DependencyOfRemarkTypes.Keys.DependenciesOfRemarks);
			}
		}
	}

	/// <summary>
	/// Коллекция классов Зависимости замечаний
	/// </summary>
	public class DependencyOfRemarkTypes : SpecialClassTree<DependencyOfRemarkType>
	{
		/// <summary>
		/// Ключи системных описателей класов классификатора Зависимости замечаний
		/// </summary>
		public static class Keys
		{
			/// <summary>
			/// Key of the root class of the dependency classifier. IsDependenciesOfRemarks checks
			/// against it.
			/// </summary>
			public static readonly Guid DependenciesOfRemarks = new Guid(0x1512dff9, 0x7816, 0x4375, 0xB2, 0xF8, 0x6B, 0xEF, 0x20, 0x7B, 0xF6, 0xB8);
		}

		internal DependencyOfRemarkTypes(ParameterGroup group) : base(group)
		{
		}

		/// <summary>
		/// Типизированный описатель класса Зависимости замечаний
		/// </summary>
		public DependencyOfRemarkType DependenciesOfRemarks
		{
			get
			{
				return this.Find(Keys.DependenciesOfRemarks);
			}
		}

		/// <summary>
		/// The same type is used for every class guid.
		/// </summary>
		protected override DependencyOfRemarkType CreateClassObject(Guid classGuid)
		{
			return new DependencyOfRemarkType(this);
		}
	}
	#endregion
}
