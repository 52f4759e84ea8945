using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.References.WorkTime;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.References.ManufactureRoute
{
	/// <summary>
	/// Узел маршрута позиции производства: подразделение, штучное и подготовительное время (каждое в
	/// своей единице времени) и ресурсы узла. Идентификаторы полей и связей – этой сборки (см. README).
	/// </summary>
	public class RouteNodeObject : SpecialReferenceObject<ManufactureRouteReference>
	{
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid("e34f9d4e-c237-57fa-87bc-bc98fede3be7");

			/// <summary>
			/// Штучное время (на одно изделие).
			/// </summary>
			public static readonly Guid PieceTime = new Guid("f0b40010-04dc-5c77-933d-4a2f4ad9d8cf");

			/// <summary>
			/// Подготовительно-заключительное время (на партию).
			/// </summary>
			public static readonly Guid PrepTime = new Guid("05e56455-5ead-57d2-94d7-3a17db109562");

			/// <summary>
			/// Guid единицы штучного времени.
			/// </summary>
			public static readonly Guid PieceUnit = new Guid("e34c1963-d845-5869-b20b-91ba6885ebd5");

			/// <summary>
			/// Guid единицы подготовительного времени.
			/// </summary>
			public static readonly Guid PrepUnit = new Guid("f3f3d00e-8b6f-5a49-bb73-34c439fd1873");
		}

		public class RelationKeys
		{
			public static readonly Guid Department = new Guid("5465eba4-c558-5f18-ab8d-0a11d3b85f93");

			public static readonly Guid Resources = new Guid("45174c17-2017-50ac-bc44-7b237ebeed1f");
		}

		/// <summary>
		/// Базовая единица времени справочника единиц (секунда).
		/// </summary>
		private static readonly Guid _secondUnitId = new Guid("0c411156-c8f9-4d38-be5f-d3dba8750dad");

		internal RouteNodeObject(ManufactureRouteReference reference) : base(reference)
		{
		}

		public new ManufactureRouteType Class => (ManufactureRouteType)base.Class;

		/// <summary>
		/// Подразделение, в котором выполняется узел.
		/// </summary>
		public ReferenceObject Department => GetObject(RelationKeys.Department);

		/// <summary>
		/// Ресурсы узла на одно изделие.
		/// </summary>
		public IEnumerable<ResourcesUsedReferenceObject> Resources =>
			Links.ToMany[RelationKeys.Resources].GetLinkedObjects<ResourcesUsedReferenceObject>();

		/// <summary>
		/// Длительность узла для партии из count изделий: подготовительное время и штучное на каждое изделие.
		/// </summary>
		public TimeSpan CalculateDuration(int count)
		{
			return GetTime(FieldKeys.PrepTime, FieldKeys.PrepUnit, 1) + GetTime(FieldKeys.PieceTime, FieldKeys.PieceUnit, count);
		}

		/// <summary>
		/// Трудоёмкость узла для партии из count изделий.
		/// </summary>
		public TimeSpan CalculateWorkload(int count)
		{
			return CalculateDuration(count);
		}

		/// <summary>
		/// Копии ресурсов узла для партии из count изделий на срок узла от startDate по календарю
		/// workTimeManager; количество оборотных ресурсов умножается на count. Копии не сохранены.
		/// </summary>
		public IEnumerable<ResourcesUsedReferenceObject> CopyResources(int count, DateTime startDate, WorkTimeManager workTimeManager)
		{
			TimeSpan duration = CalculateDuration(count);
			DateTime endDate = duration.Ticks > 0 ? workTimeManager.CalcTaskEndTime(startDate, duration) : startDate;

			var result = new List<ResourcesUsedReferenceObject>();
			foreach (var resource in Resources.ToList())
			{
				var copy = resource.CreateCopy() as ResourcesUsedReferenceObject;
				if (copy == null)
					continue;

				copy.StartDate.Value = startDate;
				copy.EndDate.Value = endDate;
				if (resource.Class.IsExpendableResourcesUsedReference)
					copy.Number.Value = resource.Number.Value * count;

				result.Add(copy);
			}

			return result;
		}

		private TimeSpan GetTime(Guid timeKey, Guid unitKey, int count)
		{
			double value = Convert.ToDouble(this[timeKey].Value) * count;
			if (value == 0)
				return TimeSpan.Zero;

			// Время задано в единице узла; без единицы или в единице не от секунды – в часах.
			Guid unitId = this[unitKey].Value is Guid guid ? guid : Guid.Empty;
			Unit unit = unitId == Guid.Empty ? null : new UnitReference(Reference.Connection).Find(unitId) as Unit;
			Unit baseUnit = unit?.Class.GetBaseUnit();
			if (baseUnit == null || baseUnit.SystemFields.Guid != _secondUnitId)
				return TimeSpan.FromHours(value);

			return TimeSpan.FromSeconds(UnitReference.Convert(value, unit, baseUnit));
		}
	}
}
