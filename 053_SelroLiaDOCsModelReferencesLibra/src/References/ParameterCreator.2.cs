/*
 * Adds a parameter to a reference's structure description unless one with the same name and field
 * name already exists, in a blocking and an awaitable form. Each form validates the input, checks
 * the ChangeStructure right, looks for a match, and otherwise deactivates the reference, saves the
 * new parameter, then saves and activates the reference again.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Builders;

namespace SelroLia.DOCs.Model.References.Libraries.References
{
	internal static class ParameterCreator
	{
		public static (ParameterInfo, bool) CreateParameter(Creators.ParameterCreatorData data)
		{
			data.Validate();

			// Without the ChangeStructure right the method returns default, which is (null,
			// false), so the caller gets no parameter and no creation flag.
			if (!AccessRights.IsCommandAllowed(AccessType.Reference.ChangeStructure, data.ReferenceInfo)
				|| !AccessRights.IsCommandAllowed(AccessType.Reference.ChangeStructure, data.ReferenceInfo))
			{
				return default;
			}

			// A match needs both Name equal to ParameterName and FieldName equal to TableName; a
			// parameter "Width" on another field does not count, so a new one is created.
			var parameter = data.ReferenceInfo.Description.Parameters.FirstOrDefault(
				p => p.Name == data.ParameterName && p.FieldName == data.TableName
			);

			if (parameter != null)
				return (parameter, false);

			var libraryElementsReferenceBuilder = new ReferenceBuilder(data.ReferenceInfo);

			// The reference is deactivated before its structure changes; the Activate call at the
			// end runs whether or not it was active at the start.
			if (libraryElementsReferenceBuilder.IsActive)
				libraryElementsReferenceBuilder.Deactivate();

			var parameterInfoBuilder = new ParameterInfoBuilder(data.ReferenceInfo.Description)
			{
				Name = data.ParameterName,
				FieldName = data.TableName,
				Type = data.Type,
				DefaultValue = data.DefaultValue
			};
			parameterInfoBuilder.Save();

			libraryElementsReferenceBuilder.Save();
			libraryElementsReferenceBuilder.Activate();

			return (parameterInfoBuilder.ParameterInfo, true);
		}

		public static async ValueTask<(ParameterInfo, bool parameterIsCreated)> CreateParameterAsync(Creators.ParameterCreatorData data, CancellationToken token)
		{
			data.Validate();

			if (!await AccessRights.IsCommandAllowedAsync(AccessType.Reference.ChangeStructure, data.ReferenceInfo, token).ConfigureAwait(false)
				|| !await AccessRights.IsCommandAllowedAsync(AccessType.Reference.ChangeStructure, data.ReferenceInfo, token).ConfigureAwait(false))
			{
				return default;
			}

			var parameter = data.ReferenceInfo.Description.Parameters.FirstOrDefault(
				p => p.Name == data.ParameterName && p.FieldName == data.TableName
			);

			if (parameter != null)
				return (parameter, false);

			var libraryElementsReferenceBuilder = new ReferenceBuilder(data.ReferenceInfo);

			if (libraryElementsReferenceBuilder.IsActive)
				await libraryElementsReferenceBuilder.DeactivateAsync(token).ConfigureAwait(false);

			// The new parameter is built on a description fetched asynchronously, while the lookup
			// above reads the Description property directly.
			var description = await data.ReferenceInfo.GetDescriptionAsync(token).ConfigureAwait(false);

			var parameterInfoBuilder = new ParameterInfoBuilder(description)
			{
				Name = data.ParameterName,
				FieldName = data.TableName,
				Type = data.Type,
				DefaultValue = data.DefaultValue
			};
			await parameterInfoBuilder.SaveAsync(token).ConfigureAwait(false);

			await libraryElementsReferenceBuilder.SaveAsync(token).ConfigureAwait(false);
			await libraryElementsReferenceBuilder.ActivateAsync(token).ConfigureAwait(false);

			return (parameterInfoBuilder.ParameterInfo, true);
		}
	}
}
