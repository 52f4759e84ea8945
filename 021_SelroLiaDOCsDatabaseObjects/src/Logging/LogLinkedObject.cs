/*
 * Describes one created or deleted link from the logged object to a child in a reference,
 * serialized to XML as attributes. Identity and ordering differ: equality and the hash code look
 * only at the two GUIDs, while CompareTo orders by action first and then by every field. So a
 * CREATE_LINK and a DELETE_LINK for the same child are equal, yet never compare as zero.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	/// <summary>
	/// Содержит информацию о связанном с текущим объекте объекте.
	/// </summary>
	[Serializable]
	[XmlRoot("LogLinkedObject")]
	[DebuggerDisplay("Ref: {ChildReference}; Name: {ChildName}; Action: {Action}")]
	public class LogLinkedObject : IEquatable<LogLinkedObject>, IComparable<LogLinkedObject>, IInternalStateDump
	{
		/// <summary>
		/// Действие со связью
		/// </summary>
		/// <remarks>
		/// "CREATE_LINK" - создана связь
		/// "DELETE_LINK" - удалена связь
		/// </remarks>
		[XmlAttribute("Action")]
		public string Action { get; set; } = "";

		/// <summary>
		/// Справочник связанного объекта
		/// </summary>
		[XmlAttribute("ChildReference")]
		public string ChildReference { get; set; } = "";

		/// <summary>
		/// GUID справочника связанного объекта
		/// </summary>
		[XmlAttribute("ChildReferenceGuid")]
		public Guid ChildReferenceGuid { get; set; } = Guid.Empty;

		/// <summary>
		/// Имя связанного объекта
		/// </summary>
		[XmlAttribute("ChildName")]
		public string ChildName { get; set; } = "";

		/// <summary>
		/// Код GUID связанного объекта
		/// </summary>
		[XmlAttribute("ChildGuid")]
		public Guid ChildGuid { get; set; } = Guid.Empty;


		public LogLinkedObject()
		{
			
		}

		public LogLinkedObject(string action, string childReference, Guid childReferenceGuid, string childName, Guid childGuid)
		{
			Action = action;
			ChildReference = childReference;
			ChildReferenceGuid = childReferenceGuid;
			ChildName = childName;
			ChildGuid = childGuid;
		}

		public LogLinkedObject Clone()
		{
			// MemberwiseClone makes a shallow copy. Every field is a string or a Guid, so setting
			// properties on the copy leaves the original unchanged.
			return (LogLinkedObject) MemberwiseClone();
		}

		public virtual string GetDump()
		{
			string dump = $"Type: {GetType().Name}; Action = {Action};" +
			              $"ChildReference = {ChildReference}; ChildReferenceGuid = {ChildReferenceGuid};" +
			              $"ChildName = {ChildName}; ChildGuid = {ChildGuid}";
			return dump;
		}

		#region Сравнение

		/// <inheritdoc />
		public bool Equals(LogLinkedObject other)
		{
			if (other is null)
				return false;
			if (ReferenceEquals(this, other))
				return true;
			// Action, ChildReference and ChildName are ignored, so the same child recorded under a
			// different name still counts as equal.
			return ChildReferenceGuid == other.ChildReferenceGuid && ChildGuid == other.ChildGuid;
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			if (obj is null)
				return false;
			if (ReferenceEquals(this, obj))
				return true;
			// This overload demands the exact runtime type, so through object.Equals a derived
			// instance is never equal to a base one.
			if (obj.GetType() != GetType())
				return false;
			return Equals((LogLinkedObject)obj);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = ChildReferenceGuid.GetHashCode();
				// Multiplying by 397 and XOR-ing mixes both GUID hashes; unchecked lets the
				// product wrap on overflow instead of throwing.
				hashCode = (hashCode * 397) ^ ChildGuid.GetHashCode();
				return hashCode;
			}
		}

		/// <inheritdoc />
		public static bool operator ==(LogLinkedObject left, LogLinkedObject right)
		{
			// The static object.Equals handles nulls: two nulls are equal, one null is not, and
			// otherwise it calls the override.
			return Equals(left, right);
		}

		/// <inheritdoc />
		public static bool operator !=(LogLinkedObject left, LogLinkedObject right)
		{
			return !Equals(left, right);
		}

		#endregion

		public int CompareTo(LogLinkedObject other)
		{
			if (ReferenceEquals(this, other)) return 0;
			if (other is null) return 1;
			// DELETE_LINK sorts before CREATE_LINK, the reverse of their ordinal order; any other
			// pair of actions falls through to plain ordinal comparison.
			if (Action == "DELETE_LINK" && other.Action == "CREATE_LINK")
				return -1;
			if (Action == "CREATE_LINK" && other.Action == "DELETE_LINK")
				return 1;
			int actionCompare = string.Compare(Action, other.Action, System.StringComparison.Ordinal);
			if (actionCompare != 0)
				return actionCompare;
			// Remaining ties are broken by reference name, reference GUID, child name and finally
			// child GUID, so only entries identical in all five fields compare as zero.
			int referenceComparacion = string.Compare(ChildReference, other.ChildReference, System.StringComparison.Ordinal);
			if (referenceComparacion != 0)
				return referenceComparacion;
			int referenceGuidComparacion = ChildReferenceGuid.CompareTo(other.ChildReferenceGuid);
			if (referenceGuidComparacion != 0)
				return referenceGuidComparacion;
			int nameComparacion = string.Compare(ChildName, other.ChildName, System.StringComparison.Ordinal);
			if (nameComparacion != 0)
				return nameComparacion;
			return ChildGuid.CompareTo(other.ChildGuid);
		}
	}
}
