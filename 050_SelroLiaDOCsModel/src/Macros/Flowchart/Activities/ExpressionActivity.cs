/*
 * Returns the evaluated value of the Expression argument unchanged as the activity result, through
 * the CommentCodeActivity base. Any failure during evaluation is rethrown wrapped in
 * ActivityException, which names this activity.
 */
using System;
using System.Activities;
using System.ComponentModel;

using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
    #region Activities

    /// <summary>
    /// Выражение.
    /// </summary>
    public sealed class ExpressionActivity : CommentCodeActivity<Object>
    {
        /// <summary>
        /// Имя.
        /// </summary>
        public static readonly String Name = Texts.ExpressionText;

        /// <summary>
        /// Создает экземпляр активности выражения.
        /// </summary>
        public ExpressionActivity()
        {
            DisplayName = Name;
        }

        /// <summary>
        /// Выражение.
        /// </summary>
        [DefaultValue(null)]
        public InArgument<Object> Expression { get; set; }

        /// <inheritdoc />
        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            // The Expression argument is checked when metadata is cached, using the Expression
            // caption for any validation message.
            metadata.VerifyArgument(Expression, Texts.ExpressionText);
            base.CacheMetadata(metadata);
        }

        /// <inheritdoc />
        protected override object Execute(CodeActivityContext context)
        {
            try
            {
                // The runtime evaluates the argument here. Its value, including null, is returned
                // without conversion.
                return Expression.Get(context);
            }
            catch (Exception exception)
            {
                throw new ActivityException(this, exception);
            }
        }
    }

    #endregion // Activities
}
