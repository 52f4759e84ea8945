using System.Collections.Generic;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Extensions;
using SelroLia.DOCs.Model.Tables;

namespace SelroLia.DOCs.Model.Operations.Include
{
	/// <summary>
	/// Объект результата включения.
	/// </summary>
	public abstract class InclusionResultObject
	{
		private bool _isManualAmount;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="InclusionResultObject"/>.
		/// </summary>
		protected InclusionResultObject(DesktopObjectWithLink linkedObject, ClassObject elementType, ReferenceDataProvider dataProvider)
		{
			ReferenceDataProvider = dataProvider;
			ElementType = elementType;
			LinkedObject = linkedObject.DesktopObject;
			HierarchyLink = linkedObject.Link;
			Include = true;
		}

		/// <summary>
		/// Провайдер данных из ссылочных объектов.
		/// </summary>
		public ReferenceDataProvider ReferenceDataProvider { get; private set; }

		/// <summary>
		/// Имеет ли объект ошибку.
		/// </summary>
		public virtual bool HasError { get { return false; } }

		/// <summary>
		/// Текст ошибки.
		/// </summary>
		public virtual string ErrorText { get { return string.Empty; } }

		/// <summary>
		/// Тип включаемого объекта.
		/// </summary>
		public ClassObject ElementType { get; private set; }

		/// <summary>
		/// Включаемый объект.
		/// </summary>
		public DesktopObject LinkedObject { get; private set; }

		/// <summary>
		/// Иерархическая ссылка на объект.
		/// </summary>
		public ComplexHierarchyLink HierarchyLink { get; private set; }

		/// <summary>
		/// Родительский объект.
		/// </summary>
		public TaskInclusionResultObject Parent { get; protected set; }

		/// <summary>
		/// Следует ли включать объект.
		/// </summary>
		public virtual bool Include { get; set; }

		/// <summary>
		/// Количество единиц объекта из связи.
		/// </summary>
		public double Amount { get; protected set; }

		/// <summary>
		/// Общее количество единиц объекта из связи.
		/// </summary>
		public virtual double TotalAmount { get; set; }

		/// <summary>
		/// Является ли указанное <see cref="TotalAmount"/> заданным вручную.
		/// </summary>
		public bool IsManualAmount
		{
			// A root object has no parent to scale from, so its total always counts as manually
			// set.
			get { return _isManualAmount || Parent == null; }
			set
			{
				// Returning early when the value is unchanged keeps the total from being
				// recomputed needlessly.
				if (_isManualAmount == value)
					return;

				_isManualAmount = value;
				// Turning the manual flag off recomputes the total from the parent, e.g. Amount 2
				// under a parent total of 5 gives 10.
				if (!value && Parent != null)
					TotalAmount = Amount * Parent.TotalAmount;
			}
		}

		/// <summary>
		/// Перечень дочерних объектов.
		/// </summary>
		public IEnumerable<InclusionResultObject> Children { get { return GetChildren(); } internal set { SetChildren(value); } }

		/// <summary>
		/// Установить дочерние объекты.
		/// </summary>
		/// <param name="children">Дочерние объекты.</param>
		protected abstract void SetChildren(IEnumerable<InclusionResultObject> children);

		/// <summary>
		/// Метод, возвращающий дочерние объекты.
		/// </summary>
		protected abstract IEnumerable<InclusionResultObject> GetChildren();

		/// <summary>
		/// Склонировать объект.
		/// </summary>
		public abstract InclusionResultObject Clone();

		/// <summary>
		/// Получить количество единиц объекта из заданного пути.
		/// </summary>
		/// <param name="linkedObject">Привязанный объект.</param>
		/// <param name="path">Путь.</param>
		protected static double GetAmount(DesktopObjectWithLink linkedObject, Search.Path.ReferencePath path)
		{
			if (path != null)
			{
				// The hierarchy link is passed so the value is read in the context of this
				// particular link.
				var objectValue = linkedObject.DesktopObject.GetObjectValue(path, linkedObject.Link);
				if (objectValue != null && objectValue.IsParameter)
					return objectValue.ToDouble();
			}

			// With no path, or when the path does not yield a parameter value, the amount defaults
			// to 1 so the parent total passes through unscaled.
			return 1;
		}
	}
}
