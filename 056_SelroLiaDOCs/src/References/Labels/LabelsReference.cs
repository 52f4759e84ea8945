using System;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.TableSections;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Parameters.Templates;
using SelroLia.DOCs.Model.Projection;
using SelroLia.DOCs.Model.Queries.FilterConditions;
using SelroLia.DOCs.Model.References.SaveValidators;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.References.ProjectManagement;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.References.Labels
{
	/// <summary>
	/// List of milestone labels attached to a project stage.
	/// </summary>
	public class LabelsReference : SpecialReference<LabelObject>
	{
		// Фабрика, которая будет создавать ссылки на LabelsReference.

		/// <summary>
		/// Фабрика, которая будет создавать ссылки на LabelsReference.
		/// </summary>
		public class Factory : SpecialReferenceFactory<LabelsReference, LabelsTypes>
		{
			internal Factory()
			{
				// No action required.
			}

			/// <summary>
			/// Метод вызывается при создании ссылки на справочник.
			/// </summary>
			/// <param name="masterGroup">Группа параметров мастер-ссылки.</param>
			/// <returns>Ссылка на <see cref="LabelsReference"/>.</returns>
			public override LabelsReference CreateReference(ParameterGroup masterGroup)
			{
				return new LabelsReference(masterGroup);
			}

			/// <summary>
			/// Метод вызывается при создании дерева классов.
			/// </summary>
			/// <param name="masterGroup">Группа параметров мастер-ссылки.</param>
			/// <returns>Дерево классов <see cref="LabelsReference"/>.</returns>
			public override LabelsTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new LabelsTypes(masterGroup);
			}
		}

		/// <summary>
		/// Guid справочника LabelsReference.
		/// </summary>
		/// <remarks>
		/// Метки этапа.
		/// </remarks>
		public static readonly Guid ReferenceId = new Guid("df3401e2-7dc6-4541-8033-0188a8c4d4bf");

		/// <summary>
		/// Создает объект справочника.
		/// </summary>
		/// <param name="masterGroup">Группа параметров мастер-ссылки.</param>
		private LabelsReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		/// <summary>
		/// Возвращает дерево классов данного справочника.
		/// </summary>
		/// <returns>Дерево классов данного справочника.</returns>
		/// <seealso cref="LabelsTypes"/>
		/// <seealso cref="LabelsType"/>
		public new LabelsTypes Classes => (LabelsTypes)base.Classes;

		/// <summary>
		/// Создает новый объект для переданного класса.
		/// </summary>
		/// <param name="classObject">Класс для которого нужно создать объект.</param>
		/// <returns>Созданный объект.</returns>
		protected override LabelObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			// Classes outside the labels tree produce no object, and every labels class produces a
			// plain LabelObject.
			LabelsType type = classObject as LabelsType;
			if (type == null)
				return null;

			return new LabelObject(this);
		}
	}
}
