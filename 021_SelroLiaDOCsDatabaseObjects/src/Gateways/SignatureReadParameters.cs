namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Identifies one version of an object in a given store for reading signatures.
	/// </summary>
	internal sealed class SignatureReadParameters
	{
		public SignatureReadParameters(int referenceId, int objectId, int objectVersion)
		{
			ReferenceId = referenceId;
			ObjectId = objectId;
			ObjectVersion = objectVersion;
		}

		/// <summary>
		/// Id справочника.
		/// </summary>
		public int ReferenceId { get; set; }
		/// <summary>
		/// Id объекта.
		/// </summary>
		public int ObjectId { get; set; }
		/// <summary>
		/// Версия объекта.
		/// </summary>
		public int ObjectVersion { get; set; }
	}
}
