/*
 * Flowchart activity that returns a property of the reference behind a macro variable, with the
 * Action argument choosing which property. The variable may hold an object accessor or a hierarchy
 * link accessor, and the reference is taken from whichever it is. Action is parsed as a
 * ReferenceActionType. ReferencePropertyManager then computes the value, which is set as the
 * result.
 */
using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Elements;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Model.Macros.ObjectModel;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
    /// <summary>
    /// Получение действий над справочником.
    /// </summary>
    public sealed class ReferencePropertyActivity : NativeActivity<object>, IActionActivity
    {
        public static readonly string Name = Texts.GetReferencePropertyText;

        public ReferencePropertyActivity()
        {
            DisplayName = Name;
        }

        #region Arguments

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

        #endregion

        #region Code

        protected override void CacheMetadata(NativeActivityMetadata metadata)
        {
            // Both Action and Variable are checked at design time.
            metadata.VerifyArgument(Action, Texts.ActionText);
            metadata.VerifyVariable(Variable);

            base.CacheMetadata(metadata);
        }

        protected override void Execute(NativeActivityContext context)
        {
            try
            {
                var value = context.GetVariableValue(Variable, true);

                ReferenceAccessor reference;

                // Only these two accessor types carry a Reference. For any other value the
                // activity returns without setting Result.
                var objectAccessor = value as ObjectAccessor;
                if (objectAccessor != null)
                    reference = objectAccessor.Reference;
                else
                {
                    var hierarchyLink = value as HierarchyLinkAccessor;
                    if (hierarchyLink != null)
                        reference = hierarchyLink.Reference;
                    else
                        return;
                }

                var referenceActionType = Action.Get(context);

                object result = null;

                ReferenceActionType actionType;
                // Action holds a ReferenceActionType value as text. Text that does not parse
                // throws ArgumentNullException, which is then wrapped as ActivityException.
                if (!Enum.TryParse(referenceActionType, out actionType))
                    throw new ArgumentNullException("actionType");

                // The parsed action type selects which property of the reference
                // ReferencePropertyManager returns.
                result = ReferencePropertyManager.GetPropertyValue(actionType, reference);


                Result.Set(context, result);
            }
            catch (Exception e)
            {
                throw new ActivityException(this, e);
            }
        }

        #endregion
    }
}
