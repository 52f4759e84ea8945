/*
 * A workflow activity, marked obsolete in its toolbox attribute, that signs objects on behalf of a
 * user with a chosen signature type. The target objects come from Object together with Reference,
 * and only those whose parameter group supports signatures are signed. The user and the signature
 * type are resolved once and shared by all targets. The result is true only when every
 * AddSignature call returned true, and it is also true when no object qualifies.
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
	/// Устанавливает подпись указанного объекта
	/// </summary>
	[ActivityItem("204b9c75-c04f-4765-96e0-46d3911d6d8b", Group = ToolboxGroup.Action, NameRes = nameof(Texts.AddSignatureMenuCaption), DescriptionRes = nameof(Texts.AddSignatureDescriptionText), IconFileName = "MApproval.ico", IconSize = IconSize.Size32, SourceId = (int)ObjectSymbols.Signature, IsObsolete = true)]
	public sealed class AddSignatureActivity : CodeActivity<object>, ISignatureType, IReferenceActivity
	{
		/// <summary>
		/// Название данного действия
		/// </summary>
		public static readonly string Name = Texts.AddSignatureMenuCaption;

		public AddSignatureActivity()
		{
			DisplayName = Name;

			// The signature-type constraint is attached in the constructor, so it is part of every
			// instance wherever the activity is placed.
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

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
            // Only Object is verified here, as a reference-object variable; User and SignatureType
            // get no metadata check in this activity.
            metadata.VerifyAccessorVariable(Object, DefaultSupportedType.ReferenceObject);

			base.CacheMetadata(metadata);
		}

        protected override object Execute(CodeActivityContext context)
		{
			try
			{
                // Objects that do not support signatures are dropped silently rather than
                // reported. ToArray fixes the target list before any signing starts.
                var objectAccessors = ActivityDataHelper.GetObjectAccessorValues(context, Object, Reference).Where(obj => obj.Object.Reference.ParameterGroup.SupportsSignature).ToArray();

                var user = ActivityDataHelper.GetObjectAccessorValue(context, User);
                // The signature type is looked up once. Its Name is what each AddSignature call
                // receives.
                var signatureObjectType = ExpressionHelper.FindSignatureType(context, SignatureType);

				// All stops at the first false, and because Select is lazy, the objects after it
				// are never signed. An empty array yields true.
				return objectAccessors.Select(obj => obj.AddSignature(signatureObjectType.Name, user)).All(isSet => isSet);
			}
			catch (Exception ex)
			{
				throw new ActivityException(this, ex);
			}
		}
    }
}
