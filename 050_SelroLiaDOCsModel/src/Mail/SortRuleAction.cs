/*
 * Describes a mail rule action that sorts a message into a target folder, identified by id and
 * path. Setters mark the action modified only on a real change, and ToServer copies both values
 * and the name into a SortMailAction data object.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;

namespace SelroLia.DOCs.Model.Mail
{
	public class SortRuleAction : MailRuleAction
	{
		private int _folderId;
		private string _folderPath;
		private MailRule _rule;

		internal SortRuleAction(MailRule rule, SortMailAction data) : base(rule, data)
		{
			_folderId = data.FolderId;
			_folderPath = data.FolderPath;
			_rule = rule;
		}

		/// <summary>
		/// Used for a new action: FolderId starts at 0 and FolderPath at null until set.
		/// </summary>
		public SortRuleAction(MailRule rule) : base(rule)
		{
			_rule = rule;
		}

		public int FolderId
		{
			get
			{
				return _folderId;
			}
			set
			{
				// Assigning the same value again leaves the action unmodified; FolderPath follows
				// the same rule.
				if (_folderId == value)
					return;
				_folderId = value;
				SetModified();
			}
		}

		public string FolderPath
		{
			get
			{
				return _folderPath;
			}
			set
			{
				if (_folderPath == value)
					return;
				_folderPath = value;
				SetModified();
			}
		}

		public override SelroLia.DOCs.Data.Mail.MailRuleAction ToServer()
		{
			// Builds a fresh data object on each call, so later edits to this action do not reach
			// one already produced.
			var action = new SortMailAction
			{
				FolderId = FolderId,
				FolderPath = FolderPath,
			};
			((SelroLia.DOCs.Data.Mail.MailRuleAction)action).Name = Name;
			return action;
		}
	}
}
