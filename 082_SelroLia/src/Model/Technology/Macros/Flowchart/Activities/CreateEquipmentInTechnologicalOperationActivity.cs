/*
 * Adds equipment to a technological operation, taking the equipment from one of two sources chosen
 * by the Action argument. CacheMetadata validates Action and checks Object against the operation
 * accessor type. At run time Action is parsed as an EquipmentSelectModeActionType. In Object mode,
 * the accessor held in the Equipment variable is passed to CreateEquipment. In Filter mode, a
 * filter built from the Filter argument against the technological equipment reference is passed
 * instead. Whatever CreateEquipment returns becomes the activity's result.
 */
using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.Macros.Flowchart.Classes;
using SelroLia.Model.Technology.Macros.Flowchart.Extensions;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.ObjectModel.Types;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	public sealed class CreateEquipmentInTechnologicalOperationActivity : CodeActivity<object>, IActionActivity, IFilterActivity
	{
		public static readonly string Name = "Создать оснащение в операции";

		/// <summary>
		/// Операция.
		/// </summary>
		[DefaultValue(null)]
		[Browsable(false)]
		[VariableExpression]
		public InArgument<string> Object { get; set; }

		/// <summary>
		/// Действие.
		/// </summary>
		[DefaultValue(null)]
		[Browsable(false)]
		public InArgument<string> Action { get; set; }

		/// <summary>
		/// Фильтр.
		/// </summary>
		[DefaultValue(null)]
		[Browsable(false)]
		public InArgument<string> Filter { get; set; }

		/// <summary>
		/// Оснащение.
		/// </summary>
		[DefaultValue(null)]
		[Browsable(false)]
		[VariableExpression]
		public InArgument<string> Equipment { get; set; }

		public CreateEquipmentInTechnologicalOperationActivity()
		{
			DisplayName = Name;
		}

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
			metadata.VerifyArgument(Action, Texts.ActionText, false);
			metadata.VerifyAccessorVariable(Object, TechnologicalDefaultSupportedType.TechnologicalOperation);

			base.CacheMetadata(metadata);
		}

		protected override object Execute(CodeActivityContext context)
		{
			var technologicalOperationAccessor = (TechnologicalOperationAccessor)context.GetObjectAccessorValue(Object);
			// Enum.TryParse matches member names case-sensitively and also accepts numeric text. A
			// number with no matching member therefore still parses and falls to the default
			// branch, while text that fails to parse raises ArgumentNullException.
			if (!Enum.TryParse(Action.Get(context), out EquipmentSelectModeActionType actionType))
				throw new ArgumentNullException(nameof(actionType));

			switch (actionType)
			{
				case EquipmentSelectModeActionType.Object:
					var equipmentObjectAccessor = context.GetObjectAccessorValue(Equipment, false);
					return ObjectModel.Types.Extensions.TechnologicalOperationAccessorExtensions.CreateEquipment(technologicalOperationAccessor, equipmentObjectAccessor);
				case EquipmentSelectModeActionType.Filter:
					// The equipment reference is looked up over the context's connection so that
					// the Filter expression is built against that reference rather than against
					// the operation.
					var referenceInfo = ReferenceHelper.Find(context.GetConnection(), SelroLia.Technology.TechnologyReferences.TechnologicalEquipment);
					var filter = ExpressionHelper.GetFilter(context, referenceInfo, Filter, true);
					return ObjectModel.Types.Extensions.TechnologicalOperationAccessorExtensions.CreateEquipment(technologicalOperationAccessor, filter);
				default:
					// Any parsed value other than Object or Filter ends the activity with
					// NotSupportedException carrying the value's text.
					throw new NotSupportedException(actionType.EnumToString());
			}
		}
	}
}
