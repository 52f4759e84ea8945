using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Remarks.DependeciesOfRemarks
{
	#region DependeciesOfRemarksReference class
	/// <summary>
	/// Справочник Зависимости замечаний
	/// </summary>
	public class DependenciesOfRemarksReference : SpecialReference<DependencyOfRemarkReferenceObject>
	{
		/// <summary>
		/// Фабрика главной ссылки для подключения справочника Зависимости замечаний
		/// </summary>
		public class Factory : SpecialReferenceFactory<DependenciesOfRemarksReference, DependencyOfRemarkTypes>
		{
			/// <summary>
			/// Internal, so the factory is only created within the assembly.
			/// </summary>
			internal Factory()
			{
			}

			/// <summary>
			/// см. документацию базового класса
			/// </summary>
			public override DependenciesOfRemarksReference CreateReference(ParameterGroup masterGroup)
			{
				// Builds the reference on top of an already loaded master group instead of a
				// connection.
				return new DependenciesOfRemarksReference(masterGroup);
			}

			/// <summary>
			/// см. документацию базового класса
			/// </summary>
			public override DependencyOfRemarkTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new DependencyOfRemarkTypes(masterGroup);
			}
		}

		/// <summary>
		/// Ключи системных описателей основной ссылки на справочник "Зависимости замечаний".
		/// </summary>
		public static readonly Guid ReferenceId = new Guid(0xD615A9F7, 0xF90C, 0x425C, 0xB9, 0x2B, 0x4B, 0xD9, 0x78, 0x0D, 0xB3, 0xD1);

		/// <summary>
		/// Opens the reference by its fixed ReferenceId over the given connection.
		/// </summary>
		public DependenciesOfRemarksReference(ServerConnection connection) : base(connection, ReferenceId)
		{
		}

		private DependenciesOfRemarksReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		/// <summary>
		/// Возвращает список зависимостей справочника, связанных с задачей.
		/// </summary>
		/// <param name="referenceObject"> Задача</param>
		/// <returns> Список зависимостей </returns>
		public List<DependencyOfRemarkReferenceObject> FindDependencies(ReferenceObject referenceObject) 
		{
			// Rejected here so that a null object fails with a clear argument error instead of
			// failing on SystemFields.
			if (referenceObject == null)
			{
				throw new ArgumentNullException(nameof(referenceObject));
			}
			return FindDependencies(referenceObject.SystemFields.Guid);
		}

		/// <summary>
		/// Возвращает список зависимостей справочника, связанных с задачей.
		/// </summary>
		/// <param name="referenceObjectGuid"> Guid объекта справочника </param>
		/// <returns> Список зависимостей </returns>
		public List<DependencyOfRemarkReferenceObject> FindDependencies(Guid referenceObjectGuid) 
		{
			// The field is looked up by its system key, so renaming the field does not break the
			// search.
			var refObjGuidParam = this.ParameterGroup.Parameters.Find(DependencyOfRemarkReferenceObject.FieldKeys.ReferenceObjectGuid);

			// The filter is disposed when the block ends, including when Find throws.
			using (Filter filter = new Filter(this.ParameterGroup))
			{
				// Exact match on the stored object guid. A guid with no records gives an empty
				// list, not null.
				filter.Terms.AddTerm(refObjGuidParam, ComparisonOperator.Equal, referenceObjectGuid);
				// OfType drops any result that is not a dependency object instead of throwing on
				// it.
				return this.Find(filter).OfType<DependencyOfRemarkReferenceObject>().ToList();
			}
		}

		/// <summary>
		/// Коллекция типов исходных объектов справочника Зависимости замечаний
		/// </summary>
		public new DependencyOfRemarkTypes Classes
		{
			get
			{
				return (DependencyOfRemarkTypes)base.Classes;
			}
		}

		/// <summary>
		/// Returns null for classes that are not DependencyOfRemarkType, so objects of foreign
		/// classes are never built here.
		/// </summary>
		protected override DependencyOfRemarkReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			var type = classObject as DependencyOfRemarkType;
			if (type == null)
			{
				return null;
			}
			if (type.IsDependenciesOfRemarks)
			{
			}
			return new DependencyOfRemarkReferenceObject(this);
		}
	}
	#endregion
}
