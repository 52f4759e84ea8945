/*
 * Activity that adds equipment to a technological step and returns what the step's CreateEquipment
 * call returns. CacheMetadata verifies the Action argument and that Object is a step-typed
 * accessor variable. At run time the Action text is parsed as an EquipmentSelectModeActionType.
 * With Object, the equipment is taken from the Equipment variable as an accessor. With Filter, a
 * filter is built over the technological equipment reference from the Filter argument.
 */
using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Technology;
using SelroLia.Model.Technology.Macros.Flowchart.Activities.Base;
using SelroLia.Model.Technology.Macros.Flowchart.Classes;
using SelroLia.Model.Technology.Macros.Flowchart.Extensions;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.ObjectModel.Types;
using SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	/// <summary>
	/// Действие, реализующее создание оснащения в переходе.
	/// </summary>
	public sealed class CreateEquipmentInTechnologicalStepActivity : CodeActivity<Object>, IActionActivity, IFilterActivity
	{
		#region short data			
			/// <summary>
			/// Имя действия.
			/// </summary>				
			public static readonly string Name = "Создать оснащение в переходе";			
		#endregion

		#region properties
			/// <summary>
			/// Variable holding the step that receives the equipment.
			/// </summary>
			[Browsable(false)]
			[DefaultValue(null)]		
			[VariableExpression]
			public InArgument<String> Object { get; set; }			
			
			/// <summary>
			/// Name of an EquipmentSelectModeActionType member that chooses how the equipment is
			/// given.
			/// </summary>
			[Browsable(false)]
			[DefaultValue(null)]		
			public InArgument<String> Action { get; set; }			
			
			/// <summary>
			/// Filter expression, used only when Action is Filter.
			/// </summary>
			[Browsable(false)]
			[DefaultValue(null)]		
			public InArgument<String> Filter { get; set; }
			
			/// <summary>
			/// Variable holding the equipment accessor, used only when Action is Object.
			/// </summary>
			[Browsable(false)]
			[DefaultValue(null)]
			[VariableExpression]
			public InArgument<String> Equipment { get; set; }
		#endregion		
						
		/// <inheritdoc/>
		public CreateEquipmentInTechnologicalStepActivity()
		{
			DisplayName = Name;
		}		
		
		/// <inheritdoc/>
		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{									
			// Action is checked before the Object variable, then the base metadata is collected.
			metadata.VerifyArgument(Action, Texts.ActionText);
			metadata.VerifyAccessorVariable(Object, TechnologicalDefaultSupportedType.TechnologicalStep);
			
			base.CacheMetadata(metadata);
		}

		/// <inheritdoc/>
		protected override Object Execute(CodeActivityContext context)
		{			
			// The as cast gives the step accessor, or null for an accessor of another type.
			var technologicalStep = context.GetObjectAccessorValue(Object, true) as TechnologicalStepAccessor;		
			var equipmentSelectModeAction = Action.Get(context);
			// Enum.TryParse is case-sensitive and also accepts integer strings. An empty or null
			// Action fails here and becomes an ArgumentNullException named actionType.
			if (!Enum.TryParse(equipmentSelectModeAction, out EquipmentSelectModeActionType actionType))
			{
				throw new ArgumentNullException("actionType");
			}

			switch (actionType)
			{
				case EquipmentSelectModeActionType.Object:
					// Here the equipment is read as a general object accessor rather than a
					// specific accessor type.
					var objectAccessor = context.GetObjectAccessorValue(Equipment, false);
					return technologicalStep.CreateEquipment(objectAccessor);
				case EquipmentSelectModeActionType.Filter:
					// The reference is found through the connection of the running workflow
					// context.
					var reference = ReferenceHelper.Find(context.GetConnection(), TechnologyReferences.TechnologicalEquipment);
					var filter = ExpressionHelper.GetFilter(context, reference, Filter);
					return technologicalStep.CreateEquipment(filter);

				default:
					// Reached when an integer string such as "7" parsed but matches none of the
					// handled members.
					throw new NotSupportedException(actionType.ToString());					
			}
		}		
	}
}
