/*
 * A workflow activity that deletes a signature held in a variable and returns what
 * SignatureAccessor.Delete returns, boxed as object. The toolbox attribute declares its result as
 * a boolean value. CacheMetadata checks that Signature refers to a signature-object variable, and
 * every failure is wrapped in an ActivityException.
 */
using System;
using System.Activities;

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
	/// Удаляет подпись у объекта
	/// </summary>
	[ActivityItem("77fc95ed-fa33-4c4c-8b8f-d26f182dac2b", Group = ToolboxGroup.Action, NameRes = nameof(Texts.DeleteSignatureText), DescriptionRes = nameof(Texts.DeleteSignatureDescriptionText), IconFileName = "DeleteSignature.ico", IconSize = IconSize.Size32, SourceId = (int)ObjectSymbols.Signature, ResultTypeId = "0fc9ea96-3bd7-413c-9142-c1b391182be8", ResultTypeName = nameof(DefaultSupportedTypeName.BooleanValue))]
	public sealed class DeleteSignatureActivity : CodeActivity<object>
	{
		/// <summary>
		/// Название данного действия
		/// </summary>
		public static readonly string Name = Texts.DeleteSignatureText;

		public DeleteSignatureActivity()
		{
			DisplayName = Name;
		}

		/// <summary>
		/// Подпись, которую необходимо удалить
		/// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DefaultValue(null)]
		[VariableExpression]
		public InArgument<string> Signature { get; set; }

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
			// The variable must be of the signature-object type when the workflow is validated.
			metadata.VerifyAccessorVariable(Signature, DefaultSupportedType.SignatureObject);

			base.CacheMetadata(metadata);
		}

        protected override object Execute(CodeActivityContext context)
		{
			try
			{
                // The as cast turns a value of another type into null. Both a wrong type and a
                // missing value are therefore reported as ArgumentNullException for Signature.
                var signatureAccessor = ActivityDataHelper.GetVariableValue(context, Signature) as SignatureAccessor;
				if (signatureAccessor == null)
					throw new ArgumentNullException("Signature");

				// The return value of Delete is passed straight through as the activity's result.
				return signatureAccessor.Delete();
			}
			catch (Exception ex)
			{
				throw new ActivityException(this, ex);
			}
		}
	}
}
