namespace SelroLia.DOCs.References.ProjectResources
{
	using System;

	using Common.Comparers;

	using Model;
	using Model.Parameters;
	using Model.References;

	using Resources.ProjectManagement;

	/// <summary>
	/// Иерархическая связь, отвечающая за объект справочника «Ресурсы проекта».
	/// </summary>
	public class ProjectResourcesHierarchyLink : SpecialComplexHierarchyLink<ProjectResourcesReference, ProjectResourcesReferenceObject>
	{
		/// <summary>
		/// Ключи параметров объекта справочника «Ресурсы проекта»
		/// </summary>
		public static class FieldKeys
		{
			/// <summary>
			/// Дата начала действия связи
			/// </summary>
			public static readonly Guid StartDate = new Guid("9cf978c2-5c86-4e23-8937-f083b3ec807a");

			/// <summary>
			/// Дата окончания действия связи
			/// </summary>
			public static readonly Guid EndDate = new Guid("d1e62943-073b-4725-b5f6-cc74f83eec52");

			/// <summary>
			/// Включать в расчет фонда рабочего времени.
			/// </summary>
			public static readonly Guid IncludeToWorkFundCalc = new Guid("8f720aba-1832-45d7-918a-7c0215b42d5f");

			/// <summary>
			/// Приходящий объем работ назначенного ресурса.
			/// </summary>
			public static readonly Guid IncomingNumber = new Guid("62d6fcef-9e96-4c1d-a305-d4244769a8b3");
		}

		/// <summary>
		/// Иерархическая связь, отвечающая за объект справочника «Ресурсы проекта».
		/// </summary>
		/// <param name="reference">Ссылка на справочник.</param>
		internal ProjectResourcesHierarchyLink(ProjectResourcesReference reference)
			: base(reference)
		{
		}

		/// <summary>
		/// Дата начала действия связи
		/// </summary>
		public DateTimeParameter StartDate => (DateTimeParameter)this[FieldKeys.StartDate];

		/// <summary>
		/// Дата окончания действия связи
		/// </summary>
		public DateTimeParameter EndDate => (DateTimeParameter)this[FieldKeys.EndDate];

		/// <summary>
		/// Включать в расчет фонда рабочего времени.
		/// </summary>
		public BooleanParameter IncludeToWorkFundCalc => (BooleanParameter)this[FieldKeys.IncludeToWorkFundCalc];

		/// <summary>
		/// Приходящий объем работ назначенного ресурса.
		/// Сколько ресурса приходит на хранение в течении указанного временного отрезка (в моменте/суммарно и тд).
		/// </summary>
		public DoubleParameter IncomingNumber => (DoubleParameter)this[FieldKeys.IncomingNumber];

		/// <inheritdoc/>
		public override bool EndChanges()
		{
			// The start may not be after the end. Dates that differ only by milliseconds count as
			// equal, so they do not throw.
			if(!DateTimeComparison.WithoutMilliseconds(this.StartDate.Value, this.EndDate.Value) 
				&& this.StartDate.Value >
				this.EndDate.Value)
			{
				throw new InvalidOperationException(Messages.InclusionDatesCollision);
			}
			// Validation runs before the edit is committed, so an invalid range is never stored.
			return base.EndChanges();
		}
	}
}
