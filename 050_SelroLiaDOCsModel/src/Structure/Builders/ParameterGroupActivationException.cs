/*
 * Server error for a failed parameter group activation, tagged ParameterGroupActivationError; the
 * parameterless constructor passes a null name.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure.Builders
{
	public class ParameterGroupActivationException : ServerErrorException
	{
		public ParameterGroupActivationException()
			: this(null)
		{
		}

        public ParameterGroupActivationException(string groupName)
            : base(GetMessage(groupName), FaultType.ParameterGroupActivationError)
		{
		}

        /// <summary>
        /// A null or empty name gives the bare message, while a name such as "Sales" appends "
        /// 'Sales'".
        /// </summary>
        private static string GetMessage(string groupName)
        {
            string error = Messages.ErrorActivatingParameterGroup;
            if (!string.IsNullOrEmpty(groupName))
            {
                error += string.Format(" '{0}'", groupName);
            }

            return error;
        }
	}
}
