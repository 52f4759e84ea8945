/*
 * Builds a deviation expression string for a display format chosen by integer index.
 */
namespace SelroLia.Model.Technology.Expressions
{
	public interface IDeviationExpressionBuilder
	{
		string Build(int displayFormatIndex);
	}
}
