/*
 * Failure detail for a reference object whose state check failed. It passes the object and a fixed
 * resource text to the base class.
 */
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	internal class ReferenceObjectStateResultDetail : ReferenceObjectResultDetail
	{
		public ReferenceObjectStateResultDetail(ReferenceObject referenceObject) :
			base(referenceObject, Resources.Strings.Texts.ReferenceObjectStateFail)
		{
		}
	}
}
