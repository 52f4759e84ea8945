/*
 * Parses a reminder setting into a ReminderSetting, reading only the common root attributes
 * handled by ParserBase.
 */
using SelroLia.DOCs.ServerSetup.Actions.Convert.Entities;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Parsers
{
	internal class ReminderSettingParser : ParserBase
	{
		public override SettingBase Parse(string str)
		{
			return base.Parse(str);
		}

		protected override SettingBase CreateInstance()
		{
			return new ReminderSetting();
		}
	}
}
