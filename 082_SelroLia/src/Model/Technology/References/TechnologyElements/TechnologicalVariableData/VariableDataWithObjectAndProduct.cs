using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.References;
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData
{
	public class VariableDataWithObjectAndProduct : ITypicalGroupTechnologyElementSyncInfo, IComparable, IComparable<VariableDataWithObjectAndProduct>
	{
		public VariableDataWithObjectAndProduct(string[] pathToParent, ISupportVariableData supportVariableDataObject,
			TechnologicalVariableDataReferenceObject variableData, ICompositionObject product)
		{
			PathToParent = pathToParent;
			SupportVariableDataObject = supportVariableDataObject;
			VariableData = variableData;
			Product = product;
			// Entries start as Ignore, so an entry takes part in synchronisation only after its
			// state is changed.
			State = SyncState.Ignore;
			// The collection is created once and exposed read-only, so children are added to this
			// instance.
			Nodes = new List<ITypicalGroupTechnologyElementSyncInfo>();
		}

		#region ITypicalGroupTechnologyElementSyncInfo Members

		public ICollection<ITypicalGroupTechnologyElementSyncInfo> Nodes { get; }
		public int OrderNumber { get; set; }

		/// <summary>
		///     гуид объекта данных вариативности
		/// </summary>
		/// <value>The гуид.</value>
		public Guid Guid => SupportVariableDataObject?.Guid ?? Guid.Empty;

		/// <summary>
		///     Путь для построения типовой группы и откуда будет браться объект вариативности.
		/// </summary>
		/// <value>The Путь к родителю.</value>
		public string[] PathToParent { get; }

		public ISupportVariableData SupportVariableDataObject { get; }

		/// <summary>
		///     Объект, который будет мапится с типовым объектом.
		/// </summary>
		/// <value>The поставляемый объект.</value>
		public IVariableDataObject VariableData { get; set; }

		/// <summary>
		///     Графический объект, на котором расположен объект, в котором мапится поставляемый объект.
		/// </summary>
		/// <value>The produce.</value>
		public ICompositionObject Product { get; }

		/// <summary>
		///     Текущее состояние элемента для сихронизации.
		/// </summary>
		/// <value>The state.</value>
		public SyncState State { get; set; }

		/// <summary>
		///     Уровень вложенности элемента.
		/// </summary>
		/// <value>The level.</value>
		public int Level { get; set; }

		#endregion

		public IVariableDataObject CreateVariableData(IVariableDataObject parent)
		{
			// Variant data is created under the given parent for this entry's product.
			return SupportVariableDataObject.CreateVariableData(parent, Product);
		}

		public IVariableDataObject CreateVariableData(ReferencesStorage referencesStorage, IVariableDataObject parent, ISaveService saveService)
		{
			return SupportVariableDataObject.CreateVariableData(referencesStorage, parent, Product, saveService);
		}

		#region IComparable Members

		public int CompareTo(object obj)
		{
			// Any object that is not this type throws InvalidCastException, and null goes on to
			// throw in the typed comparison.
			return CompareTo((VariableDataWithObjectAndProduct) obj);
		}

		public int CompareTo(VariableDataWithObjectAndProduct other)
		{
			// Both entries must have a non-null source object; unlike Guid, no Guid.Empty fallback
			// is applied here, so a null other or null source object throws.
			return SupportVariableDataObject.Guid.CompareTo(other.SupportVariableDataObject.Guid);
		}

		#endregion
	}
}
