/*
 * Describes one access record for XML export: most of its ids become attributes, ReferenceId stays
 * out of the XML, and ObjectId, LinkId and AccessDirection are left out of the XML when they are
 * zero.
 */
namespace SelroLia.DOCs.DatabaseObjects.Export
{
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Xml.Serialization;

	[DebuggerDisplay("[AccessId] {AccessId} [ReferenceId] {ReferenceId} [ObjectId] {ObjectId} [UserId] {UserId} [LinkId] {LinkId}")]
	public class Access
	{
		/// <summary>
		/// Holds the six property names, with ReferenceId third, unlike the order in which the
		/// properties are declared.
		/// </summary>
		internal static readonly string[] FieldNames = new string[] { "AccessId", "UserId", "ReferenceId", "ObjectId", "LinkId", "AccessDirection" };

		[XmlAttribute]
		public int AccessId { get; set; }

		[XmlAttribute]
		public int UserId { get; set; }

		[XmlIgnore]
		public int ReferenceId { get; set; }

		[XmlAttribute]
		[DefaultValue(0)]
		public int ObjectId { get; set; }

		[XmlAttribute]
		[DefaultValue(0)]
		public int LinkId { get; set; }

		[XmlAttribute]
		[DefaultValue(0)]
		public int AccessDirection { get; set; }

	}
}
