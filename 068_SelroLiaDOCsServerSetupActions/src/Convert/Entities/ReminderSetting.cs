/*
 * Reminder setting with no members beyond those of SettingBase.
 */
using System;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Entities
{
	internal class ReminderSetting : SettingBase
	{
	}
}
