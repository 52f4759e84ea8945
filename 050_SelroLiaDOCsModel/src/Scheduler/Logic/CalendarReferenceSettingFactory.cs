/*
 * Builds a reference calendar setting from its stored description. The base factories first fill
 * the shared fields and the calculated parameters. This factory then resolves the reference by
 * guid, the optional root object and the filter, and turns each of the five parameter strings into
 * a typed reference parameter. An empty reference guid returns the setting with only the base
 * fields, and an unknown guid throws ReferenceNotFoundException.
 */
using System;
using SelroLia.DOCs.Model.Scheduler.Logic.CalendarCategoryParameters;
using SelroLia.DOCs.Model.Scheduler.Xml;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Scheduler.Logic
{
	using Search;
	using Search.Path;

	internal class CalendarReferenceSettingFactory : CalendarSettingFactoryWithParametersBase
	{
		private readonly ICalculateParameterValue _parameterValueCalculator;

		public CalendarReferenceSettingFactory(ICalculateParameterValue parameterValueCalculator)
			: base(parameterValueCalculator)
		{
			_parameterValueCalculator = parameterValueCalculator;
		}

		public override CalendarCategorySettingBase Create(CalendarSettingDescription description, ServerConnection connection)
		{
			// The cast holds because CreateEntity below returns a CalendarReferenceSetting.
			var entity = (CalendarReferenceSetting)base.Create(description, connection);

			if (description.Reference == Guid.Empty)
			{
				return entity;
			}

			// The message is formatted with the description's name and id.
			var referenceInfo = connection.ReferenceCatalog.Find(description.Reference) ??
				throw new ReferenceNotFoundException(String.Format(Resources.Strings.Messages.SchedulerCategoriesReferenceNotFound, description.Name, description.Id));

			entity.Reference = referenceInfo.CreateReference();

			if (description.RootReferenceObject != Guid.Empty)
			{
				entity.RootReferenceObject = entity.Reference.Find(description.RootReferenceObject);
			}

			if (!String.IsNullOrEmpty(description.Filter))
			{
				entity.ReferenceFilter = Filter.Deserialize(description.Filter, connection);
			}

			var referencePath = GetReferencePath(entity.Reference, description.HeaderParameter, connection);
			// An empty parameter string, or one that gives no path, leaves the matching parameter
			// null.
			entity.HeaderParameter = referencePath == null ? null : new CalendarCategorySettingReferenceParameter<String>(referencePath);

			referencePath = GetReferencePath(entity.Reference, description.CommentParameter, connection);
			entity.CommentParameter = referencePath == null ? null : new CalendarCategorySettingReferenceParameter<String>(referencePath);

			referencePath = GetReferencePath(entity.Reference, description.StartTimeParameter, connection);
			entity.StartTimeParameter = referencePath == null ? null : new CalendarCategorySettingReferenceParameter<DateTime>(referencePath);

			referencePath = GetReferencePath(entity.Reference, description.EndTimeParameter, connection);
			entity.EndTimeParameter = referencePath == null ? null : new CalendarCategorySettingReferenceParameter<DateTime>(referencePath);

			referencePath = GetReferencePath(entity.Reference, description.AllDayParameter, connection);
			entity.AllDayParameter = referencePath == null ? null : new CalendarCategorySettingReferenceParameter<Boolean>(referencePath);

			return entity;
		}

		protected override CalendarCategorySettingBase CreateEntity()
		{
			return new CalendarReferenceSetting(_parameterValueCalculator);
		}

		/// <summary>
		/// A string that parses as an integer is taken as a parameter id among the reference's
		/// one-to-one parameters, so "12" builds a path to parameter 12. Any other non-empty text
		/// is parsed as a serialized path, and an empty or null string gives null.
		/// </summary>
		private ReferencePath GetReferencePath(Model.References.Reference reference, String str, ServerConnection connection)
		{
			ReferencePath referencePath = null;
			if (!String.IsNullOrEmpty(str))
			{
				if (Int32.TryParse(str, out var id))
				{
					return ReferencePath.CreateToReferenceGroup(reference.ParameterGroup.OneToOneParameters.Find(id));
				}

				referencePath = ReferencePath.Parse(str, connection);
			}
			return referencePath;
		}
	}
}
