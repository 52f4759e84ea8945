/*
 * Class tree for configurators: every class in it is built as a ConfiguratorType, and
 * IsConfigurator tells whether a class inherits from the configurator class key.
 */
using System;
using SelroLia.DOCs.Model.Classes;


namespace SelroLia.DOCs.References.Configurators
{
	public class ConfiguratorsTypes : SpecialClassTree<ConfiguratorType>
	{
		public class Keys
		{
			public static readonly Guid Configurator = new Guid("11bba77a-1133-42d9-83e7-49fd6a978a7d");
		}

		internal ConfiguratorsTypes(Model.Structure.ParameterGroup group) : base(group)
		{
		}

		public ConfiguratorType Configurator
		{
			get { return Find(Keys.Configurator); }
		}

		/// <summary>
		/// The GUID is ignored, so every node gets the same wrapper type.
		/// </summary>
		protected override ConfiguratorType CreateClassObject(Guid classGuid)
		{
			return new ConfiguratorType(this);
		}
	}

	public class ConfiguratorType : ClassObject
	{
		internal ConfiguratorType(ConfiguratorsTypes owner) : base(owner)
		{
		}

		public ConfiguratorsTypes Classes
		{
			get { return (ConfiguratorsTypes) base.Classes; }
		}

		public bool IsConfigurator
		{
			get { return IsInherit(ConfiguratorsTypes.Keys.Configurator); }
		}
	}
}
