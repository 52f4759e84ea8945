/*
 * Builds local application plugins from settings read from XML. Deserialize fills a settings
 * object from the known elements, and the settings constructor copies its values in.
 */
namespace SelroLia.DOCs.Model.Plugins.Applications
{
	using System;
	using System.Xml;

	public class LocalApplication : Application
	{
		internal LocalApplication()
		{
			Guid = Guid.NewGuid();
		}

		internal LocalApplication(LocalAppSettings settings)
		{
			// An empty key keeps whatever Guid the base class provides.
			if (settings.Key != Guid.Empty)
				Guid = settings.Key;

			Name = settings.Name;
			Description = settings.Description;
			AssemblyPath = settings.AssemblyPath;
		}

		public override bool ReadOnly => false;

		public override ApplicationType Type => ApplicationType.Local;
	}

	internal class LocalAppSettings
	{
		public Guid Key { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string AssemblyPath { get; set; }

		public static LocalAppSettings Deserialize(XmlReader reader)
		{
			var settings = new LocalAppSettings();
			var advance = true;

			// ReadElementContentAsString already moves past the element. Clearing advance skips
			// the next Read, which would otherwise step over a following sibling.
			while (!advance || reader.Read())
			{
				advance = true;

				if (reader.NodeType != XmlNodeType.Element)
					continue;

				switch (reader.Name)
				{
					case "Key":
						// Guid.Parse throws if the key is malformed.
						settings.Key = Guid.Parse(reader.ReadElementContentAsString());
						advance = false;
						break;

					case "PluginName":
						settings.Name = reader.ReadElementContentAsString();
						advance = false;
						break;

					case "AssemblyFileName":
						settings.AssemblyPath = reader.ReadElementContentAsString();
						advance = false;
						break;
				}
			}

			return settings;
		}
	}
}
