/*
 * Four condition kinds, implicitly numbered 0 to 3 by declaration order.
 */
namespace SelroLia.DOCs.Common.Helpers.Annotations
{
	public enum AssertionConditionType { IS_TRUE, IS_FALSE, IS_NULL, IS_NOT_NULL }
}
