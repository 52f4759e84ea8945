/*
 * Converts a parameter and its group to a "parameterGuid|referenceGuid|kind" string and back. The
 * kind is "Reference" for reference info, the class guid for a class group, or the name of
 * DefaultSupportedType.HierarchyLink for a hierarchy group. DeSerialize finds the reference,
 * rebuilds a group of the matching kind and asks it for the parameter by guid.
 */
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Extensions
{
	public static class ParameterInfoExtensions
	{
		private const string ReferenceInfoKey = "Reference";

		public static string Serialize(this ParameterInfo parameterInfo, ParameterGroupInfo groupInfo)
		{
			if (parameterInfo == null || groupInfo == null)
				return null;

			string value;
			// Group kinds are checked in this order; a group of none of these kinds throws
			// NotSupportedException.
			if (groupInfo.IsReferenceInfo)
			{
				value = ReferenceInfoKey;
			}
			else if (groupInfo.IsClass)
			{
				value = groupInfo.Class.Guid.ToString();
			}
			else if (groupInfo.IsHierarchy)
			{
				value = DefaultSupportedType.HierarchyLink.ToString();
			}
			else
				throw new System.NotSupportedException();

			return $"{parameterInfo.Guid}|{groupInfo.Reference.Guid}|{value}";
		}

		public static string DeSerilizeParameterGuid(this string text)
		{
			return text.Split('|')[0];
		}

		/// <summary>
		/// Returns the third segment, which is a class guid only for class groups. Text with fewer
		/// than three segments throws IndexOutOfRangeException.
		/// </summary>
		public static string DeSerilizeClassGuid(string text)
		{
			return text.Split('|')[2];
		}

		public static ParameterInfo DeSerialize(ServerConnection connection, string text)
		{
			return DeSerialize(connection, text, out _);
		}

		public static ParameterInfo DeSerialize(ServerConnection connection, string text, out ParameterGroupInfo groupInfo)
		{
			if (text == null)
			{
				groupInfo = null;
				return null;
			}

			string[] textItems = text.Split('|');
			// Anything but exactly three segments, an unknown reference or an unknown class yields
			// null with groupInfo set to null. A first segment that is not a guid makes the Guid
			// constructor throw FormatException.
			if (textItems.Length != 3)
			{
				groupInfo = null;
				return null;
			}

			var reference = ReferenceHelper.Find(connection, textItems[1]);
			if (reference == null)
			{
				groupInfo = null;
				return null;
			}

			if (textItems[2] == ReferenceInfoKey)
			{
				groupInfo = ParameterGroupInfo.LoadReferenceInfo(reference);
			}
			else if (textItems[2] == DefaultSupportedType.HierarchyLink.ToString())
			{
				groupInfo = ParameterGroupInfo.LoadHierarchy(reference);
			}
			else
			{
				var @class = ClassObjectHelper.FindClass(reference, textItems[2]);
				if (@class == null)
				{
					groupInfo = null;
					return null;
				}

				groupInfo = ParameterGroupInfo.LoadClass(@class);
			}
			return groupInfo.GetParameter(new System.Guid(textItems[0]));
		}
	}
}
