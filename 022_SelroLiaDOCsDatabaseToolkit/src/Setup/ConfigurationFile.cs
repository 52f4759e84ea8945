/*
 * Reads an XML setup description into a ConfigurationFile object graph. The root element must be
 * SelroLiaDOCsServerSetup. Load(string) reads the file and wraps any failure with the path.
 * Load(XmlDocument) sends each top-level section to its reader and tags errors with the name of
 * the section being read. Sections are read in document order, so Configurations must come first:
 * the reference, working page, server event and client configuration readers resolve each Product
 * child by KeyName against the configurations already read. Reference entries also collect forced
 * update and delete instructions, and their Version is raised to the highest forced-update
 * version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Runtime.Serialization;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseToolkit.Properties;

namespace SelroLia.DOCs.DatabaseToolkit.Setup
{
	/// <summary>
	/// Holds one Delete instruction of a reference, filled from the attributes of its XML element
	/// by Read.
	/// </summary>
	[Serializable]
	[DataContract]
	public class ForceDeleteInfo
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string EntryPoint { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual string EventIdentifier { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual Guid GroupGuid { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual Guid Guid { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual Guid? NewClassGuid { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual DeleteObjectType ObjectType { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual Guid SettingsGuid { get; set; }

		[DataMember(Order = 8, EmitDefaultValue = false)]
		public virtual string Version { get; set; }

		/// <summary>
		/// Maps known attribute names onto properties and ignores unknown names. Absent attributes
		/// leave a property at its prior value, which is why ReadReferences presets ObjectType
		/// before calling. Malformed GUID text makes new Guid throw FormatException. The Type parse
		/// is case-sensitive, unlike the Special parse in ReadReferences.
		/// </summary>
		public void Read( XmlAttributeCollection attributes )
		{
			foreach ( XmlAttribute attribute in attributes )
			{
				switch ( attribute.Name )
				{
					case "Version":
						this.Version = attribute.InnerText;
						break;

					case "GroupGuid":
						this.GroupGuid = new Guid( attribute.InnerText );
						break;

					// Both names fill the same property, so if both are present the one that comes
					// later in attribute order wins.
					case "HandlerId":
					case "Guid":
						this.Guid = new Guid( attribute.InnerText );
						break;

					case "EventIdentifier":
						this.EventIdentifier = attribute.InnerText;
						break;

					case "EntryPoint":
						this.EntryPoint = attribute.InnerText;
						break;

					case "Type":
						this.ObjectType = ( DeleteObjectType )Enum.Parse( typeof( DeleteObjectType ), attribute.InnerText );
						break;

					case "SettingsGuid":
						this.SettingsGuid = new Guid( attribute.InnerText );
						break;

					// NewClassGuid is nullable and stays null when the attribute is absent.
					case "NewClassGuid":
						this.NewClassGuid = new Guid( attribute.InnerText );
						break;
				}
			}
		}
	}

    /// <summary>
    /// Holds one Update instruction of a reference; when the element has no text, AppendOverride
    /// keeps the All default.
    /// </summary>
    [Serializable]
	[DataContract]
	public class ForceUpdateInfo
	{
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual string Version { get; set; }

		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual AppendModeOverride AppendOverride { get; set; } = AppendModeOverride.All;
	}

	/// <summary>
	/// Its list items are the Configuration products the reference file applies to; the properties
	/// carry the file's own settings.
	/// </summary>
	[Serializable]
	[DataContract]
	public class ReferenceConfig : List<Configuration>
	{
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual string FileName { get; set; }

		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual SpecialReference Special { get; set; }

		[DataMember( Order = 3, EmitDefaultValue = false )]
		public virtual bool HasLoops { get; set; }

		/// <summary>
		/// This default is replaced only by a non-empty Version attribute, or by a higher version
		/// raised from ForceUpdate entries in ReadReferences.
		/// </summary>
		[DataMember( Order = 4, EmitDefaultValue = false )]
		public virtual string Version { get; set; } = "12.0.519.1";

		[DataMember( Order = 5, EmitDefaultValue = false )]
		public List<ForceUpdateInfo> ForceUpdate { get; set; } = new List<ForceUpdateInfo>();

		[DataMember( Order = 6, EmitDefaultValue = false )]
		public List<ForceDeleteInfo> ForceDelete { get; set; } = new List<ForceDeleteInfo>();
	}

	[Serializable]
	[DataContract]
	public class ConfigurationFile
	{
		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual List<Configuration> Configurations { get; set; } = new List<Configuration>();

		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual List<ReferenceConfig> References { get; set; } = new List<ReferenceConfig>();

		[DataMember( Order = 3, EmitDefaultValue = false )]
		public virtual List<WorkingPageConfig> WorkingPages { get; set; } = new List<WorkingPageConfig>();

		[DataMember( Order = 4, EmitDefaultValue = false )]
		public virtual List<ServerEventConfig> ServerEvents { get; set; } = new List<ServerEventConfig>();

		[DataMember( Order = 5, EmitDefaultValue = false )]
		public virtual List<ClientConfigurationConfig> ClientConfigurations { get; set; } = new List<ClientConfigurationConfig>();

		/// <summary>
		/// XmlDocument.Load throws on a missing file or malformed XML. That failure, and the
		/// root-name check, are rewrapped with the ErrorReadingFile message, which names the path,
		/// and the original exception is kept as the inner exception.
		/// </summary>
		public static ConfigurationFile Load( string path )
		{
			try
			{
				var xmlDocument = new XmlDocument();
				xmlDocument.Load( path );
				if ( xmlDocument.DocumentElement.Name != "SelroLiaDOCsServerSetup" )
				{
				    throw new Exception(Properties.Resources.ErrorUnknownFileFormat);
				}

				return Load( xmlDocument );
			}
			catch ( Exception e )
			{
				throw new Exception( string.Format( Properties.Resources.ErrorReadingFile, path, e.Message ), e );
			}
		}

		public static ConfigurationFile Load( XmlDocument xml )
		{
			// Records the section being read so the error message can name it. It stays empty if
			// the failure is the root-name check. Example: a bad Product in References yields
			// "References ('...')".
			var current = string.Empty;

			try
			{
				var result = new ConfigurationFile();

				if ( xml.DocumentElement.Name != "SelroLiaDOCsServerSetup" )
				{
				    throw new Exception(Properties.Resources.ErrorUnknownFileFormat);
				}

				// Unknown child elements are skipped. A section that appears twice appends to the
				// same lists.
				foreach ( XmlNode innerNode in xml.DocumentElement.ChildNodes )
				{
					switch ( innerNode.Name )
					{
						case "Configurations":
							current = "Configurations";
							ReadConfigurations( result, innerNode );
							break;

						case "References":
							current = "References";
							ReadReferences( result, innerNode );
							break;

						case "WorkingPages":
							current = "WorkingPages";
							ReadWorkingPages( result, innerNode );
							break;

						case "ServerEvents":
							current = "ServerEvents";
							ReadServerEvents( result, innerNode );
							break;

						case "ClientConfigurations":
							current = "ClientConfigurations";
							ReadClientConfigurations( result, innerNode );
							break;
					}
				}

				return result;
			}
			catch ( Exception e )
			{
				// The message has the form section name followed by the inner message in quotes;
				// the new exception is created without an inner exception.
				throw new Exception( string.Format( "{0} ('{1}')", current, e.Message ) );
			}
		}

		/// <summary>
		/// Turns each Configuration element into a Configuration and adds it in document order, so
		/// later entries can depend on earlier ones.
		/// </summary>
		private static void ReadConfigurations( ConfigurationFile result, XmlNode docNode )
		{
			foreach ( XmlNode configRoot in docNode.ChildNodes )
			{
				if ( configRoot.Name != "Configuration" )
				    continue;

				var configuration = new Configuration();

				foreach ( XmlNode node in configRoot.ChildNodes )
				{
					var innerText = node.Name;
					switch ( innerText )
					{
						case "KeyName":
							configuration.KeyName = node.InnerText;
							break;

						case "Caption":
							configuration.Caption = node.InnerText;
							break;

						case "Included":
							// Convert.ToBoolean accepts "True" or "False" in any case and throws
							// FormatException for other text.
							configuration.Included = Convert.ToBoolean( node.InnerText );
							break;

						case "Required":
							configuration.Required = Convert.ToBoolean( node.InnerText );
							break;

						// Each Dependency is resolved only against configurations already added,
						// so a forward reference throws. Example: if B depends on A, A must appear
						// before B. SingleOrDefault throws InvalidOperationException if two
						// configurations share the KeyName.
						case "Dependencies":
							foreach ( XmlNode dependencyNode in node.ChildNodes )
							{
								if ( dependencyNode.Name != "Dependency" )
								    continue;

								var dependentConfigurationName = dependencyNode.InnerText;
								var dependentConfiguration = result.Configurations.SingleOrDefault( c => c.KeyName == dependentConfigurationName );
								if ( dependentConfiguration == null )
								{
								    // configuration.KeyName holds only what has been read so far,
								    // so it is null in this message when the KeyName element comes
								    // after Dependencies.
								    throw new ArgumentException($"Configuration '{dependentConfigurationName}' must be described before the configuration '{configuration.KeyName}'");
								}

							    configuration.Dependencies.Add( dependentConfiguration );
							}
							break;
					}
				}

				result.Configurations.Add( configuration );
			}
		}

		/// <summary>
		/// Builds a ReferenceConfig from each Reference element. Attributes are read first, then
		/// child elements, then Version is reconciled with the forced updates.
		/// </summary>
		private static void ReadReferences( ConfigurationFile result, XmlNode docNode )
		{
			foreach ( XmlNode reference in docNode.ChildNodes )
			{
				if ( reference.Name != "Reference" )
				    continue;

				var referenceConfig = new ReferenceConfig();
				foreach ( XmlAttribute attribute in reference.Attributes )
				{
					switch ( attribute.Name )
					{
						case "File":
							referenceConfig.FileName = attribute.InnerText;
							break;

						case "Special":
							// An empty Special leaves the enum default; non-empty text is parsed
							// case-insensitively.
							if ( string.IsNullOrEmpty( attribute.InnerText ) )
							    break;

						    referenceConfig.Special = (SpecialReference)Enum.Parse( typeof( SpecialReference ), attribute.InnerText, true );
						    break;

						case "HasLoops":
							if ( string.IsNullOrEmpty( attribute.InnerText ) )
							    break;

						    // bool.Parse accepts "true" or "false" in any case and throws
						    // FormatException otherwise.
						    referenceConfig.HasLoops = bool.Parse( attribute.InnerText );
						    break;

						case "Version":
							if ( !string.IsNullOrEmpty( attribute.InnerText ) )
							{
								referenceConfig.Version = attribute.InnerText;
							}
							break;
					}
				}

				foreach ( XmlNode node in reference.ChildNodes )
				{
					switch ( node.Name )
					{
						case "Product":
							// Single throws InvalidOperationException when zero or more than one
							// configuration has this KeyName; Load reports that under the
							// References section.
							referenceConfig.Add( result.Configurations.Single( c => c.KeyName == node.InnerText ) );
							break;

					    case "Update":
					    {
					        var forceUpdateInfo = new ForceUpdateInfo();
					        // Update requires a Version attribute; if it is absent, the indexer
					        // returns null and reading InnerText throws NullReferenceException.
					        forceUpdateInfo.Version = node.Attributes[ "Version" ].InnerText;
					        if ( string.IsNullOrEmpty( node.InnerText ) )
					        {
					            forceUpdateInfo.AppendOverride = AppendModeOverride.All;
					        }
					        else
					        {
					            forceUpdateInfo.AppendOverride =
					                (AppendModeOverride) Enum.Parse(typeof (AppendModeOverride), node.InnerText, true);
					        }

					        referenceConfig.ForceUpdate.Add( forceUpdateInfo );
					        break;
					    }

					    case "Delete":
					    {
					        var forceDeleteInfo = new ForceDeleteInfo();
					        // Preset so that a Delete element without a Type attribute counts as
					        // ParameterGroup.
					        forceDeleteInfo.ObjectType = DeleteObjectType.ParameterGroup;
					        forceDeleteInfo.Read( node.Attributes );

					        referenceConfig.ForceDelete.Add( forceDeleteInfo );
					        break;
					    }
					}
				}

				if ( referenceConfig.Version != "_NextVersion_" )
				{
				    var lastCommonVersion = new Version( referenceConfig.Version );

                    foreach ( var forceUpdateInfo in referenceConfig.ForceUpdate )
				    {
				        if ( forceUpdateInfo.Version == "_NextVersion_" )
				        {
				            referenceConfig.Version = "_NextVersion_";
				            break;
				        }

				        var forceUpdateVersion = new Version( forceUpdateInfo.Version );
				        if ( forceUpdateVersion > lastCommonVersion )
				        {
				            lastCommonVersion = forceUpdateVersion;
				            referenceConfig.Version = lastCommonVersion.ToString();
				        }
				    }
				}

			    result.References.Add( referenceConfig );
			}
		}

		/// <summary>
		/// Same pattern as ReadReferences for WorkingPage elements: File and a non-empty Version
		/// attribute, then Product children resolved by KeyName with Single.
		/// </summary>
		private static void ReadWorkingPages( ConfigurationFile result, XmlNode docNode )
		{
			foreach ( XmlNode workingPage in docNode.ChildNodes )
			{
				if ( workingPage.Name != "WorkingPage" )
				    continue;

				var workingPageConfig = new WorkingPageConfig();
				foreach ( XmlAttribute attribute in workingPage.Attributes )
				{
					switch ( attribute.Name )
					{
						case "File":
							workingPageConfig.FileName = attribute.InnerText;
							break;

						case "Version":
							if ( !string.IsNullOrEmpty( attribute.InnerText ) )
							{
								workingPageConfig.Version = attribute.InnerText;
							}
							break;
					}
				}

				foreach ( XmlNode node in workingPage.ChildNodes )
				{
					switch ( node.Name )
					{
						case "Product":
							workingPageConfig.Add( result.Configurations.Single( c => c.KeyName == node.InnerText ) );
							break;
					}
				}

				result.WorkingPages.Add( workingPageConfig );
			}
		}

		/// <summary>
		/// Same pattern as ReadWorkingPages for ServerEvent elements; Product resolution throws
		/// when a KeyName matches zero or more than one configuration.
		/// </summary>
		private static void ReadServerEvents( ConfigurationFile result, XmlNode docNode )
		{
			foreach ( XmlNode serverEvent in docNode.ChildNodes )
			{
				if ( serverEvent.Name != "ServerEvent" )
				    continue;

				var serverEventConfig = new ServerEventConfig();
				foreach ( XmlAttribute attribute in serverEvent.Attributes )
				{
					switch ( attribute.Name )
					{
						case "File":
							serverEventConfig.FileName = attribute.InnerText;
							break;

						case "Version":
							if ( !string.IsNullOrEmpty( attribute.InnerText ) )
							{
								serverEventConfig.Version = attribute.InnerText;
							}
							break;
					}
				}

				foreach ( XmlNode node in serverEvent.ChildNodes )
				{
					switch ( node.Name )
					{
						case "Product":
							serverEventConfig.Add( result.Configurations.Single( c => c.KeyName == node.InnerText ) );
							break;
					}
				}

				result.ServerEvents.Add( serverEventConfig );
			}
		}

		/// <summary>
		/// Same pattern for ClientConfiguration elements; results are appended to
		/// ClientConfigurations in document order.
		/// </summary>
		private static void ReadClientConfigurations( ConfigurationFile result, XmlNode docNode )
		{
			foreach ( XmlNode clientConfiguration in docNode.ChildNodes )
			{
				if ( clientConfiguration.Name != "ClientConfiguration" )
				    continue;

				var clientConfigurationConfig = new ClientConfigurationConfig();
				foreach ( XmlAttribute attribute in clientConfiguration.Attributes )
				{
					switch ( attribute.Name )
					{
						case "File":
							clientConfigurationConfig.FileName = attribute.InnerText;
							break;

						case "Version":
							if ( !string.IsNullOrEmpty( attribute.InnerText ) )
							{
								clientConfigurationConfig.Version = attribute.InnerText;
							}
							break;
					}
				}

				foreach ( XmlNode node in clientConfiguration.ChildNodes )
				{
					switch ( node.Name )
					{
						case "Product":
							clientConfigurationConfig.Add( result.Configurations.Single( c => c.KeyName == node.InnerText ) );
							break;
					}
				}

				result.ClientConfigurations.Add( clientConfigurationConfig );
			}
		}
	}
}
