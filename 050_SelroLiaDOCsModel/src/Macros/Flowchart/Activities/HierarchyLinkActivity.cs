/*
 * Returns, as a workflow result, the hierarchy link held in the variable that the HierarchyLink
 * argument refers to. CacheMetadata checks that argument against the hierarchy link type, and
 * Execute reads the value through ActivityDataHelper.
 */
using System;
using System.Activities;
using System.ComponentModel;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	/// <summary>
	/// Предоставляет связь объекта иерархии.
	/// </summary>
	public sealed class HierarchyLinkActivity : CodeActivity<object>
	{
		/// <summary>
		/// Содержит название действия.
		/// </summary>
		public static readonly string Name = Texts.GetVariableHierarchyLinkText;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="HierarchyLinkActivity"/>.
		/// </summary>
		public HierarchyLinkActivity()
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

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
			// This check runs when the workflow caches metadata, before any Execute call, so it
			// applies ahead of run time.
			metadata.VerifyAccessorVariable(HierarchyLink, DefaultSupportedType.HierarchyLink, null, false);

			base.CacheMetadata(metadata);
		}

		protected override object Execute(CodeActivityContext context)
		{
			try
			{
				return ActivityDataHelper.GetHierarchyLinkAccessorValue(context, HierarchyLink, true);
			}
			catch (Exception exception)
			{
				// Any failure, including one from the helper, is rethrown wrapped in an
				// ActivityException with this activity attached.
				throw new ActivityException(this, exception);
			}
		}
	}
}
