/*
 * Server error carrying the CannotDeleteTypeBecauseOfObjects message and the
 * ObjectOfClassExistsError fault type.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure.Builders
{
	public class ObjectOfClassExistsException : ServerErrorException
	{
		public ObjectOfClassExistsException()
			: base(Messages.CannotDeleteTypeBecauseOfObjects, FaultType.ObjectOfClassExistsError)
		{
		}
	}
}
