/*
 * Server error with the SuchFieldAlreadyExists message, passed through string.Format with no
 * arguments, and the ParameterInfoExistsError fault type.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure.Builders
{
	public class ParameterInfoExistsError : ServerErrorException
    {
        public ParameterInfoExistsError()
            : base(string.Format(Messages.SuchFieldAlreadyExists), FaultType.ParameterInfoExistsError)
        {
        }
    }
}
