/*
 * Gets each number by asking the codifier object for its next number, with no caching or sharing
 * between objects.
 */
namespace SelroLia.DOCs.Model.References.Codifier.CounterLogic
{
	class CommonReferencesNumberStrategy : IGetNumberStrategy
	{
		public string GetNumber(CodifierReferenceObject autoNumeratorReferenceObject, ReferenceObject contextReferenceObject)
		{
			return autoNumeratorReferenceObject.GetNextNumber(contextReferenceObject);
		}
	}
}
