/*
 * Reads the older reference layout, where Reference, RootReferenceObject and Id are child elements
 * rather than root attributes. Each value is the inner text of the first element, found
 * breadth-first, whose name contains that word.
 */
using System;

using SelroLia.DOCs.ServerSetup.Actions.Convert.Entities;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Parsers
{
	/// <inheritdoc />
	internal class OldReferenceSettingParser : ReferenceSettingParser
	{
		/// <inheritdoc />
		public override SettingBase Parse(string str)
		{
			if (!(base.Parse(str) is ReferenceSetting setting))
				throw new ArgumentException(nameof(str));

			// Overwrites the Id that ParserBase read from the ID attribute.
			setting.Id = GetId();

			return setting;
		}

		/// <inheritdoc />
		protected override string GetReference()
		{
			return FindNode(InnerXmlDocument, "Reference").InnerText;
		}

		private string GetId()
		{
			return FindNode(InnerXmlDocument, "Id").InnerText;
		}

		/// <inheritdoc />
		protected override string GetRootReferenceObject()
		{
			return FindNode(InnerXmlDocument, "RootReferenceObject").InnerText;
		}
	}
}
