using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.ManufactureRoute;
using SelroLia.DOCs.References.ResourcesUsed;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.References.ManufacturePositions
{
	/// <summary>
	/// Позиция производства: изделие и его технология, маршрут (узлы) и ресурсы изделия.
	/// Идентификаторы полей и связей – этой сборки (см. README).
	/// </summary>
	public class ManufacturePositionObject : SpecialReferenceObject<ManufacturePositionsReference>
	{
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid("44b0d415-4d8f-58d7-953c-4a350d921f81");

			/// <summary>
			/// Ключ объекта изделия.
			/// </summary>
			public static readonly Guid Product = new Guid("5d0a08b1-171f-5809-b4c2-f3aac176382d");

			/// <summary>
			/// Ключ объекта технологии изделия.
			/// </summary>
			public static readonly Guid Technology = new Guid("dbbe32f7-02b8-50c9-b893-713611ed55eb");

			/// <summary>
			/// Позиция действует.
			/// </summary>
			public static readonly Guid IsActiv = new Guid("8b83e459-ca22-5f37-b24b-bd9bd5ecaf13");
		}

		public class RelationKeys
		{
			/// <summary>
			/// Узлы маршрута (таблица позиции).
			/// </summary>
			public static readonly Guid Routes = ManufactureRouteReference.ReferenceId;

			public static readonly Guid ProductItemResources = new Guid("d372f2d8-264f-577e-99eb-aeb8be27a985");
		}

		internal ManufacturePositionObject(ManufacturePositionsReference reference) : base(reference)
		{
		}

		public new ManufacturePositionsType Class => (ManufacturePositionsType)base.Class;

		/// <summary>
		/// Узлы маршрута позиции по порядку.
		/// </summary>
		public IEnumerable<ReferenceObject> Routes => Links.ToMany[RelationKeys.Routes].Objects;

		/// <summary>
		/// Ресурсы изделия, которые позиция переносит в план.
		/// </summary>
		public IEnumerable<ResourcesUsedReferenceObject> ProductItemResources =>
			Links.ToMany[RelationKeys.ProductItemResources].GetLinkedObjects<ResourcesUsedReferenceObject>();
	}
}
