/*
 * Looks up a global parameter by the string in Parameter and returns its value. The string is
 * resolved against the connection's GlobalParameters collection on each execution. A lookup
 * failure throws an error naming the parameter, and the catch wraps it in an ActivityException for
 * this activity.
 */
using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.References.GlobalParameters;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	#region Activity getting global parameter value

	public sealed class GlobalParameterActivity : CodeActivity<object>, IParameterActivity
	{
		public static readonly string Name = Strings.Texts.GetGlobalParameterValueText;

		public GlobalParameterActivity()
		{
			DisplayName = Name;
			Constraints.AddParameter(this);
		}

		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> Parameter
		{
			get;
			set;
		}

		protected override object Execute(CodeActivityContext context)
		{
			try
			{
				string parameter = Parameter.Get(context);
				// The parse both decodes the stored string and finds the matching entry; when it
				// fails, the error message includes the raw parameter string.
				if (!ExpressionHelper.TryParseSpecialReferenceObject(context.GetConnection().References.GlobalParameters, parameter, out GlobalParameter globalParameter))
					throw new ArgumentNullException(nameof(globalParameter), string.Format(Strings.Messages.GlobalParameterNotFoundError, parameter));

				// Returns the inner value of the parameter's Value, not the value holder itself.
				return globalParameter.Value.Value;
			}
			catch (Exception error)
			{
				throw new ActivityException(this, error);
			}
		}
	}

	#endregion
}
