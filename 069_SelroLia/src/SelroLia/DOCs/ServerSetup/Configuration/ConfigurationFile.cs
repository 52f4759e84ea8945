/*
 * Loads a setup description from an XML file into one object graph. The graph holds the
 * configurations, plus references, working pages, server events and client configurations that
 * point back at those configurations as products, and two override flags. Load parses the file,
 * checks the root element and passes the document to LoadConfigurationFromXml, which sends each
 * top-level section to its reader in document order. Later sections resolve product and dependency
 * names against result.Configurations, so Configurations must come before any section that names
 * products. Errors are wrapped twice: first with the failing section name, then with the file
 * path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Configuration
{
	[Serializable]
	[DataContract]
	public class ConfigurationFile
	{
		[DataMember(EmitDefaultValue = false, Order = 1)]
		public virtual List<Configuration> Configurations { get; set; } = new List<Configuration>();

		[DataMember(EmitDefaultValue = false, Order = 2)]
		public virtual List<ReferenceConfig> References { get; set; } = new List<ReferenceConfig>();

		[DataMember(EmitDefaultValue = false, Order = 3)]
		public virtual List<WorkingPageConfig> WorkingPages { get; set; } = new List<WorkingPageConfig>();

		[DataMember(EmitDefaultValue = false, Order = 4)]
		public virtual List<ServerEventConfig> ServerEvents { get; set; } = new List<ServerEventConfig>();

		[DataMember(EmitDefaultValue = false, Order = 5)]
		public virtual List<ClientConfigurationConfig> ClientConfigurations { get; set; } = new List<ClientConfigurationConfig>();

		[DataMember(EmitDefaultValue = false, Order = 6)]
		public virtual bool IsOverrideUserData { get; set; }

		[DataMember(EmitDefaultValue = false, Order = 7)]
		public virtual bool IsOverrideUserDefinedAccesses { get; set; }

		/// <summary>
		/// Any failure, including a missing file or malformed XML, is rethrown with a message built
		/// from Texts.ErrorReadingFile, the path and the inner message. The original exception is
		/// kept as InnerException.
		/// </summary>
		public static ConfigurationFile Load(string path)
		{
			try
			{
				// Both resolvers are null, so DTDs and external entities that the file refers to
				// are not fetched.
				var document = new XmlDocument
				{
					XmlResolver = null,
				};

				using (var stream = XmlReader.Create(path, new XmlReaderSettings { XmlResolver = null }))
				{
					document.Load(stream);
				}

				// The root element name must match exactly, case included. Any other root is
				// reported as an unknown format.
				if (document.DocumentElement.Name != Consts.XmlDocumentElement)
				{
					throw new Exception(Texts.ErrorUnknownFileFormat);
				}

				return LoadConfigurationFromXml(document);
			}
			catch (Exception exception)
			{
				throw new Exception(string.Format(Texts.ErrorReadingFile, path, exception.Message), exception);
			}
		}

		/// <summary>
		/// Top-level elements with unknown names are skipped. A section may appear more than once,
		/// and each occurrence appends to the same lists.
		/// </summary>
		private static ConfigurationFile LoadConfigurationFromXml(XmlDocument xml)
		{
			// Tracks the section being read so the rethrown message names it, as "References
			// ('<inner message>')". It stays empty if the failure happens before any section is
			// reached.
			string reason = string.Empty;
			try
			{
				var result = new ConfigurationFile();

				// Repeats the root check from Load, so this method keeps the same rule for any
				// document passed to it.
				if (xml.DocumentElement.Name != Consts.XmlDocumentElement)
				{
					throw new Exception(Texts.ErrorUnknownFileFormat);
				}

				foreach (XmlNode node in xml.DocumentElement.ChildNodes)
				{
					switch (node.Name)
					{
						case Consts.XmlSections.Configurations:
							reason = Consts.XmlSections.Configurations;
							ReadConfigurations(result, node);
							break;

						case Consts.XmlSections.References:
							reason = Consts.XmlSections.References;
							ReadReferences(result, node);
							break;

						case Consts.XmlSections.WorkingPages:
							reason = Consts.XmlSections.WorkingPages;
							ReadWorkingPages(result, node);
							break;

						case Consts.XmlSections.ServerEvents:
							reason = Consts.XmlSections.ServerEvents;
							ReadServerEvents(result, node);
							break;

						case Consts.XmlSections.ClientConfigurations:
							reason = Consts.XmlSections.ClientConfigurations;
							ReadClientConfigurations(result, node);
							break;

						case Consts.XmlSections.ConfigurationInfo:
							reason = Consts.XmlSections.ConfigurationInfo;
							ReadConfigurationInfo(result, node);
							break;
					}
				}

				return result;
			}
			catch (Exception exception)
			{
				throw new Exception($"{reason} ('{exception.Message}')", exception);
			}
		}

		/// <summary>
		/// Fields come from child elements, not attributes, and elements with other names are
		/// skipped. A configuration joins the list only after all its children are read, so it
		/// cannot list itself as a dependency.
		/// </summary>
		private static void ReadConfigurations(ConfigurationFile result, XmlNode docNode)
		{
			foreach (XmlNode configurationNode in docNode.ChildNodes)
			{
				if (configurationNode.Name != Consts.XmlNodes.Configuration)
				{
					continue;
				}

				var configuration = new Configuration();

				foreach (XmlNode node in configurationNode.ChildNodes)
				{
					switch (node.Name)
					{
						case Consts.XmlNodes.KeyName:
							configuration.KeyName = node.InnerText;
							break;

						case Consts.XmlNodes.Caption:
							configuration.Caption = node.InnerText;
							break;

						case Consts.XmlNodes.Included:
							// Convert.ToBoolean accepts True or False in any letter case and
							// throws FormatException on other text.
							configuration.Included = Convert.ToBoolean(node.InnerText);
							break;

						case Consts.XmlNodes.Required:
							configuration.Required = Convert.ToBoolean(node.InnerText);
							break;

						case Consts.XmlNodes.Dependencies:
							foreach (XmlNode dependency in node.ChildNodes)
							{
								if (dependency.Name != Consts.XmlNodes.Dependency)
								{
									continue;
								}

								var dependentConfigurationName = dependency.InnerText;

								// Dependencies resolve only against configurations already added,
								// so each one must be declared earlier in the file.
								// SingleOrDefault also throws if two earlier configurations share
								// the key.
								var config = result.Configurations.SingleOrDefault(c => c.KeyName == dependentConfigurationName);

								if (config == null)
								{
									// configuration.KeyName holds whatever has been read so far,
									// so it is still null here if the KeyName element comes after
									// Dependencies.
									throw new ArgumentException(
										"Configuration '" + dependentConfigurationName + "' must be described before the configuration '" +
											configuration.KeyName + "'");
								}

								configuration.Dependencies.Add(config);
							}
							break;
					}
				}
				result.Configurations.Add(configuration);
			}
		}

		/// <summary>
		/// Scalar settings come from attributes, where an empty value is skipped and the default
		/// kept. Products and overrides come from child elements. Version starts at
		/// Consts.Versions.ReferenceConfig.
		/// </summary>
		private static void ReadReferences(ConfigurationFile result, XmlNode docNode)
		{
			foreach (var node in docNode.ChildNodes.Cast<XmlNode>().Where(node => node.Name == Consts.XmlNodes.Reference))
			{
				var reference = new ReferenceConfig();

				foreach (XmlAttribute attribute in node.Attributes)
				{
					switch (attribute.Name)
					{
						case Consts.XmlNodes.File:
							reference.FileName = attribute.InnerText.GetPlatformDependentPath();
							break;

						case Consts.XmlNodes.Special:
							if (string.IsNullOrEmpty(attribute.InnerText))
								continue;
							reference.Special =
								(SpecialReference)Enum.Parse(typeof(SpecialReference), attribute.InnerText, true);
							break;

						case Consts.XmlNodes.HasLoops:
							if (string.IsNullOrEmpty(attribute.InnerText))
								continue;
							reference.HasLoops = bool.Parse(attribute.InnerText);
							break;

						case Consts.XmlNodes.Version:
							if (string.IsNullOrEmpty(attribute.InnerText))
								continue;
							reference.Version = attribute.InnerText;
							break;

						case Consts.XmlNodes.UpdateOnly:
							if (string.IsNullOrEmpty(attribute.InnerText))
								continue;
							reference.UpdateOnly = bool.Parse(attribute.InnerText);
							break;
					}
				}

				foreach (XmlNode childNode in node.ChildNodes)
				{
					switch (childNode.Name)
					{
						case Consts.XmlNodes.Product:
							// Single throws when no configuration has this KeyName, or when more
							// than one does, so every Product must name exactly one earlier
							// configuration.
							reference.Add(result.Configurations.Single(c => c.KeyName == childNode.InnerText));
							break;

						case Consts.XmlNodes.Update:

							var override1 = new ForceUpdateInfo();
							// An Update element must carry a Version attribute. Empty element text
							// means All, which is also ForceUpdateInfo's default. Any other text
							// must name an AppendModeOverride.
							override1.Version = childNode.Attributes[Consts.XmlNodes.Version].InnerText;

							if (string.IsNullOrEmpty(childNode.InnerText))
							{
								override1.AppendOverride = AppendModeOverride.All;
							}
							else
							{
								override1.AppendOverride =
									(AppendModeOverride)Enum.Parse(typeof(AppendModeOverride), childNode.InnerText, true);
							}
							reference.ForceUpdate.Add(override1);
							break;

						case Consts.XmlNodes.Delete:

							var override2 = new ForceDeleteInfo();
							override2.Read(childNode.Attributes);
							reference.ForceDelete.Add(override2);
							break;

						case Consts.XmlNodes.Set:

							var override3 = new ForceSetPropertyInfo();
							override3.Read(childNode.Attributes);
							reference.ForceSet.Add(override3);
							break;

						case Consts.XmlNodes.CheckExists:
							var check = new CheckExistsInfo();
							check.Read(childNode.Attributes);
							reference.CheckExists.Add(check);
							break;
					}
				}

				// определдлем необходимость обновлять версию, т.к. может быть переопределена в точках восстановления (ForceUpdateInfo.Version)

				if (reference.Version != Consts.NextVersionMark)
				{
					var version = new Version(reference.Version);

					foreach (var info in reference.ForceUpdate)
					{
						if (info.Version == Consts.NextVersionMark)
						{
							reference.Version = Consts.NextVersionMark;
							break;
						}

						var infoVersion = new Version(info.Version);

						if (infoVersion <= version)
						{
							continue;
						}

						version = infoVersion;

						reference.Version = version.ToString();
					}
				}

				result.References.Add(reference);
			}
		}

		/// <summary>
		/// Working pages, server events and client configurations share one pattern. File and
		/// Version come from attributes, and an empty Version keeps the type's default from
		/// Consts.Versions. Product children are resolved with Single against earlier
		/// configurations.
		/// </summary>
		private static void ReadWorkingPages(ConfigurationFile result, XmlNode docNode)
		{
			foreach (var node in docNode.ChildNodes.Cast<XmlNode>().Where(node => node.Name == Consts.XmlNodes.WorkingPage))
			{
				var workingPage = new WorkingPageConfig();

				foreach (XmlAttribute attribute in node.Attributes)
				{
					switch (attribute.Name)
					{
						case Consts.XmlNodes.File:
							workingPage.FileName = attribute.InnerText.GetPlatformDependentPath();
							break;

						case Consts.XmlNodes.Version:
							if (string.IsNullOrEmpty(attribute.InnerText))
								continue;
							workingPage.Version = attribute.InnerText;
							break;
					}
				}

				foreach (var childNode in node.ChildNodes.Cast<XmlNode>().Where(childNode => childNode.Name == Consts.XmlNodes.Product))
				{
					workingPage.Add(result.Configurations.Single(c => c.KeyName == childNode.InnerText));
				}

				result.WorkingPages.Add(workingPage);
			}
		}

		/// <summary>
		/// Same shape as ReadWorkingPages, but fills ServerEventConfig entries.
		/// </summary>
		private static void ReadServerEvents(ConfigurationFile result, XmlNode docNode)
		{
			foreach (var node in docNode.ChildNodes.Cast<XmlNode>().Where(node => node.Name == Consts.XmlNodes.ServerEvent))
			{
				var serverEvent = new ServerEventConfig();

				foreach (XmlAttribute attribute in node.Attributes)
				{
					switch (attribute.Name)
					{
						case Consts.XmlNodes.File:
							serverEvent.FileName = attribute.InnerText.GetPlatformDependentPath();
							break;

						case Consts.XmlNodes.Version:
							if (string.IsNullOrEmpty(attribute.InnerText))
								continue;
							serverEvent.Version = attribute.InnerText;
							break;
					}
				}

				foreach (var childNode in node.ChildNodes.Cast<XmlNode>().Where(childNode => childNode.Name == Consts.XmlNodes.Product))
				{
					serverEvent.Add(result.Configurations.Single(c => c.KeyName == childNode.InnerText));
				}

				result.ServerEvents.Add(serverEvent);
			}
		}

		/// <summary>
		/// Same shape as ReadWorkingPages, but fills ClientConfigurationConfig entries.
		/// </summary>
		private static void ReadClientConfigurations(ConfigurationFile result, XmlNode docNode)
		{
			foreach (var node in docNode.ChildNodes.Cast<XmlNode>().Where(node => node.Name == Consts.XmlNodes.ClientConfiguration))
			{
				var clientConfiguration = new ClientConfigurationConfig();

				foreach (XmlAttribute attribute in node.Attributes)
				{
					switch (attribute.Name)
					{
						case Consts.XmlNodes.File:
							clientConfiguration.FileName = attribute.InnerText.GetPlatformDependentPath();
							break;

						case Consts.XmlNodes.Version:
							if (string.IsNullOrEmpty(attribute.InnerText))
								continue;
							clientConfiguration.Version = attribute.InnerText;
							break;
					}
				}

				foreach (var childNode in node.ChildNodes.Cast<XmlNode>().Where(childNode => childNode.Name == Consts.XmlNodes.Product))
				{
					clientConfiguration.Add(result.Configurations.Single(c => c.KeyName == childNode.InnerText));
				}

				result.ClientConfigurations.Add(clientConfiguration);
			}
		}

		/// <summary>
		/// Reads both flags from the attributes of the ConfigurationInfo element itself. A flag
		/// that is absent stays false.
		/// </summary>
		private static void ReadConfigurationInfo(ConfigurationFile result, XmlNode docNode)
		{
			foreach (XmlAttribute attribute in docNode.Attributes)
			{
				switch (attribute.Name)
				{
					case Consts.XmlNodes.IsOverrideUserData:
						result.IsOverrideUserData = Convert.ToBoolean(attribute.InnerText);
						break;

					case Consts.XmlNodes.IsOverrideUserDefinedAccesses:
						result.IsOverrideUserDefinedAccesses = Convert.ToBoolean(attribute.InnerText);
						break;
				}
			}
		}
	}
}
