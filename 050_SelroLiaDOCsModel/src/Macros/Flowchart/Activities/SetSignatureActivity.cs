/*
 * A workflow activity that signs objects on behalf of a user with a chosen signature type and an
 * optional resolution text. The targets are resolved from Object together with Reference, and only
 * those whose parameter group supports signatures are signed. The user, the signature type and the
 * resolution are resolved once and shared by every target. The result is true only when every
 * SetSignature call returned true, and it is also true when no object qualifies.
 */
using System;
using System.Activities;
using System.Linq;
using System.Windows.Forms;

using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Resources.Extensions;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Resources.Icons;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	/// <summary>
	/// Устанавливает подпись у объекта через указанного пользователя
	/// </summary>
	[ActivityItem("d79ba1de-b4c2-4244-8074-97f55924af82", Group = ToolboxGroup.Action, NameRes = nameof(Texts.SetSignatureMenuCaption), DescriptionRes = nameof(Texts.SetSignatureDescriptionText), IconFileName = "MApproval.ico", IconSize = IconSize.Size32, SourceId = (int)ObjectSymbols.Signature)]
	public sealed class SetSignatureActivity : CodeActivity<object>, ISignatureType, IReferenceActivity
	{
		/// <summary>
		/// Название данного действия
		/// </summary>
		public static readonly string Name = Texts.SetSignatureMenuCaption;

		public SetSignatureActivity()
		{
			DisplayName = Name;

			// The signature-type constraint is attached in the constructor, so every instance
			// carries it.
			Constraints.AddSignatureType(this);
		}

		/// <summary>
		/// Объект, для коротого необходимо подписать
		/// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DefaultValue(null)]
		[VariableExpression]
		public InArgument<string> Object { get; set; }

		/// <summary>
		/// Имя пользователя, от лица которого выполняется подписание
		/// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DefaultValue(null)]
		[VariableExpression]
		public InArgument<string> User { get; set; }

        /// <summary>
        /// Passed along with Object to GetObjectAccessorValues to resolve the set of target
        /// objects.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DefaultValue(null)]
        public InArgument<string> Reference { get; set; }

        /// <summary>
        /// Тип подписания объекта
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DefaultValue(null)]
        public InArgument<string> SignatureType { get; set; }

		/// <summary>
		/// Резолюция подписания
		/// </summary>
        [System.ComponentModel.DefaultValue(null)]
		public InArgument<string> Resolution { get; set; }

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
            metadata.VerifyAccessorVariable(Object, DefaultSupportedType.ReferenceObject);
            // Unlike the other signing activity in this document, User is also verified here,
            // labelled with the user caption text.
            metadata.VerifyAccessorVariable(User, Texts.User);

			base.CacheMetadata(metadata);
		}

        protected override object Execute(CodeActivityContext context)
		{
			try
			{
                // Objects whose parameter group does not support signatures are filtered out
                // silently. ToArray fixes the list before any signature is set.
                var objectAccessors = ActivityDataHelper.GetObjectAccessorValues(context, Object, Reference).Where(obj => obj.Object.Reference.ParameterGroup.SupportsSignature).ToArray();

                var user = ActivityDataHelper.GetObjectAccessorValue(context, User);
                var signatureObjectType = ExpressionHelper.FindSignatureType(context, SignatureType);
				// Resolution is neither verified nor given a default, so it may be null and is
				// passed on as is.
				var resolution = Resolution.Get(context);

				// All stops at the first false, so the remaining objects are not signed. An empty
				// array gives true.
				return objectAccessors.Select(obj => obj.SetSignature(signatureObjectType.Name, user, resolution)).All(isSet => isSet);
			}
			catch (Exception ex)
			{
				throw new ActivityException(this, ex);
			}
		}
    }
}
