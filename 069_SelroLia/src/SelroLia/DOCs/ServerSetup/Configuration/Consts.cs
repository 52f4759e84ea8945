/*
 * Collects the string literals that the loaders in this namespace compare against element and
 * attribute names, plus default versions and a version sentinel. The switch statements compare
 * names ordinally and case-sensitively, so the XML must use these values exactly. The file format
 * read by ConfigurationFile uses the capitalized names in XmlNodes and the nested classes.
 * Configuration's own IXmlSerializable form uses the lowercase names in
 * XmlSetupConfigurationFields.
 */
namespace SelroLia.DOCs.ServerSetup.Configuration
{
	public class Consts
	{
		/// <summary>
		/// Default Version values that each config type keeps when its XML leaves Version absent or
		/// empty.
		/// </summary>
		public static class Versions
		{
			public const string ReferenceConfig = "12.0.519.1";
			public const string ServerEventConfig = "12.5.36.8";
			public const string WorkingPageConfig = "12.5.36.8";
			public const string ClientConfigurationConfig = "13.0.1.364";
		}

		/// <summary>
		/// Required root element name, checked both in ConfigurationFile.Load and in
		/// LoadConfigurationFromXml.
		/// </summary>
		public const string XmlDocumentElement = "SelroLiaDOCsServerSetup";

		/// <summary>
		/// These serve as both element and attribute names. For example, File and Version are read
		/// as attributes, while Product, Update, Delete, Set and CheckExists are read as child
		/// elements.
		/// </summary>
		public static class XmlNodes
		{
			public const string File = "File";
			public const string Version = "Version";
			public const string Update = "Update";
			public const string Delete = "Delete";
			public const string Set = "Set";
			public const string Product = "Product";
			public const string HasLoops = "HasLoops";
			public const string Configuration = "Configuration";
			public const string Included = "Included";
			public const string KeyName = "KeyName";
			public const string Caption = "Caption";
			public const string Dependencies = "Dependencies";
			public const string Dependency = "Dependency";
			public const string Required = "Required";
			public const string Reference = "Reference";
			public const string Special = "Special";
			public const string WorkingPage = "WorkingPage";
			public const string ServerEvent = "ServerEvent";
			public const string ClientConfiguration = "ClientConfiguration";
			public const string IsOverrideUserData = "IsOverrideUserData";
			public const string IsOverrideUserDefinedAccesses = "IsOverrideUserDefinedAccesses";
			public const string UpdateOnly = "UpdateOnly";
			public const string CheckExists = "CheckExists";
		}

		public static class ForceDeleteInfoXmlNodes
		{
			public const string EntryPoint = "EntryPoint";
			public const string EventIdentifier = "EventIdentifier";
			public const string GroupGuid = "GroupGuid";
			public const string Guid = "Guid";
			public const string HandlerId = "HandlerId";
			public const string NewClassGuid = "NewClassGuid";
			public const string SettingsGuid = "SettingsGuid";
			public const string Type = "Type";
			public const string Version = "Version";

			// Поля после точки восстановления 'Формулы и сводные таблицы'

			public const string ClassObjectGuid = "ClassObjectGuid";
			/// <summary>
			/// The XML name is the literal value, whose word order differs from the constant's
			/// name, so files must spell it ChildObjectClassGuid.
			/// </summary>
			public const string ChildClassObjectGuid = "ChildObjectClassGuid";
		}

		public static class ForceSetPropertyInfoXmlNodes
		{
			public const string Version = "Version";
			public const string Type = "Type";
			public const string Guid = "Guid";
			public const string Property = "Property";
			public const string Value = "Value";
		}

		public static class CheckExistsInfoXmlNodes
		{
			public const string Type = "Type";
			public const string GroupGuid = "GroupGuid";
			public const string Version = "Version";
		}

		public static class XmlSections
		{
			public const string ClientConfigurations = "ClientConfigurations";
			public const string Configurations = "Configurations";
			public const string References = "References";
			public const string ServerEvents = "ServerEvents";
			public const string WorkingPages = "WorkingPages";
			public const string ConfigurationInfo = "ConfigurationInfo";
		}

		public static class XmlSetupConfigurationFields
		{
			public const string Caption = "caption";
			public const string KeyName = "keyName";
			public const string Install = "install";
			public const string Included = "included";
			public const string Installed = "installed";
			public const string Required = "required";
		}
		/// <summary>
		/// Sentinel Version value. In ConfigurationFile it skips the numeric version comparison,
		/// and when it appears on any Update entry it replaces the reference's version.
		/// </summary>
		public const string NextVersionMark = "_NextVersion_";
	}
}
