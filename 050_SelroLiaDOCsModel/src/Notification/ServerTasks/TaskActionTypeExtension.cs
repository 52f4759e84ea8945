/*
 * Maps a task action type to its localized display text. Any value not listed, including
 * undeclared enum values, gets the undefined-type text.
 */
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Notification.ServerTasks
{
	public static class TaskActionTypeExtension
	{
		public static string GetText(this TaskActionType type)
		{
			return type switch
			{
				TaskActionType.Macros => Texts.MacrosTaskActionTypeText,
				TaskActionType.Message => Texts.MessageTaskActionTypeText,
				TaskActionType.System => Texts.SystemTaskActionTypeText,
				_ => Texts.UndefinedTaskActionTypeText,
			};
		}
	}
}
