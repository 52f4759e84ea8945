/*
 * Holds the client-side choices for exporting one parameter group: which of its one-to-one
 * parameters and which of its links go into the exchange, plus flags for signatures, load
 * direction and object changes. Parameter choices are kept as ids and checked against the
 * one-to-one parameters of GetOwnerGroup(), and system parameters are refused. Each chosen link is
 * stored as a LinkExportSettings, which is itself an ExportSettings, so the choices form a tree.
 * FillServerSettings walks that tree and builds one ExportDataSettings per level for the server.
 * Special link slots are stored in the same dictionary under fixed keys from int.MaxValue down to
 * int.MaxValue - 3, and each can only be reached when the master group passes its own guard.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Structure;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

namespace SelroLia.DOCs.Model.DataExchange.Settings
{
	public abstract class ExportSettings
	{
		/// <summary>
		/// Field keys of the files reference. For a Files master group that exports only chosen
		/// parameters, CreateParameterSettings always adds these fields. Keys that are not found
		/// among the group's one-to-one parameters are skipped.
		/// </summary>
		private static readonly Guid[] _filesRequiredParameters = new[]
		{
			FileReferenceObject.FieldKeys.FileServerId,
			FileReferenceObject.FieldKeys.Name,
			FileReferenceObject.FieldKeys.Path,
			FileReferenceObject.FieldKeys.Size
		};

		/// <summary>
		/// Ids of the chosen one-to-one parameters. When this set is empty and IncludeAllParameters
		/// is true, the server is told to send every parameter.
		/// </summary>
		private readonly HashSet<int> _parameters = new HashSet<int>();
		/// <summary>
		/// Created on first use, so null simply means there are no links. Keys are link group ids,
		/// except for the special slots stored at int.MaxValue through int.MaxValue - 3.
		/// </summary>
		private Dictionary<int, LinkExportSettings> _links;

		/// <summary>
		/// masterGroup is not null-checked. ToString and the parameter lookups dereference it,
		/// while FillServerSettings and the slot guards allow null.
		/// </summary>
		internal ExportSettings(ParameterGroup masterGroup)
		{
			MasterGroup = masterGroup;
		}

		/// <summary>
		/// LinkExportSettings overrides this to use the connection of its link group.
		/// </summary>
		public virtual ServerConnection Connection => MasterGroup.Connection;

		public ParameterGroup MasterGroup { get; }

		public bool IncludeSignatures { get; set; } = true;

		public bool DontChangeObjects { get; set; }

		public ExportSettingsLoadDirection LoadDirection { get; set; }

		#region Методы

		public void AddLoadDirection(ExportSettingsLoadDirection loadDirection)
		{
			// Sets the given bits and keeps the others, so adding a flag that is already set
			// changes nothing.
			LoadDirection |= loadDirection;
		}

		public void RemoveLoadDirection(ExportSettingsLoadDirection loadDirection)
		{
			// Clears only the given bits; the other flags stay as they were.
			LoadDirection = LoadDirection & ~loadDirection;
		}

		public override string ToString()
		{
			return MasterGroup.Name;
		}

		#endregion

		#region Параметры

		/// <summary>
		/// This group is used to check parameters and to resolve links. LinkExportSettings returns
		/// the link group itself when it is a hierarchy table.
		/// </summary>
		protected virtual ParameterGroup GetOwnerGroup() => MasterGroup;

		public IReadOnlyCollection<int> Parameters => _parameters;

		public bool HasParameters => _parameters.Count > 0;

		public bool IncludeAllParameters { get; set; } = true;

		/// <summary>
		/// Returns false in three cases: the id is not a one-to-one parameter of the owner group,
		/// the parameter is a system one, or the id is already in the set.
		/// </summary>
		public bool AddParameter(int parameterId)
		{
			ParameterInfo parameter = GetOwnerGroup().OneToOneParameters.Find(parameterId);

			return parameter != null && !parameter.IsSystem && _parameters.Add(parameterId);
		}

		public void AddParameters(params int[] parameterIds)
		{
			foreach (int parameterId in parameterIds)
			{
				AddParameter(parameterId);
			}
		}

		public void AddParameters(IEnumerable<int> parameterIds)
		{
			if (parameterIds == null) return;

			foreach (int parameterId in parameterIds)
			{
				AddParameter(parameterId);
			}
		}

		/// <summary>
		/// The Guid is turned into the parameter's id, so the set holds only ids whichever overload
		/// adds them.
		/// </summary>
		public bool AddParameter(Guid parameterGuid)
		{
			ParameterInfo parameter = GetOwnerGroup().OneToOneParameters.Find(parameterGuid);

			return parameter != null && !parameter.IsSystem && _parameters.Add(parameter.Id);
		}

		public void AddParameter(params Guid[] parameterGuids)
		{
			foreach (Guid parameterGuid in parameterGuids)
			{
				AddParameter(parameterGuid);
			}
		}

		public void AddParameter(IEnumerable<Guid> parameterGuids)
		{
			if (parameterGuids == null) return;

			foreach (Guid parameterGuid in parameterGuids)
			{
				AddParameter(parameterGuid);
			}
		}

		/// <summary>
		/// Unlike the id and Guid overloads, the parameter is checked with Contains on the owner's
		/// collection rather than found by key.
		/// </summary>
		public bool Add(ParameterInfo parameter)
		{
			return GetOwnerGroup().OneToOneParameters.Contains(parameter) && !parameter.IsSystem && _parameters.Add(parameter.Id);
		}

		public void Add(params ParameterInfo[] parameters)
		{
			foreach (var parameter in parameters)
			{
				Add(parameter);
			}
		}

		public void Add(IEnumerable<ParameterInfo> parameters)
		{
			if (parameters == null) return;

			foreach (var parameter in parameters)
			{
				Add(parameter);
			}
		}

		/// <summary>
		/// Checks the stored set only, with no lookup in the owner group.
		/// </summary>
		public bool ContainsParameter(int parameterId)
		{
			return _parameters.Contains(parameterId);
		}

		/// <summary>
		/// Returns false when the Guid does not resolve in the owner group, even if a matching id
		/// was stored.
		/// </summary>
		public bool ContainsParameter(Guid parameterGuid)
		{
			ParameterInfo parameter = GetOwnerGroup().OneToOneParameters.Find(parameterGuid);

			return parameter != null && _parameters.Contains(parameter.Id);
		}

		public bool Contains(ParameterInfo parameter)
		{
			return parameter != null && _parameters.Contains(parameter.Id);
		}

		public bool RemoveParameter(int parameterId)
		{
			return _parameters.Remove(parameterId);
		}

		public bool RemoveParameter(Guid parameterGuid)
		{
			ParameterInfo parameter = GetOwnerGroup().OneToOneParameters.Find(parameterGuid);

			return parameter != null && _parameters.Remove(parameter.Id);
		}

		public bool Remove(ParameterInfo parameter)
		{
			return parameter != null && _parameters.Remove(parameter.Id);
		}

		#endregion

		#region Связи

		/// <summary>
		/// When no dictionary exists yet, an empty array is returned, so callers can always
		/// enumerate the result.
		/// </summary>
		public IReadOnlyCollection<LinkExportSettings> Links => (IReadOnlyCollection<LinkExportSettings>)_links?.Values ?? Array.Empty<LinkExportSettings>();

		/// <summary>
		/// With a null dictionary, the lifted comparison null &gt; 0 is false.
		/// </summary>
		public bool HasLinks => _links?.Count > 0;

		public bool IncludeAllLinks { get; set; } = true;

		public LinkExportSettings GetLink(int linkId)
		{
			return _links != null && _links.TryGetValue(linkId, out LinkExportSettings value) ? value : null;
		}

		/// <summary>
		/// Returns null when FindLink rejects the Guid, even if an entry is stored under that
		/// group's id.
		/// </summary>
		public LinkExportSettings GetLink(Guid linkGuid)
		{
			ParameterGroup link = FindLink(linkGuid);

			return link != null ? GetLink(link.Id) : null;
		}

		public bool ContainsLink(ParameterGroup link)
		{
			return link != null && ContainsLink(link.Id);
		}

		public bool ContainsLink(int linkId)
		{
			return _links != null && _links.ContainsKey(linkId);
		}

		public bool ContainsLink(Guid linkGuid)
		{
			ParameterGroup link = FindLink(linkGuid);

			return link != null && ContainsLink(link.Id);
		}

		public LinkExportSettings GetLink(ParameterGroup link)
		{
			return link != null ? GetLink(link.Id) : null;
		}

		/// <summary>
		/// Accepts a relation of the owner group only if it is a link group or a one-to-many table.
		/// Otherwise it falls back to the master group's hierarchy group when the ids match. For
		/// example, a found relation that is neither kind is dropped, and if HierarchyGroup.Id
		/// equals linkId, the hierarchy group is returned instead.
		/// </summary>
		protected virtual ParameterGroup FindLink(int linkId)
		{
			ParameterGroup link = GetOwnerGroup().GetRelations().Find(linkId);

			if (link != null && !link.IsLinkGroup && !link.IsTableOneToMany)
			{
				link = null;
			}

			// The hierarchy group is returned here directly and never goes through
			// IsCorruptedLink.
			if (link == null && MasterGroup.HierarchyGroup?.Id == linkId)
			{
				return MasterGroup.HierarchyGroup;
			}

			return IsCorruptedLink(link) ? null : link;
		}

		/// <summary>
		/// Follows the same rules as the id overload, but matches by Guid.
		/// </summary>
		protected virtual ParameterGroup FindLink(Guid linkGuid)
		{
			ParameterGroup link = GetOwnerGroup().GetRelations().Find(linkGuid);

			if (link != null && !link.IsLinkGroup && !link.IsTableOneToMany)
			{
				link = null;
			}

			if (link == null && MasterGroup.HierarchyGroup?.Guid == linkGuid)
			{
				return MasterGroup.HierarchyGroup;
			}

			return IsCorruptedLink(link) ? null : link;
		}

		/// <summary>
		/// Null counts as corrupted, so FindLink returns null for it. A link group that is not an
		/// any-reference link and has no slave group is also rejected, because LinkExportSettings
		/// would use that SlaveGroup as its master group.
		/// </summary>
		private static bool IsCorruptedLink(ParameterGroup link)
		{
			return link == null || (link.IsLinkGroup && !link.IsAnyReferenceLink && link.SlaveGroup == null);
		}

		/// <summary>
		/// Returns null when the link does not resolve, and returns the existing settings when the
		/// link is already present.
		/// </summary>
		public LinkExportSettings AddLink(int linkId)
		{
			return AddLinkCore(FindLink(linkId));
		}

		public LinkExportSettings AddLink(Guid linkGuid)
		{
			return AddLinkCore(FindLink(linkGuid));
		}

		/// <summary>
		/// The given group is resolved again by id through FindLink, so a group that is not a valid
		/// relation of the owner gives null instead of being added.
		/// </summary>
		public LinkExportSettings AddLink(ParameterGroup link)
		{
			if (link == null) throw new ArgumentNullException(nameof(link));

			return AddLinkCore(FindLink(link.Id));
		}

		/// <summary>
		/// Adds entries with the same key, overwriting existing ones. The LinkExportSettings
		/// objects are shared, not cloned, so their Owner still points at sourceSettings.
		/// </summary>
		public void CopyLinks(ExportSettings sourceSettings)
		{
			if (sourceSettings == null) throw new ArgumentNullException(nameof(sourceSettings));

			if (sourceSettings.MasterGroup != MasterGroup)
			{
				throw new InvalidOperationException(MasterGroup?.ToString());
			}

			if (sourceSettings._links == null)
				return;

			foreach (KeyValuePair<int, LinkExportSettings> sourceLink in sourceSettings._links)
			{
				(_links ?? (_links = new Dictionary<int, LinkExportSettings>()))[sourceLink.Key] = sourceLink.Value;
			}
		}

		/// <summary>
		/// Calling it twice with the same link returns the same instance, so settings already set
		/// on a link are kept.
		/// </summary>
		private LinkExportSettings AddLinkCore(ParameterGroup link)
		{
			if (link == null) return null;

			LinkExportSettings linkSettings = GetLink(link.Id);

			if (linkSettings == null)
			{
				linkSettings = CreateLinkExportSettings(link);

				(_links ?? (_links = new Dictionary<int, LinkExportSettings>()))[link.Id] = linkSettings;
			}

			return linkSettings;
		}

		/// <summary>
		/// Any-reference links get AnyLinkExportSettings; every other link gets a plain
		/// LinkExportSettings.
		/// </summary>
		private LinkExportSettings CreateLinkExportSettings(ParameterGroup link)
		{
			if (link.IsAnyReferenceLink)
			{
				return new AnyLinkExportSettings(this, link);
			}

			return new LinkExportSettings(this, link);
		}

		/// <summary>
		/// Only allowed when the master group's reference group is Nomenclature; it throws
		/// otherwise, including when the master group is null. This slot uses the key int.MaxValue.
		/// </summary>
		public StructureTypesExportSettings GetStructureTypes()
		{
			if (MasterGroup?.ReferenceGroup.Guid != SystemParameterGroups.Nomenclature)
				throw new InvalidOperationException();

			return _links != null && _links.TryGetValue(int.MaxValue, out LinkExportSettings value) ? (StructureTypesExportSettings)value : null;
		}

		/// <summary>
		/// Creates the slot on the first call; later calls return the same instance.
		/// </summary>
		public StructureTypesExportSettings AddStructureTypes()
		{
			if (MasterGroup?.ReferenceGroup.Guid != SystemParameterGroups.Nomenclature)
				throw new InvalidOperationException();

			if (_links == null) _links = new Dictionary<int, LinkExportSettings>();

			if (!_links.TryGetValue(int.MaxValue, out LinkExportSettings link))
			{
				_links.Add(int.MaxValue, link = new StructureTypesExportSettings(this));
			}

			return (StructureTypesExportSettings)link;
		}

		/// <summary>
		/// This slot uses the key int.MaxValue - 1 and requires a master group that supports
		/// applicability.
		/// </summary>
		public ProductsApplilcabilityExportSettings GetProductsApplilcability()
		{
			if (MasterGroup == null || !MasterGroup.SupportsApplicability)
				throw new InvalidOperationException();

			return _links != null && _links.TryGetValue(int.MaxValue - 1, out LinkExportSettings value) ? (ProductsApplilcabilityExportSettings)value : null;
		}

		public ProductsApplilcabilityExportSettings AddProductsApplilcability()
		{
			if (MasterGroup == null || !MasterGroup.SupportsApplicability)
				throw new InvalidOperationException();

			if (_links == null) _links = new Dictionary<int, LinkExportSettings>();

			if (!_links.TryGetValue(int.MaxValue - 1, out LinkExportSettings link))
			{
				_links.Add(int.MaxValue - 1, link = new ProductsApplilcabilityExportSettings(this));
			}

			return (ProductsApplilcabilityExportSettings)link;
		}

		/// <summary>
		/// This slot uses the key int.MaxValue - 2 and is only allowed for the
		/// ApplicabilityInProducts group.
		/// </summary>
		public StartProductExportSettings GetStartProduct()
		{
			if (MasterGroup?.Guid != SystemParameterGroups.ApplicabilityInProducts)
				throw new InvalidOperationException();

			return _links != null && _links.TryGetValue(int.MaxValue - 2, out LinkExportSettings value) ? (StartProductExportSettings)value : null;
		}

		public StartProductExportSettings AddStartProduct()
		{
			if (MasterGroup?.Guid != SystemParameterGroups.ApplicabilityInProducts)
				throw new InvalidOperationException();

			if (_links == null) _links = new Dictionary<int, LinkExportSettings>();

			if (!_links.TryGetValue(int.MaxValue - 2, out LinkExportSettings link))
			{
				_links.Add(int.MaxValue - 2, link = new StartProductExportSettings(this));
			}

			return (StartProductExportSettings)link;
		}

		/// <summary>
		/// This slot uses the key int.MaxValue - 3, with the same guard as the start-product slot.
		/// </summary>
		public EndProductExportSettings GetEndProduct()
		{
			if (MasterGroup?.Guid != SystemParameterGroups.ApplicabilityInProducts)
				throw new InvalidOperationException();

			return _links != null && _links.TryGetValue(int.MaxValue - 3, out LinkExportSettings value) ? (EndProductExportSettings)value : null;
		}

		public EndProductExportSettings AddEndProduct()
		{
			if (MasterGroup?.Guid != SystemParameterGroups.ApplicabilityInProducts)
				throw new InvalidOperationException();

			if (_links == null) _links = new Dictionary<int, LinkExportSettings>();

			if (!_links.TryGetValue(int.MaxValue - 3, out LinkExportSettings link))
			{
				_links.Add(int.MaxValue - 3, link = new EndProductExportSettings(this));
			}

			return (EndProductExportSettings)link;
		}

		/// <summary>
		/// Fills the settings for this level, then adds one child ExportDataSettings per link and
		/// recurses through link.FillServerSettings. When the master group is null, ReferenceId is
		/// left unchanged.
		/// </summary>
		internal void FillServerSettings(ExportDataSettings settings)
		{
			if (MasterGroup != null)
			{
				settings.ReferenceId = MasterGroup.Id;
			}

			// Include-all is sent only when no parameters were chosen. For example,
			// IncludeAllParameters true with two chosen ids sends false together with those two
			// ids.
			settings.IncludeAllParameters = _parameters.Count == 0 && IncludeAllParameters;
			// Must run after the line above, because CreateParameterSettings reads
			// settings.IncludeAllParameters.
			settings.Parameters = CreateParameterSettings(settings);

			settings.IncludeSignatures = IncludeSignatures;
			// The two enums are converted by their numeric values.
			settings.LoadDirection = (SelroLia.DOCs.Data.ExportSettingsLoadDirection)LoadDirection;
			settings.DontChangeObjects = DontChangeObjects;

			IReadOnlyCollection<LinkExportSettings> links = Links;

			// Include-all for links is switched off whenever any link's master group is a
			// reference that is also a hierarchy table, even if IncludeAllLinks is true.
			settings.IncludeAllLinks = IncludeAllLinks && (links.Count == 0 || !links.Any(l => l.MasterGroup != null && l.MasterGroup.IsReference && l.MasterGroup.IsHierarchyTable));

			// With no links, settings.Links is left unset.
			if (links.Count == 0) return;

			var serverLinks = new List<ExportDataSettings>(links.Count);

			settings.Links = serverLinks;

			foreach (LinkExportSettings link in links)
			{
				// LinkId is the link group's id, not the dictionary key, so the special slots send
				// the id of their reference group.
				var serverLink = new ExportDataSettings
				{
					LinkId = link.LinkGroup.Id,
					LinkType = GetLinkType(link)
				};

				link.FillServerSettings(serverLink);

				serverLinks.Add(serverLink);
			}
		}

		/// <summary>
		/// Usually returns the internal set itself, so the server settings share it with this
		/// object. A copy is made only for the Files group, so that the required file fields can be
		/// added without changing _parameters.
		/// </summary>
		internal HashSet<int> CreateParameterSettings(ExportDataSettings settings)
		{
			if (settings.IncludeAllParameters)
				return _parameters;

			// Проект @388 - Обмен данными: поддержать создание и обмен разделами ЭСИ - Файлы

			if (MasterGroup?.Guid == SystemParameterGroups.Files)
			{
				var parameterIds = new HashSet<int>(_parameters);

				parameterIds.AddRange(
						_filesRequiredParameters
							.Select(MasterGroup.OneToOneParameters.Find)
							.Where(p => p != null)
							.Select(p => p.Id)
					);

				return parameterIds;
			}

			return _parameters;
		}

		/// <summary>
		/// The special slot types are checked before the hierarchy test, so they never fall through
		/// to HierarchyGroup or Link.
		/// </summary>
		private static ExportDataLinkType GetLinkType(LinkExportSettings settings)
		{
			if (settings is StructureTypesExportSettings) return ExportDataLinkType.StructureTypes;
			if (settings is ProductsApplilcabilityExportSettings) return ExportDataLinkType.ProductsApplilcability;
			if (settings is StartProductExportSettings) return ExportDataLinkType.StartProduct;
			if (settings is EndProductExportSettings) return ExportDataLinkType.EndProduct;

			// Any other link is classified by its group: a hierarchy table gives HierarchyGroup,
			// and everything else gives Link.
			return settings.LinkGroup.IsHierarchyTable ? ExportDataLinkType.HierarchyGroup : ExportDataLinkType.Link;
		}

		#endregion
	}
}
