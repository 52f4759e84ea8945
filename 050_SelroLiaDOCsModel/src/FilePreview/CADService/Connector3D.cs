/*
 * A 3D connector that extends the shared connector behaviour with a local coordinate system, set
 * through the constructor or the LCS property.
 */
namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	/// <summary>
	/// Represents a 3D connector.
	/// </summary>
	public sealed class Connector3D : Connector
	{
		#region constructor

		public Connector3D(string name) : base(name)
		{
		}
		public Connector3D(string name, string uniqueId, LCS lcs) : base(name, uniqueId)
		{
			LCS = lcs;
		}

		#endregion

		#region property

		public LCS LCS { get; set; }

		#endregion
	}
}
