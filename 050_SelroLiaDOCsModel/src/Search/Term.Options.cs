/*
 * Decides whether the case-insensitivity option applies to this term; the CaseInsensitive property
 * in Term calls it on every read and write. The answer depends on the reference path and on the
 * current operator.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Extensions;

namespace SelroLia.DOCs.Model.Search
{
	public partial class Term
    {
        private bool IsCaseInsensitiveAvailable()
        {
            // Terms with no AsReferenceObjectTerm never offer the option, so their CaseInsensitive
            // reads as null.
            if ( AsReferenceObjectTerm == null )
            {
                return false;
            }

            ReferencePath path = AsReferenceObjectTerm.Path;
            ComparisonOperatorType? type = Operator?.Type;

            // An empty path offers the option whatever the operator is.
            if ( path.IsNullOrEmpty() )
            {
                return true;
            }

            // On string parameters the option is offered except for the contains, starts-with,
            // ends-with and custom operators.
            if ( path.CurrentItem is ParameterPathItem parameterPathItem && parameterPathItem.Parameter is ParameterInfo parameter && parameter.Type is ParameterType parameterType && parameterType.IsString )
            {
                if ( type == ComparisonOperatorType.ContainsSubstring ||
                     type == ComparisonOperatorType.StartsWithSubstring ||
                     type == ComparisonOperatorType.EndsWithSubstring ||
                     type == ComparisonOperatorType.Custom )
                {
                    return false;
                }

                return true;
            }

            // Parameters that are not strings offer the option only for these four operators. Any
            // other operator, and a null Operator, gives false here, although a string parameter
            // with a null Operator gives true above.
            if ( type == ComparisonOperatorType.IsNull ||
                 type == ComparisonOperatorType.IsNotNull ||
                 type == ComparisonOperatorType.HasCheckedIn ||
                 type == ComparisonOperatorType.HasNotCheckedIn )
            {
                return true;
            }

            return false;
        }
	}
}
