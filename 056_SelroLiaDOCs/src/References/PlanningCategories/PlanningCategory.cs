/*
 * A planning category reference object. It exposes typed field parameters looked up by fixed Guid
 * keys, plus a to-many link to operand objects. Before saving, ValidateSaving requires that the
 * category applies to project elements or resources. It also requires an expression unless the
 * category is system or manual. Any non-empty expression must parse with NCalc, and each of its
 * parameter names must match the trimmed Name of a linked PlanningCategory.
 */
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Resources;
using NCalc;
using System;
using SelroLia.DOCs.References;

namespace SelroLia.DOCs.References.PlanningCategories
{
	/// <summary>
	/// Данные о категории планирования
	/// </summary>
	public class PlanningCategory :
		SpecialReferenceObject<PlanningCategoriesReference>
	{
		#region Константы

		/// <summary>
		/// Уникальные идентификаторы полей объекта
		/// </summary>
		public class FieldKeys
		{
			/// <summary>
			/// Поле: Наименование
			/// </summary>
			public static readonly Guid Name = new Guid( "afb52410-2aae-469c-8c81-6c583f2b4bdf" );

			/// <summary>
			/// Поле: Описание
			/// </summary>
			public static readonly Guid Description = new Guid( "1c707f56-de7f-445f-b6f2-ce6611ebea4c" );

			/// <summary>
			/// Поле: Использовать для объекта проекта
			/// </summary>
			public static readonly Guid ShowForProjectElement = new Guid( "f3436a6e-2a89-457b-ac35-0d2d14bafb69" );

			/// <summary>
			/// Поле: Использовать для ресурса
			/// </summary>
			public static readonly Guid ShowForResource = new Guid( "f982494e-d77e-44a0-acb6-923131249506" );

			/// <summary>
			/// Поле: Только положительные значения
			/// </summary>
			public static readonly Guid ShowPositiveValuesOnly = new Guid( "e17ec13c-80c5-4c6e-86f2-d805a9f73619" );

			/// <summary>
			/// Поле: Изменяется вручную
			/// </summary>
			public static readonly Guid IsManual = new Guid( "85f98844-2183-4c6d-9d89-e442583c390d" );

			/// <summary>
			/// Поле: Системная
			/// </summary>
			public static readonly Guid IsSystem = new Guid( "38d97d51-2baa-4031-ae16-72287a512cf9" );

			/// <summary>
			/// Поле: Выражение
			/// </summary>
			public static readonly Guid Expression = new Guid( "74d23795-9b16-4c0a-bd7f-5a59ef0d5359" );
		}

		/// <summary>
		/// Relation keys, used with Links.ToMany to reach linked objects.
		/// </summary>
		public class RelationKeys
		{
			/// <summary>
			/// Identifies the link whose objects act as operands of the expression.
			/// </summary>
			public static readonly Guid ExpressionOperands = new Guid( "c60e88fb-d163-4c28-827b-87b52035a497" );
		}

		#endregion

		/// <summary>
		/// Only code in the same assembly can construct a category, and it is always bound to a
		/// PlanningCategoriesReference.
		/// </summary>
		internal PlanningCategory( PlanningCategoriesReference reference )
			: base( reference )
		{ }

		#region Свойства

		/// <summary>
		/// Класса объекта ссылочника
		/// </summary>
		public PlanningCategoriesType Class => ( PlanningCategoriesType )base.Class;

		/// <summary>
		/// Наименование
		/// </summary>
		public StringParameter Name => ( StringParameter )this[ FieldKeys.Name ];

		/// <summary>
		/// Описание
		/// </summary>
		public StringParameter Description => ( StringParameter )this[ FieldKeys.Description ];

		/// <summary>
		/// Использовать для объекта проекта
		/// </summary>
		public BooleanParameter ShowForProjectElement => ( BooleanParameter )this[ FieldKeys.ShowForProjectElement ];

		/// <summary>
		/// Использовать для ресурса
		/// </summary>
		public BooleanParameter ShowForResource => ( BooleanParameter )this[ FieldKeys.ShowForResource ];

		/// <summary>
		/// Только положительные значения
		/// </summary>
		public BooleanParameter ShowPositiveValuesOnly => ( BooleanParameter )this[ FieldKeys.ShowPositiveValuesOnly ];

		/// <summary>
		/// Параметр изменяется вручную
		/// </summary>
		public BooleanParameter IsManual => ( BooleanParameter )this[ FieldKeys.IsManual ];

		/// <summary>
		/// Системная
		/// </summary>
		public BooleanParameter IsSystem => ( BooleanParameter )this[ FieldKeys.IsSystem ];

		/// <summary>
		/// Выражение
		/// </summary>
		public StringParameter Expression => ( StringParameter )this[ FieldKeys.Expression ];

		/// <summary>
		/// Коллекция связанных operand'ов
		/// </summary>
		public ReferenceObjectCollection ExpressionOperands
		{
			get
			{
				// These linked objects are the ones ValidateExpressionAndOperands searches when
				// resolving expression parameter names.
				return Links.ToMany[ RelationKeys.ExpressionOperands ].Objects;
			}
		}

		#endregion

		#region Вспомогательные методы
		/// <summary>
		/// Adds the object through the ExpressionOperands relation and returns whatever
		/// AddLinkedObject returns.
		/// </summary>
		public ReferenceObject AddProjectElementResLinks( ReferenceObject newLinkedObject )
		{
			return AddLinkedObject( RelationKeys.ExpressionOperands, newLinkedObject );
		}

		/// <summary>
		/// Удалить связанный операнд
		/// </summary>
		/// <param name="linkedObject">Связанный объект</param>
		public bool RemoveProjectElementResLinks( ReferenceObject linkedObject )
		{
			// Returns the result of RemoveLinkedObject for the ExpressionOperands relation.
			return RemoveLinkedObject( RelationKeys.ExpressionOperands, linkedObject );
		}

		/// <summary>
		/// The base validation runs first; after it, each check throws InvalidOperationException,
		/// so the first failing rule stops the save.
		/// </summary>
		protected override void ValidateSaving()
		{
			base.ValidateSaving();

			// For example, with both flags false, the message names both parameters; one true flag
			// is enough to pass.
			if (
				!ShowForProjectElement.Value &&
				!ShowForResource.Value )
			{
				throw new InvalidOperationException(
					string.Format( Messages.AtLeastOneParameterMustBeTrue,
						ShowForProjectElement.ParameterInfo.Name,
						ShowForResource.ParameterInfo.Name ) );
			}

			// A system or manually changed category may have no expression; all other categories
			// need one.
			if ( !IsSystem && !IsManual.Value )
			{
				if ( Expression.IsEmpty )
				{
					throw new InvalidOperationException(
						string.Format( Messages.ParameterValueNotSet,
							Expression.ParameterInfo.Name ) );
				}
			}

			// Runs for every category, so a system or manual category that does have an expression
			// still gets it checked.
			ValidateExpressionAndOperands();
		}

		private void ValidateExpressionAndOperands()
		{
			if ( Expression.IsEmpty )
				return;

			string expressionText = Expression.Value;

			if ( string.IsNullOrEmpty( expressionText ) )
				return;

			// The fully qualified NCalc type is needed because this class's Expression property
			// has the same name.
			NCalc.Expression expression = new NCalc.Expression( expressionText );

			// A parse error is reported with the parameter's name and NCalc's error text.
			if ( expression.HasErrors() )
			{
				throw new InvalidOperationException(
					string.Format( SelroLia.DOCs.Resources.ProjectManagement.Messages.InvalidParameterValue,
						Expression.ParameterInfo.Name,
						expression.Error ) );
			}

			bool hasContains;
			// For example, for "[Labor] + [Material]" both "Labor" and "Material" must match
			// linked categories. The match compares trimmed names exactly, so letter case matters,
			// and linked objects that are not PlanningCategory are ignored.
			foreach ( string parameterName in expression.GetParameterNames())
			{
				hasContains = ExpressionOperands.Any( o => ( o as PlanningCategory ) != null && ( ( o as PlanningCategory ).Name ).Value.Trim() == parameterName.Trim() );
				
				if ( !hasContains )
				{
					// The link group's name is placed in the message to tell the user where the
					// missing operand should be linked.
					string categoryTypeName = Links.ToMany[ RelationKeys.ExpressionOperands ].LinkGroup.Name;

					string message = string.Format( SelroLia.DOCs.Resources.ProjectManagement.Messages.OperandNotFoundAmongLinkedPlanningCategories, parameterName, categoryTypeName );
					throw new InvalidOperationException(
						string.Format( SelroLia.DOCs.Resources.ProjectManagement.Messages.InvalidParameterValue,
							Expression.ParameterInfo.Name,
							message ) );
				}
			}
		}
		#endregion
	}
}
