/*
 * Maps each of the six system object types to a localized display name. ReadOnly reuses the
 * read-only attribute display text, and any other value throws NotSupportedException with the
 * enum's text.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure
{
	public static class SystemObjectTypeExtensions
	{
		public static string GetName(this SystemObjectType type)
		{
			switch (type)
			{
				case SystemObjectType.NotSystem:
					return Texts.NotSystem;

				case SystemObjectType.Undeletable:
					return Texts.Undeletable;

				case SystemObjectType.ReadOnly:
					return Texts.DisplayNameReadOnlyAttribute;

				case SystemObjectType.NotReplace:
					return Texts.NotReplace;

				case SystemObjectType.NotChange:
					return Texts.NotChange;

				case SystemObjectType.NotTransferMasterServer:
					return Texts.NotTransferMasterServer;
			}

			throw new NotSupportedException(type.EnumToString());
		}
	}
}
