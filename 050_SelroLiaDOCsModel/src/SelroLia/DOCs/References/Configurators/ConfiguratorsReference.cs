/*
 * Reference of configurators: it builds a Configurator only for classes from the configurator
 * class tree, and it caches the default configurator found by a fixed GUID. The sync property and
 * the async method share one cache field, so whichever runs first fills it for both.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;


namespace SelroLia.DOCs.References.Configurators
{
	public class ConfiguratorsReference : SpecialReference<Configurator>
	{
		public static readonly Guid DefaultConfiguratorGuid = new Guid("7db3493a-89cf-4783-bb2f-2234a7c27102");
		public static readonly Guid ReferenceId = SystemParameterGroups.Configurators;

		private Configurator _defaultConfigurator;

		public Configurator DefaultConfigurator
		{
			get
			{
				// LINQ First throws InvalidOperationException when no object has the default GUID,
				// so that object must exist in the reference; a failed lookup leaves the field
				// null.
				if (_defaultConfigurator == null)
				{
					_defaultConfigurator = Objects.AsList.First(o => o.Guid == DefaultConfiguratorGuid);
				}
				return _defaultConfigurator;
			}
		}

		public async ValueTask<Configurator> GetDefaultConfiguratorAsync(CancellationToken cancellationToken)
		{
			if (_defaultConfigurator == null)
			{
				var objects = await Objects.GetObjectsAsync(cancellationToken).ConfigureAwait(false);
				// The cast uses as, so a match of another type leaves the cache null, and the next
				// call searches again.
				_defaultConfigurator = objects.First(o => o.Guid == DefaultConfiguratorGuid) as Configurator;
			}
			return _defaultConfigurator;
		}

		public ConfiguratorsReference(ServerConnection connection) : base(connection, ReferenceId)
		{
		}

		private ConfiguratorsReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		public ConfiguratorsTypes Classes
		{
			get { return (ConfiguratorsTypes) base.Classes; }
		}

		protected override Configurator CreateReferenceObjectForClass(ClassObject classObject)
		{
			var configuratorClass = classObject as ConfiguratorType;

			// Classes outside ConfiguratorsTypes produce no object at all.
			if (configuratorClass == null)
				return null;

			return new Configurator(this);
		}

		public class Factory : SpecialReferenceFactory<ConfiguratorsReference, ConfiguratorsTypes>
		{
			internal Factory()
			{
			}

			public override ConfiguratorsReference CreateReference(ParameterGroup masterGroup)
			{
				return new ConfiguratorsReference(masterGroup);
			}

			public override ConfiguratorsTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new ConfiguratorsTypes(masterGroup);
			}
		}
	}
}
