using System;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	/// <summary>
	/// The file's schema version is outside the range the import reads. Carries the schema version
	/// and the version of the product that wrote the file.
	/// </summary>
	public class UnsupportedFileFormatException : Exception
	{
		public UnsupportedFileFormatException(int schemaVersion, Version productVersion)
			: base($"Unsupported file format: schema version {schemaVersion}, product version {productVersion}.")
		{
			SchemaVersion = schemaVersion;
			ProductVersion = productVersion;
		}

		public int SchemaVersion { get; }

		public Version ProductVersion { get; }
	}
}
