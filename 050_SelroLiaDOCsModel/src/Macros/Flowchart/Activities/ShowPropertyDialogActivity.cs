/*
 * A workflow activity that opens the property dialog of a single object through the macro context
 * and returns that call's result as object. CacheMetadata checks that Object names a
 * reference-object variable. Any failure, including one raised by the dialog call, is wrapped in
 * an ActivityException.
 */
using System;
using System.Activities;
using System.Windows.Forms;

using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Resources.Extensions;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Resources.Icons;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	/// <summary>
	/// Отображает дилоговое окно свойства объекта
	/// </summary>
	[ActivityItem("b8a61ceb-945c-47e0-9e79-5ab45b9bb320", Group = ToolboxGroup.Action, NameRes = nameof(Texts.ShowPropertyDialogText), DescriptionRes = nameof(Texts.ShowPropertyDialogDescriptionText), IconFileName = "MObjectOpen.ico", IconSize = IconSize.Size32, SourceId = (int)ObjectSymbols.View)]
	public sealed class ShowPropertyDialogActivity : CodeActivity<object>
	{
		/// <summary>
		/// Название данного действия
		/// </summary>
		public static readonly string Name = Texts.ShowPropertyDialogText;

		public ShowPropertyDialogActivity()
		{
			DisplayName = Name;
		}

		/// <summary>
		/// Объект, диалог свойств которого необходимо отобразить
		/// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DefaultValue(null)]
		[VariableExpression]
		public InArgument<string> Object { get; set; }

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
			// The variable must be of the reference-object type when the workflow is validated.
			metadata.VerifyAccessorVariable(Object, DefaultSupportedType.ReferenceObject);

			base.CacheMetadata(metadata);
		}

        protected override object Execute(CodeActivityContext context)
		{
			try
			{
                // A single accessor is read, so exactly one object's dialog is shown.
                var objectAccessor = ActivityDataHelper.GetObjectAccessorValue(context, Object);

                // The macro context is taken from the activity context, and whatever
                // ShowObjectPropertyDialog returns becomes the activity's result.
                return context.GetMacroContext().ShowObjectPropertyDialog(objectAccessor);
			}
			catch (Exception ex)
			{
				throw new ActivityException(this, ex);
			}
		}
	}
}
