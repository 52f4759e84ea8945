using System;
using System.Activities;
using System.ComponentModel;

using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Elements;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	/// <summary>
	/// Предоставляет заданное свойство связи типа объекта.
	/// </summary>
	public sealed class HierarchyLinkPropertyActivity : NativeActivity<object>, IActionActivity
	{
		/// <summary>
		/// Содержит название действия.
		/// </summary>
		public static readonly string Name = Texts.GetHierarchyLinkPropertyText;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="HierarchyLinkPropertyActivity"/>.
		/// </summary>
		public HierarchyLinkPropertyActivity()
		{
			DisplayName = Name;
		}

		/// <summary>
		/// Получает или задает элемент иерархии.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		[VariableExpression]
		public InArgument<string> HierarchyLink { get; set; }

		/// <summary>
		/// Получает или задает идентификатор получаемого свойства.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> Action { get; set; }

		protected override void CacheMetadata(NativeActivityMetadata metadata)
		{
			// Валидация входных параметров. Не являются обязательными.
			metadata.VerifyArgument(Action, Texts.ActionText, false);
			metadata.VerifyAccessorVariable(HierarchyLink, DefaultSupportedType.HierarchyLink, null, false);

			base.CacheMetadata(metadata);
		}

		/// <summary>
		/// Reads the named property from a hierarchy link. Action must be the name of a
		/// HierarchyLinkActionType member.
		/// </summary>
		protected override void Execute(NativeActivityContext context)
		{
			try
			{
				// Получаем значения входных параметров.
				var hierarchyLink = ActivityDataHelper.GetHierarchyLinkAccessorValue(context, HierarchyLink, true);
				string action = Action.Get(context);

				object result = null;
				// Enum.TryParse is case-sensitive and also accepts numeric strings. A null or
				// unknown action fails here, before any property is read.
				if (!System.Enum.TryParse(action, out HierarchyLinkActionType actionType))
					throw new ArgumentNullException(nameof(actionType));

				// Lookup of the property value is delegated to HierarchyLinkPropertyManager based
				// on the parsed action type.
				result = HierarchyLinkPropertyManager.GetPropertyValue(actionType, hierarchyLink);

				// Устанавливаем значения выходных параметров.
				Result.Set(context, result);
			}
			catch (Exception exception)
			{
				// Parse and lookup failures are wrapped so the error identifies this activity.
				throw new ActivityException(this, exception);
			}
		}
	}
}
