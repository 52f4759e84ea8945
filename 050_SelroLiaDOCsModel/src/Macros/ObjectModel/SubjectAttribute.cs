using System;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Ties a class or member to its help subject: the subject's guid, followed by the path of the
	/// subject in the help contents.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
	public sealed class SubjectAttribute : Attribute
	{
		public SubjectAttribute(string subject)
		{
			Subject = subject;
		}

		public string Subject { get; }

		/// <summary>
		/// The guid at the start of the subject, or Guid.Empty when it has none.
		/// </summary>
		public Guid SubjectGuid
		{
			get
			{
				string text = Subject?.TrimStart();
				if (string.IsNullOrEmpty(text))
					return Guid.Empty;

				int end = text.IndexOf('}');
				return end > 0 && Guid.TryParse(text.Substring(0, end + 1), out Guid guid) ? guid : Guid.Empty;
			}
		}
	}
}
