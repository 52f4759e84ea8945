/*
 * A workflow activity that reads one property of a signature, selected by the Action argument.
 * CacheMetadata requires both the action and a signature-object variable. Execute casts the
 * variable to SignatureAccessor, parses the action text into SignatureActionType, and lets
 * SignaturePropertyManager produce the value.
 */
using System;
using System.Activities;

using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Elements;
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
	/// Возвращает параметр подписи.
	/// </summary>
	[ActivityItem("CC0EA953-4330-4371-9F8D-43917235C690", Group = ToolboxGroup.Action, NameRes = nameof(Texts.GetSignaturePropertyText), DescriptionRes = nameof(Texts.GetSignaturePropertyDescriptionText), IconFileName = "MSignature.ico", IconSize = IconSize.Size32, SourceId = (int)ObjectSymbols.Signature)]
	public sealed class SignaturePropertyActivity : CodeActivity<object>, IActionActivity
	{
		/// <summary>
		/// Название данного действия
		/// </summary>
		public static readonly string Name = Texts.GetSignaturePropertyText;

		public SignaturePropertyActivity()
		{
			DisplayName = Name;

			// The action constraint is attached in the constructor, so every instance carries it.
			Constraints.AddAction(this);
		}

		/// <summary>
		/// Подпись, информацию о которой необходимо получить
		/// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DefaultValue(null)]
		[VariableExpression]
		public InArgument<string> Signature { get; set; }

		/// <summary>
		/// Действие, которое необходимо выполнить
		/// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DefaultValue(null)]
		public InArgument<string> Action { get; set; }

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
			// Action is verified before Signature, so a missing action is reported first.
			metadata.VerifyArgument(Action, Texts.ActionText);
			metadata.VerifyAccessorVariable(Signature, DefaultSupportedType.SignatureObject);

			base.CacheMetadata(metadata);
		}

        protected override object Execute(CodeActivityContext context)
		{
			try
			{
                // The as cast turns a value of another type into null, which the next check
                // reports as a missing Signature.
                var signatureAccessor = ActivityDataHelper.GetVariableValue(context, Signature) as SignatureAccessor;

				if (signatureAccessor == null)
					throw new ArgumentNullException("Signature");

				// Enum.TryParse is case-sensitive and also accepts numeric strings. A null, empty
				// or unknown action text is reported as ArgumentNullException for actionType
				// rather than as a format error.
				if (!Enum.TryParse<SignatureActionType>(Action.Get(context), out var actionType))
					throw new ArgumentNullException("actionType");

				// The parsed action and the accessor are handed to SignaturePropertyManager, whose
				// value is returned unchanged.
				return SignaturePropertyManager.GetPropertyValue(actionType, signatureAccessor);
			}
			catch (Exception ex)
			{
				throw new ActivityException(this, ex);
			}
		}
	}
}
