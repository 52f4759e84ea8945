/*
 * Base of a chain of responsibility for exported objects: each link works on one object and then
 * usually awaits Next. The factory methods build chains from the tail backwards, so the link
 * created last runs first. For a full export the order is prepare, certificates, extended
 * parameters, not-change marking, the before-serialize callback, serialize, and then an optional
 * special action. The list overloads feed objects into the head of a chain one at a time, either
 * in list order or in the order a range gives for simple hierarchies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
	internal abstract class ExportObjectWriteAction
	{
		/// <summary>
		/// Null only on a final link. Most links await Next without a check, so a chain must end
		/// with the serialize, special-action or author-collecting link.
		/// </summary>
		public ExportObjectWriteAction Next { get; }

		public abstract ValueTask ProcessAsync(ReferenceDataObject dataObject);

		/// <summary>
		/// Builds the full export chain, adding each optional link only when a setting, argument or
		/// group parameter calls for it.
		/// </summary>
		public static async Task<ExportObjectWriteAction> CreateAsync(ExportGateway gateway, ParameterGroup group, TextDataWriter writer, ExportDataSettings settings,
			Action<ReferenceDataObject> beforeSerialize, HashSet<int> notChangeObjects)
		{
			var specialAction = await gateway.CreateObjectSpecialActionAsync(group);

			// With no special action the tail is null, so serialize becomes the last link.
			ExportObjectWriteAction next = specialAction == null ? null : new ExportObjectSpecialActionWriteAction(specialAction);
			next = new ExportObjectSerializeWriteAction(gateway, settings, writer, next);
			if (beforeSerialize != null)
			{
				next = new ExportBeforeSerializeWriteAction(beforeSerialize, next);
			}

			// settings may be null, and DontChangeObjects then counts as false. When it is true,
			// notChangeObjects is ignored, so at most one marking link is added.
			if (settings?.DontChangeObjects ?? false)
			{
				next = new ExportNotReplaceWriteAction(next);
			}
			else if (notChangeObjects != null)
			{
				next = new ExportNotChangeObjectsWriteAction(notChangeObjects, next);
			}

			if (group.SupportsExtendedParameters)
			{
				if (group.Parameters.Exists(p => p.IsExtended))
				{
					next = new ExportExtendedParametersWriteAction(next);
				}
			}

			// Added last, so encryption runs right after prepare and before extended parameters
			// are pruned.
			if (group.Parameters.Any(p => p.CertificateGuid != default))
			{
				next = new ExportCertificatesWriteAction(gateway.Database, next);
			}

			// The prepare link is always the head, so deleted objects never reach the later links.
			return new ExportPrepareWriteAction(gateway, next);
		}

		/// <summary>
		/// Builds a chain that ends in author collection instead of serialization. It keeps the
		/// prepare, certificate and extended-parameter steps of the full chain but leaves out
		/// marking, the callback and serialization.
		/// </summary>
		public static ExportObjectWriteAction CreateForSearchExternalAuthors(ExportGateway gateway, ParameterGroup group, HashSet<int> externalAuthors)
		{
			ArgumentsValidator.ThrowIfGatewayIsNull(gateway);
			ArgumentsValidator.ThrowIfParameterGroupIsNull(group);

			ExportObjectWriteAction next = new ExportExternalAuthorsWriteAction(gateway, externalAuthors);

			if (group.SupportsExtendedParameters)
			{
				if (group.Parameters.Exists(p => p.IsExtended))
				{
					next = new ExportExtendedParametersWriteAction(next);
				}
			}

			if (group.Parameters.Any(p => p.CertificateGuid != default))
			{
				next = new ExportCertificatesWriteAction(gateway.Database, next);
			}

			return new ExportPrepareWriteAction(gateway, next);
		}

		/// <summary>
		/// Same links as CreateAsync, without the prepare, certificate and extended-parameter
		/// steps. Deleted objects are therefore not skipped, and missing links are not removed.
		/// </summary>
		public static async Task<ExportObjectWriteAction> CreateForPreparedObjectsAsync(ExportGateway gateway, ParameterGroup group, TextDataWriter writer,
			ExportDataSettings settings, Action<ReferenceDataObject> beforeSerialize, HashSet<int> notChangeObjects)
		{
			var specialAction = await gateway.CreateObjectSpecialActionAsync(group);

			ExportObjectWriteAction next = specialAction == null ? null : new ExportObjectSpecialActionWriteAction(specialAction);
			next = new ExportObjectSerializeWriteAction(gateway, settings, writer, next);
			if (beforeSerialize != null)
			{
				next = new ExportBeforeSerializeWriteAction(beforeSerialize, next);
			}

			if (settings?.DontChangeObjects ?? false)
			{
				next = new ExportNotReplaceWriteAction(next);
			}
			else if (notChangeObjects != null)
			{
				next = new ExportNotChangeObjectsWriteAction(notChangeObjects, next);
			}

			return next;
		}

		protected ExportObjectWriteAction(ExportObjectWriteAction next)
		{
			Next = next;
		}

		/// <summary>
		/// Awaits each object in list order, so links that share the writer never run at the same
		/// time.
		/// </summary>
		public async ValueTask ProcessAsync(List<ReferenceDataObject> dataObjects)
		{
			for (int i = 0; i < dataObjects.Count; i++)
			{
				await ProcessAsync(dataObjects[i]);
			}
		}

		/// <summary>
		/// Range order applies only to simple hierarchies that have a range. In every other case
		/// objects go through in list order.
		/// </summary>
		public ValueTask ProcessAsync(ParameterGroup group, List<ReferenceDataObject> dataObjects, List<int> range)
		{
			if (group.HierarchyType == ParameterGroupHierarchyType.Simple && range != null)
			{
				return ProcessSimpleHierarchyAsync(group, dataObjects, range);
			}

			return ProcessAsync(dataObjects);
		}

		private async ValueTask ProcessSimpleHierarchyAsync(ParameterGroup group, List<ReferenceDataObject> dataObjects, List<int> range)
		{
			// ToDictionary throws if two objects share an id. Ids in the range with no matching
			// object are skipped, and objects whose ids are not in the range are never processed.
			// For example, range [5, 2] with objects 2, 5 and 7 processes 5 and then 2, and never
			// 7.
			Dictionary<int, ReferenceDataObject> objectsMap = dataObjects.ToDictionary(obj => ((PrimaryKey)obj.Key).Id);
			for (int i = 0; i < range.Count; i++)
			{
				if (objectsMap.TryGetValue(range[i], out ReferenceDataObject dataObject))
				{
					await ProcessAsync(dataObject);
				}
			}
		}

		public async ValueTask ProcessAsync(ExportGateway gateway, ParameterGroup group, TextDataWriter writer, List<ReferenceDataObject> dataObjects, List<int> range)
		{
			await ProcessAsync(group, dataObjects, range);

			// Sends output once more after the batch whenever the list was not empty, even if
			// every object was skipped as deleted.
			if (writer != null && dataObjects.Count > 0)
			{
				await gateway.OutputAsync(writer, false);
			}
		}
	}
}
