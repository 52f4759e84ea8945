/*
 * Mail field flagged as a system field; it is always non-nullable because the constructor passes
 * false.
 */
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Mail.MailFields
{
	internal class SystemMailFields : MailField
	{
		internal SystemMailFields(string name, string title, ParameterType type,
			GetMailFieldValueDelegate getValueDelegate)
			: base(name, title, type, false, getValueDelegate)
		{
		}

		public override bool IsSystem => true;
	}
}
