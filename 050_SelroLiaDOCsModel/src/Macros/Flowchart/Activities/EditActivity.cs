/*
 * Runs one edit operation on the object held in a flowchart variable: begin changes, begin changes
 * for a class, cancel changes, save or delete. The Action argument holds the name of an
 * EditActionType value that picks the operation. At design time CacheMetadata checks that the
 * action name parses, and for BeginChangesClass that the variable is a reference object and a
 * class is given. At run time Execute reads the variable, dispatches on the parsed action, and
 * returns a value only for Delete; every exception is wrapped in an ActivityException that names
 * this activity.
 */
using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	#region Activity edting

	public sealed class EditActivity : NativeActivity<object>, IActionActivity, IClassObjectActivity
	{
		public static readonly string Name = Strings.Texts.EditingText;

		public EditActivity()
		{
			DisplayName = Name;
			Constraints.AddAction(this);
		}

		[Browsable(false)]
		[DefaultValue(null)]
		[VariableExpression]
		public InArgument<string> Variable
		{
			get;
			set;
		}

		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> Action
		{
			get;
			set;
		}

		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> Reference
		{
			get;
			set;
		}

		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> ClassObject
		{
			get;
			set;
		}

		protected override void CacheMetadata(NativeActivityMetadata metadata)
		{
			VariableInfo variable = metadata.VerifyVariable(Variable);
			// Action.ToValue() reads the value fixed at design time; if it is not an
			// EditActionType name, one validation error is added and the class-specific checks are
			// skipped.
			if (!Enum.TryParse<EditActionType>(Action.ToValue(), out var actionType))
			{
				metadata.AddValidationArgumentError(Strings.Texts.ActionText);
			}
			else if (actionType == EditActionType.BeginChangesClass)
			{
				// An unresolved variable (null info) skips the type check, so only a known
				// variable of another type is rejected.
				if (variable != null && variable.DefaultType != DefaultSupportedType.ReferenceObject)
					metadata.AddValidationError(string.Format(Strings.Messages.TypeNotSupportedException, variable.Type.Name));

				metadata.VerifyArgument(ClassObject, Strings.Texts.Class);
			}

			base.CacheMetadata(metadata);
		}

		protected override void Execute(NativeActivityContext context)
		{
			try
			{
				// obj is dynamic, so BeginChanges, CancelChanges, Save and Delete bind at run time
				// to whatever the variable holds; a value without that member throws, and the
				// catch below wraps the error.
				dynamic obj = ActivityDataHelper.GetVariableValue(context, Variable, true);
				if (!Enum.TryParse<EditActionType>(Action.Get(context), out var actionType))
					throw new ArgumentNullException("actionType");

				// Stays null for every action except Delete, so Result is null in those cases.
				object result = null;
				switch (actionType)
				{
					case EditActionType.BeginChanges:
						{
							obj.BeginChanges();
							break;
						}
					case EditActionType.BeginChangesClass:
						{
							// The value is checked again at run time, because the design-time
							// check only sees the declared variable type.
							if (obj is ObjectAccessor)
							{
								string classObject = ClassObject.Get(context);
								((ObjectAccessor)obj).BeginChangesClass(classObject);
							}
							else
								throw new ArgumentException(string.Format(Strings.Messages.TypeNotSupportedException, ((object)obj).GetType().FullName), "Variable");
							break;
						}
					case EditActionType.CancelChanges:
						{
							if (obj is ObjectAccessor)
							{
								ReferenceObject reference = (ReferenceObject)obj;
								if (reference.SaveSet != null)
								{
									// When the object belongs to a save set, the whole set is
									// cancelled first; a deleted object stops here without its own
									// CancelChanges, otherwise editing is reopened with
									// BeginChanges(true) before the object's CancelChanges runs.
									reference.SaveSet.CancelChanges();
									if (reference.IsDeleted)
										break;
									reference.BeginChanges(true);
								}
							}
							obj.CancelChanges();
							break;
						}
					case EditActionType.Save:
						{
							if (obj is ObjectAccessor)
							{
								ReferenceObject reference = (ReferenceObject)obj;
								if (reference.SaveSet != null)
								{
									// The save set's changes are ended and editing is reopened
									// before the object's own Save call, mirroring the cancel
									// path.
									reference.SaveSet.EndChanges();
									reference.BeginChanges(true);
								}
							}
							obj.Save();
							break;
						}
					case EditActionType.Delete:
						{
							result = obj.Delete();
							break;
						}
				}
				// An action value not handled by the switch leaves result null and sets a null
				// Result.
				Result.Set(context, result);
			}
			catch (Exception error)
			{
				throw new ActivityException(this, error);
			}
		}
	}

	#endregion
}
