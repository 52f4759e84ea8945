/*
 * A workflow activity that reads the signatures of one object. It returns either the whole
 * collection or, in one-signature mode, the first signature of a chosen signature type.
 * CacheMetadata requires the object variable and, in one-signature mode, the signature type.
 * Execute fetches all signatures first and then filters only when IsOne is true at run time.
 */
using System;
using System.Activities;
using System.Linq;

using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.Signatures;
using SelroLia.DOCs.Resources.Extensions;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Resources.Icons;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	/// <summary>
	/// Возвращает подписи объекта
	/// </summary>
	[ActivityItem("fa908b25-a9a6-41a0-a7d1-028a42947fbf", Group = ToolboxGroup.Action, NameRes = nameof(Texts.GetSignaturesText), DescriptionRes = nameof(Texts.GetSignaturesDescriptionText), IconFileName = "Approval.ico", IconSize = IconSize.Size32, SourceId = (int)ObjectSymbols.Signature, ResultTypeId = "2ef15418-ba32-479f-8eca-91d022c1c19c", ResultTypeName = nameof(DefaultSupportedTypeName.SignatureObjectCollection))]
    public sealed class ObjectSignaturesActivity : CodeActivity<object>, IIsOneModeActivity, ISignatureType
	{
		/// <summary>
		/// Название данного действия
		/// </summary>
		public static readonly string Name = Texts.GetSignaturesText;

		public ObjectSignaturesActivity()
		{
			DisplayName = Name;

			// A literal false default means the activity returns the full collection unless
			// one-signature mode is switched on.
			IsOne = new InArgument<bool>(false);
		}

		/// <summary>
		/// Объект, подписи которого необходимо получить
		/// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DefaultValue(null)]
		[VariableExpression]
		public InArgument<string> Object { get; set; }

		/// <summary>
        /// Режим "Получить одну подпись"
		/// </summary>
        [System.ComponentModel.DefaultValue(false)]
		public InArgument<bool> IsOne { get; set; }

		/// <summary>
        /// Тип подписания, подпись по которому необходимо найти
		/// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DefaultValue(null)]
		public InArgument<string> SignatureType { get; set; }

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
			metadata.VerifyAccessorVariable(Object, DefaultSupportedType.ReferenceObject);

			// SignatureType is demanded only when IsOne reads true here, so collection mode needs
			// no type.
			if (IsOne.ToValue())
			{
				metadata.VerifyArgument(SignatureType, Texts.SignatureTypeColumnText);
			}

			base.CacheMetadata(metadata);
		}

        protected override object Execute(CodeActivityContext context)
		{
			try
			{
                // All signatures are fetched first, before the mode is checked.
                var signatures = ActivityDataHelper.GetObjectAccessorValue(context, Object).GetSignatures();

                if (IsOne.Get(context))
				{
                    // The signature type is resolved only in one-signature mode, so collection
                    // mode never evaluates SignatureType.
                    var signatureObjectType = ExpressionHelper.FindSignatureType(context, SignatureType);

					// Entries with a null Signature are skipped, and the type is compared with ==.
					// If nothing matches, the activity returns null.
					return signatures.FirstOrDefault(s => (s.Signature != null) && (s.Signature.SignatureObjectType == signatureObjectType));
				}

				// In collection mode the result is the collection itself, while in one mode it is
				// a single element, so the result type depends on IsOne.
				return signatures;
			}
			catch (Exception ex)
			{
				throw new ActivityException(this, ex);
			}
		}
    }
}
