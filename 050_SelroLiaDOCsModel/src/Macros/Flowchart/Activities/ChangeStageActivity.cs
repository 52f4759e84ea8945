/*
 * Workflow activity that moves reference objects to a named stage and returns whether every
 * eligible object was changed. Objects come from the Object variable or Reference argument and are
 * filtered to those whose parameter group supports stages. The stage is looked up by name on the
 * context's connection, and IgnoreScheme chooses between stage.Set and stage.Change. Any failure
 * is wrapped in ActivityException tied to this activity.
 */
using System;
using System.ComponentModel;
using System.Activities;
using System.Linq;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Stages;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	public sealed class ChangeStageActivity : CodeActivity<object>, IReferenceActivity
	{
		public static readonly string Name = Texts.ChangeObjectStageText;

		public ChangeStageActivity()
		{
			DisplayName = Name;
			// IgnoreScheme starts as false, so stage.Change is used unless the designer sets it.
			IgnoreScheme = new InArgument<bool>(false);
		}

		[Browsable(false)]
		[DefaultValue(null)]
		[VariableExpression]
		public InArgument<string> Object { get; set; }

		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> Reference { get; set; }

		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> Stage { get; set; }

		[DefaultValue(false)]
		public InArgument<bool> IgnoreScheme { get; set; }

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
			// Object is checked when metadata is cached as holding a reference-object accessor,
			// and Stage is checked as an argument.
			metadata.VerifyAccessorVariable(Object, DefaultSupportedType.ReferenceObject, null, true);
			metadata.VerifyArgument(Stage, Texts.Stage, false);
			base.CacheMetadata(metadata);
		}

		protected override object Execute(CodeActivityContext context)
		{
			try
			{
				// Objects from groups without stage support are dropped silently, so they do not
				// count against the comparison below.
				var referenceObjects = ActivityDataHelper.GetReferenceObjectValues(context, Object, Reference, true)
					.Where(obj => obj.Reference.ParameterGroup.SupportsStages).ToArray();

				var stageName = Stage.Get(context);
				var stage = SelroLia.DOCs.Model.Stages.Stage.Find(context.GetConnection(), stageName);
				// An unknown stage name fails the activity before any object is touched.
				if (stage == null)
					throw new ArgumentException(string.Format(Messages.StageDoesNotExistError, stageName), "stage");
				var changedObjects = IgnoreScheme.Get(context) ? stage.Set(referenceObjects) : stage.Change(referenceObjects);

				// The result is a boxed bool, not the changed objects. For example, 3 eligible
				// objects with 2 returned as changed gives 2 != 3, so false.
				return changedObjects.Count == referenceObjects.Length;
			}
			catch (Exception ex)
			{
				throw new ActivityException(this, ex);
			}
		}
	}
}
