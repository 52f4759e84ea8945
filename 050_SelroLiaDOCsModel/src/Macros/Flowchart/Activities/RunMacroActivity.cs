/*
 * Runs a stored macro named by ReferenceObject, optionally at an entry point, and sets the macro's
 * return value as Result. Arguments come from the results of the child activities, read through
 * Activities and ActivitiesResult from the base class. GetMacro resolves the macro from the
 * connection's Macros collection and caches it with its key string until that string changes or
 * Dispose clears it. All run-time errors are wrapped in an ActivityException.
 */
using System;
using System.Activities;
using System.ComponentModel;
using System.Linq;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.References.Macros;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	#region Activity macro running

	public sealed class RunMacroActivity : SequenceResultActivityReturnBase, IReferenceObjectActivity, IDisposable
	{
		public static readonly string Name = Strings.Texts.ExecuteMacrosText;

		public RunMacroActivity()
		{
			DisplayName = Name;

			Constraints.AddReferenceObject(this);
		}

		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> ReferenceObject
		{
			get;
			set;
		}

		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> EntryPoint
		{
			get;
			set;
		}

		protected override void CacheMetadata(NativeActivityMetadata metadata)
		{
			// Checked only for a literal entry point that is not an expression: its parameter
			// count must equal the number of child activities, so two parameters with three
			// children adds an error.
			if (ExpressionHelper.TryParseInArgumentValue<string>(EntryPoint, out string entryPoint))
			{
				if (!entryPoint.IsExpression() && entryPoint.GetParametersCount() != Activities.Count)
				{
					metadata.AddValidationError(Strings.Messages.ParametersCountInMethodError);
				}
			}

			base.CacheMetadata(metadata);
		}

		protected override void ExecuteActivity(NativeActivityContext context)
		{
			try
			{
				Macro macro = GetMacro(context);
				string entryPointSer = EntryPoint.Get(context);
				string entryPointStr = null;
				object[] args = null;
				// When the macro limits entry point parameters, arguments are matched to the entry
				// point; otherwise all child results are passed as they are and no entry point is
				// named.
				if (macro.IsLimitedCountEntryPointParameters)
				{
					// A null entry point leaves both entryPointStr and args null, so the macro
					// runs with no entry point name and an empty argument array.
					if (entryPointSer != null)
					{
						var entryPoints = macro.GetEntryPoints() ?? Array.Empty<References.Events.IEntryPoint>();
						if (entryPointSer.IsExpression())
						{
							// An expression is passed on as the entry point name with no
							// arguments.
							entryPointStr = entryPointSer;
						}
						else
						{
							// Entry points are compared as Visual Basic signatures; no match
							// throws.
							var entryPoint = entryPoints.FirstOrDefault(ep => ep.IsEqual(entryPointSer, ProgrammingLanguage.VisualBasic));
							if (entryPoint == null)
								throw new ArgumentNullException(nameof(EntryPoint));

							entryPointStr = entryPoint.Name;

							var parameters = entryPoint.GetParameters().ToList();
							
							// args takes the parameter count and conversion stops at the shorter
							// list: with three parameters and two results, args[2] stays null, and
							// a null result is left null without conversion. Convert.ChangeType
							// throws if a value cannot become the parameter type.
							args = new object[parameters.Count];
							for (int i = 0, count = Math.Min(parameters.Count, ActivitiesResult.Count); i < count; i++)
							{
								if (ActivitiesResult[i] != null)
									args[i] = Convert.ChangeType(ActivitiesResult[i], parameters[i].Type);
							}
						}
					}
				}
				else
				{
					args = ActivitiesResult.ToArray();
				}

				object result = macro.Run(context.GetMacroContext(), entryPointStr, args ?? Array.Empty<object>());
				Result.Set(context, result);
			}
			catch (Exception error)
			{
				throw new ActivityException(this, error);
			}
		}

		private Macro GetMacro(ActivityContext context)
		{
			string macroSer = ReferenceObject.Get(context);
			// The macro is resolved again only when nothing is cached or the key string differs
			// from the last one resolved.
			if (_macro == null || _macroKey != macroSer)
			{
				if (!ExpressionHelper.TryParseSpecialReferenceObject(context.GetConnection().References.Macros, macroSer, out _macro))
					throw new ArgumentNullException("macro", string.Format(Strings.Messages.MacroNotFound, macroSer));

				// The key is stored only after a successful lookup; a failure throws before it.
				_macroKey = macroSer;
			}
			return _macro;
		}

		public void Dispose()
		{
			// Dispose clears the macro's cache and drops the reference, so the next GetMacro
			// resolves the macro again even if the key is unchanged.
			_macro?.ClearMacroCache();
			_macro = null;
		}

		private Macro _macro;
		private string _macroKey;
	}

	#endregion
}
