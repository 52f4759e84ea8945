/*
 * Parses reference-based settings into a ReferenceSetting. The base classes fill in the common
 * fields, the filter and the calculated columns, and then this parser reads the reference and the
 * five parameter attributes from the root element. The filter comes from the ReferenceFilter
 * attribute instead of Filter. GetReference is virtual, so OldReferenceSettingParser can read it
 * from a child element instead.
 */
using System;

using SelroLia.DOCs.ServerSetup.Actions.Convert.Entities;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Parsers
{
	internal class ReferenceSettingParser : ParserBaseWithParameters
	{
		public override SettingBase Parse(string str)
		{
			if (!(base.Parse(str) is ReferenceSetting setting))
				throw new ArgumentException(nameof(str));

			// Because GetReference is virtual, a subclass override is used here. Any missing
			// attribute leaves its property null.
			setting.Reference = GetReference();
			setting.StartTimeParameter = GetStartTimeParameter();
			setting.EndTimeParameter = GetEndTimeParameter();
			setting.HeaderParameter = GetHeaderParameter();
			setting.CommentParameter = GetCommentParameter();
			setting.AllDayParameter = GetAllDayParameter();

			return setting;
		}

		protected override string GetFilter()
		{
			return GetCleanAttributeValue("ReferenceFilter");
		}

		private string GetAllDayParameter()
		{
			return GetCleanAttributeValue("AllDayParameter");
		}

		private string GetCommentParameter()
		{
			return GetCleanAttributeValue("CommentParameter");
		}

		private string GetHeaderParameter()
		{
			return GetCleanAttributeValue("HeaderParameter");
		}

		private string GetEndTimeParameter()
		{
			return GetCleanAttributeValue("EndTimeParameter");
		}

		private string GetStartTimeParameter()
		{
			return GetCleanAttributeValue("StartTimeParameter");
		}

		protected override SettingBase CreateInstance()
		{
			return new ReferenceSetting();
		}

		/// <summary>
		/// Gets the reference guid.
		/// </summary>
		/// <returns>The reference guid.</returns>
		protected virtual string GetReference()
		{
			return GetCleanAttributeValue("Reference");
		}

		/// <summary>
		/// Gets the root reference guid.
		/// </summary>
		/// <returns>The root reference guid.</returns>
		protected virtual string GetRootReferenceObject()
		{
			return GetCleanAttributeValue("RootReferenceObject");
		}
	}
}
