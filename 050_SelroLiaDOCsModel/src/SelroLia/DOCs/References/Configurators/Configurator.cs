/*
 * Configurators hold a to-many set of configuration criteria and turn the criteria's default
 * values into a ConfigurationSettings object. The load methods fetch the criteria, each
 * criterion's possible values, and those values' variables and terms in one relation-tree fill.
 * The default-settings methods run that load first whenever the criteria collection is not in the
 * Loaded state. When a new configurator begins its first edit, a date criterion is added if the
 * list has none. The sync and async paths mirror each other step for step, so a change to one
 * needs the same change in the other.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;


namespace SelroLia.DOCs.References.Configurators
{
	public class Configurator : SpecialReferenceObject<ConfiguratorsReference>
	{
		/// <summary>
		/// GUID keys passed to the object indexer to fetch the field parameters exposed below.
		/// </summary>
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid("6532fdb5-c10b-4a77-9aee-beab64ae9775");
			public static readonly Guid Description = new Guid("ba529f0c-cf74-4525-abbf-eddfd803343d");
		}

		public class RelationKeys
		{
			public static readonly Guid ConfigurationCriterias = new Guid("36fa7674-58cc-4e54-9c2d-e4de7a07a104");
		}
		
		public class ConfigurationCriteriasParametersKeys
		{
			public static readonly Guid DefaultValueParameter = new Guid("0CDF47AE-CB2B-41CF-8E14-8B95CB86DAD9");
		}


		/// <summary>
		/// Builds a nested load plan (criteria, then possible values, then both variables and terms
		/// of every possible value) so that one FillAsync call brings in the whole tree. The
		/// connection's product option values are reloaded afterwards only when at least one loaded
		/// criterion is an OptionsCriteria.
		/// </summary>
		public async ValueTask LoadCriteriasAsync(CancellationToken cancellationToken)
		{
			LoadSettings loadSettings = new LoadSettings(Reference.ParameterGroup);
			RelationLoadSettings relationSettings = (await loadSettings.AddRelationAsync(RelationKeys.ConfigurationCriterias, cancellationToken).ConfigureAwait(false));
			RelationLoadSettings possibleValueSettings = (await relationSettings.AddRelationAsync(ConfigurationCriteria.RelationKeys.PossibleValues, cancellationToken).ConfigureAwait(false));
			await possibleValueSettings.AddRelationAsync(PossibleValue.RelationKeys.ConfigurationVariables, cancellationToken).ConfigureAwait(false);
			await possibleValueSettings.AddRelationAsync(PossibleValue.RelationKeys.ConfigurationTerms, cancellationToken).ConfigureAwait(false);
			await Model.References.Links.RelationTree.FillAsync(this, loadSettings, false, false, cancellationToken).ConfigureAwait(false);
			if (ConfigurationCriterias.OfType<OptionsCriteria>().Any())
				await Reference.Connection.References.ProductOptionValues.Objects.ReloadAsync(cancellationToken).ConfigureAwait(false);
		}

		public void LoadCriterias()
		{
			LoadSettings loadSettings = new LoadSettings(Reference.ParameterGroup);
			RelationLoadSettings relationSettings = loadSettings.AddRelation(RelationKeys.ConfigurationCriterias);
			RelationLoadSettings possibleValueSettings = relationSettings.AddRelation(ConfigurationCriteria.RelationKeys.PossibleValues);
			possibleValueSettings.AddRelation(PossibleValue.RelationKeys.ConfigurationVariables);
			possibleValueSettings.AddRelation(PossibleValue.RelationKeys.ConfigurationTerms);
			Model.References.Links.RelationTree.Fill(this, loadSettings, false, false);

			if (ConfigurationCriterias.OfType<OptionsCriteria>().Any())
				Reference.Connection.References.ProductOptionValues.Objects.Reload();
		}


		/// <summary>
		/// Criteria whose default is null are skipped, so a configurator with no criteria, or with
		/// none that have defaults, yields an empty settings object. Each remaining default is
		/// applied in list order, with the last argument set to true.
		/// </summary>
		public ConfigurationSettings GetDefaultConfigurationSettings()
		{
			var settings = new ConfigurationSettings(this.Reference.Connection);

			if (ConfigurationCriterias.State != LoadState.Loaded)
				LoadCriterias();

			foreach (ConfigurationCriteria criteria in ConfigurationCriterias)
			{
				if (criteria.DefaultValueIsNotNull())
				{
					object value = criteria.GetDefaultValue();
					criteria.ApplyToConfigurationSettings(settings, value, true);
				}
			}
			return settings;
		}

		/// <summary>
		/// Same steps as GetDefaultConfigurationSettings, except that each default value is fetched
		/// asynchronously.
		/// </summary>
		public async ValueTask<ConfigurationSettings> GetDefaultConfigurationSettingsAsync(CancellationToken cancellationToken)
		{
			var settings = new ConfigurationSettings(Reference.Connection);

			if (ConfigurationCriterias.State != LoadState.Loaded)
				await LoadCriteriasAsync(cancellationToken).ConfigureAwait(false);

			foreach (ConfigurationCriteria criteria in ConfigurationCriterias)
			{
				if (criteria.DefaultValueIsNotNull())
				{
                    object value = await criteria.GetDefaultValueAsync(cancellationToken).ConfigureAwait(false);
					criteria.ApplyToConfigurationSettings(settings, value, true);
				}
			}
			return settings;
		}

		protected override void OnBeginChanges(bool isAdded)
		{
			base.OnBeginChanges(isAdded);
			//Если добавляем, то требуем конкретный критерий - Дата. Если пользователь, такой не заажет - то добавляем его сами и присваиваем сразу ему дату на сегодня
			if(isAdded)
			{
				// This runs only for newly added objects and matches any DateCriteria instance
				// already in the list, so editing an existing configurator never adds a criterion
				// here.
				var dateCriterias = ConfigurationCriterias.AsList.Where(c => c is DateCriteria);
				if(!dateCriterias.Any())
				{
					ConfigurationCriteria configurationCriteria = CreateConfigurationCriteria(ConfigurationCriteriasTypes.Keys.DateCriteria);
					configurationCriteria.DefaultValue.Value = Strings.Texts.TodayText;
					// The new criterion's own edit is closed at once, while the configurator's
					// edit is still open.
					configurationCriteria.EndChanges();
				}
			}
		}



		internal Configurator(ConfiguratorsReference reference) : base(reference)
		{
		}

		public ConfiguratorType Class
		{
			get { return (ConfiguratorType) base.Class; }
		}

		
        public Model.Parameters.StringParameter Name
		{
            get { return (Model.Parameters.StringParameter) this[FieldKeys.Name]; }
		}

		
        public Model.Parameters.StringParameter Description
		{
            get { return (Model.Parameters.StringParameter) this[FieldKeys.Description]; }
		}
		
		/// <summary>
		/// The as-cast yields null instead of throwing if the relation's collection is not of this
		/// element type.
		/// </summary>
		public ReferenceObjectCollection<ConfigurationCriteria> ConfigurationCriterias
		{
			get { return Links.ToMany[RelationKeys.ConfigurationCriterias].Objects as ReferenceObjectCollection<ConfigurationCriteria>; }
		}

		public ConfigurationCriteria CreateConfigurationCriteria(Guid listObjectClass)
		{
			return CreateListObject(RelationKeys.ConfigurationCriterias, listObjectClass) as ConfigurationCriteria;
		}

		/// <summary>
		/// The Guid overload goes through CreateListObject, but this one creates the object
		/// directly in the relation's linked reference. Both overloads return null if the created
		/// object is not a ConfigurationCriteria.
		/// </summary>
		public ConfigurationCriteria CreateConfigurationCriteria(ClassObject listObjectClass)
		{
			return Links.ToMany[RelationKeys.ConfigurationCriterias].LinkReference.CreateReferenceObject(listObjectClass) as ConfigurationCriteria;
		}
	}
}
