/*
 * Ensures a reference has a parameter with a given name on a given field, creating it only when
 * the description holds no such pair. Both methods share one path: validate the data, check the
 * ChangeStructure right, search the existing parameters, then build the new one while the
 * reference is deactivated. The parameter builder is saved before the reference builder is saved
 * and activated, and the returned ParameterInfo is read from the parameter builder.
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
		/// <summary>
		/// Создает параметр в справочнике с данными параметрами, если такого параметра ещё нет
		/// </summary>
		/// <returns> Кортеж, в котором указан параметр и флаг его создания.</returns>
		public static (ParameterInfo, bool) CreateParameter(Creators.ParameterCreatorData data)
		{
			data.Validate();

			if (!AccessRights.IsCommandAllowed(AccessType.Reference.ChangeStructure, data.ReferenceInfo)
				|| !AccessRights.IsCommandAllowed(AccessType.Reference.ChangeStructure, data.ReferenceInfo))
			{
				return default;
			}

			var parameter = data.ReferenceInfo.Description.Parameters.FirstOrDefault(
				p => p.Name == data.ParameterName && p.FieldName == data.TableName
			);

			// An existing match returns at once, so the reference is never deactivated or saved in
			// that case.
			if (parameter != null)
				return (parameter, false);

			var libraryElementsReferenceBuilder = new ReferenceBuilder(data.ReferenceInfo);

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

			// Saving the reference and activating it come after the parameter is saved; activation
			// happens even for a reference that was inactive when the method began.
			libraryElementsReferenceBuilder.Save();
			libraryElementsReferenceBuilder.Activate();

			return (parameterInfoBuilder.ParameterInfo, true);
		}

		/// <summary>
		/// Асинхронная версия <see cref="CreateParameter"/>
		/// </summary>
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

			// The builder here uses the description from GetDescriptionAsync, not the Description
			// property used in the search above.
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
