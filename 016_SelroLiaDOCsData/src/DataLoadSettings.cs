/*
 * Describes what to load and how. It holds the main parameter groups, per-link load parameters,
 * paging, search terms, sorting, deleted-object settings, allowed object states, owner and folder
 * filters, and a loading mode. Constructors set Offset 0, PageSize -1 and a Normal-only state
 * list, then sort the given parameter groups into the main list or into Links. GetAllGroups and
 * GetAllParameters collect ids from the main parameters, links, sorting and search terms into
 * distinct sequences. ToString renders a one-line summary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Описывает настроки загрузки данных.
	/// </summary>
	[DataContract]
	public class DataLoadSettings
	{
		public DataLoadSettings()
		{
			LoadParameters = new LoadParameters();
			Offset = 0;
			PageSize = -1;
			// States begins as a single-item list; AddState appends further states and skips any
			// already present.
			States = new List<ReferenceDataObject.States>(1) { ReferenceDataObject.States.Normal };
			LoadVersion = 0;
		}

		public DataLoadSettings(ParameterGroup group)
			: this()
		{
			if (group == null)
				throw new ArgumentNullException(nameof(group));

			// A table group adds its id to the main Groups. A link group gets its own
			// LoadParameters entry in Links keyed by GroupId, and an existing entry with that id
			// is reused. A group that is neither is ignored.
			if (group.IsTable)
			{
				LoadParameters.Groups.Add(group.Key.Id);
			}
			else if (group.IsLink)
			{
				// Links is created on the first link group, so it stays null when only table
				// groups are given.
				var link = (Links ?? (Links = new List<LoadParameters>())).FirstOrDefault(l => l.GroupId == group.Key.Id);
				if (link == null)
				{
					link = new LoadParameters()
					{
						GroupId = group.Key.Id,
					};

					Links.Add(link);
				}
			}
		}

		public DataLoadSettings(IEnumerable<ParameterGroup> groups)
			: this()
		{
			// Same sorting as the single-group constructor, but with no argument check; a null
			// sequence or element throws NullReferenceException.
			foreach (var group in groups)
			{
				if (group.IsTable)
				{
					LoadParameters.Groups.Add(group.Key.Id);
				}
				else if (group.IsLink)
				{
					var link = (Links ?? (Links = new List<LoadParameters>())).FirstOrDefault(l => l.GroupId == group.Key.Id);
					if (link == null)
					{
						link = new LoadParameters()
						{
							GroupId = group.Key.Id,
						};

						Links.Add(link);
					}
				}
			}
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual LoadParameters LoadParameters { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual List<LoadParameters> Links { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual int Offset { get; set; }

		/// <summary>
		/// The default -1 is not a default value for int, so it is serialized, while Offset 0 is
		/// omitted.
		/// </summary>
		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual int PageSize { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual TermGroup SearchTerms { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual Sorting Sorting { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual DeletedLoadSettings Deleted { get; set; }

		[DataMember(Order = 8, EmitDefaultValue = false)]
		public virtual List<ReferenceDataObject.States> States { get; set; }

		[DataMember(Order = 9, EmitDefaultValue = false)]
		public virtual List<int> Owners { get; set; }

		[DataMember(Order = 10, EmitDefaultValue = false)]
		public virtual List<int> CatalogFolders { get; set; }

		[DataMember(Order = 11, EmitDefaultValue = false)]
		public virtual bool LoadChildrenCount { get; set; }

		[DataMember(Order = 12, EmitDefaultValue = false)]
		public virtual bool SkipBinaryData { get; set; }

		/// <summary>
		/// Загружаемый режим заргрузки: загрузка объектов, загрузка только количества объектов, проверка существования объектов по ID.
		/// </summary>
		[DataMember(Order = 13, EmitDefaultValue = false)]
		public virtual LoadingMode LoadMode { get; set; }

		[DataMember(Order = 14, EmitDefaultValue = false)]
		public virtual int LoadVersion { get; set; }

		[DataMember(Order = 15, EmitDefaultValue = false)]
		public virtual Dictionary<int, TermGroup> AllSelectRevisionsTerms { get; set; }

		/// <summary>
		/// Neither this property nor LoadTreeMode is part of the data contract, so the tree mode is
		/// not serialized.
		/// </summary>
		public LoadTreeMode TreeMode { get; set; }

		/// <summary>
		/// Перечисляет все группы по которым будет идти загрузка.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<int> GetAllGroups()
		{
			// This first pass only sizes the list: main groups, plus one per link for its own id
			// and its groups, plus the sorting and search-term group counts; e.g. 2 main groups
			// and one link with 3 groups gives 2 + 1 + 3 = 6.
			var capacity = LoadParameters?.Groups.Count ?? 0;

			if (Links != null)
			{
				foreach (var link in Links)
				{
					++capacity;
					capacity += link.Groups.Count;
				}
			}

			IEnumerable<int> sortingGroups = null;
			if (Sorting != null && Sorting.Count > 0)
			{
				// This is a deferred query, so it is run once here for Count and again by
				// AddRange; sort fields with GroupId 0 are skipped.
				sortingGroups = Sorting.Where(sf => sf.GroupId != 0).Select(sf => sf.GroupId);
				capacity += sortingGroups.Count();
			}

			IEnumerable<int> termGroups = null;
			if (SearchTerms != null)
			{
				termGroups = SearchTerms.GetGroups();
				capacity += termGroups.Count();
			}

			var list = new List<int>(capacity);

			if (LoadParameters != null)
			{
				list.AddRange(LoadParameters.Groups);
			}

			if (Links != null)
			{
				foreach (var link in Links)
				{
					list.Add(link.GroupId);
					list.AddRange(link.Groups);
				}
			}

			if (sortingGroups != null)
				list.AddRange(sortingGroups);

			if (termGroups != null)
				list.AddRange(termGroups);

			// Repeats are removed, so the result can be shorter than the reserved capacity; e.g. a
			// link id that also appears in sorting is returned once.
			return list.Distinct();
		}

		/// <summary>
		/// Перечисляет все параметры которые будут загружены.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<int> GetAllParameters()
		{
			// Main and link parameters contribute only positive ids. Sorting adds the parameters
			// of non-system fields with a nonzero group. Search terms add all of theirs without
			// filtering.
			var list = LoadParameters != null
				? new List<int>(LoadParameters.Parameters.Where(id => id > 0))
				: new List<int>();

			// параметры связей
			if (Links != null)
			{
				foreach (var link in Links)
				{
					list.AddRange(link.Parameters.Where(id => id > 0));
				}
			}

			if (Sorting != null && Sorting.Count > 0)
			{
				list.AddRange(Sorting.Where(sf => (!sf.IsSystem && sf.GroupId != 0)).Select(sf => sf.ParameterId));
			}

			if (SearchTerms != null)
			{
				list.AddRange(SearchTerms.GetParameters());
			}
			return list.Distinct();
		}

		/// <summary>
		/// Возвращает загрузочные параметры связи.
		/// </summary>
		/// <param name="linkId">ИД связи.</param>
		/// <returns>Загрузочные параметры связи или NULL, если связь не найдена.</returns>
		public LoadParameters GetLinkParameters(int linkId) => Links?.FirstOrDefault(l => l.GroupId == linkId);

		public void AddState(ReferenceDataObject.States state)
		{
			// The list is created on demand because deserialization can leave it null when it was
			// empty.
			if (States == null)
				States = new List<ReferenceDataObject.States>();
			if (States.Contains(state) == false)
				States.Add(state);
		}

		public override string ToString()
		{
			var sb = new StringBuilder(128);
			sb.Append('{');

			sb.Append("PageSize: " + PageSize);
			sb.Append("| Offset: " + Offset);
			// This is added even when Deleted is null, which renders as nothing after the label.
			sb.Append("| Deleted: " + Deleted);

			if (LoadVersion != 0)
			{
				sb.Append("| Load version: " + LoadVersion);
			}

			if (LoadParameters != null)
			{
				if (LoadParameters.GroupId > 0)
				{
					sb.Append("| MainGroupId: " + LoadParameters.GroupId);
				}

				if (LoadParameters.Parameters != null)
				{
					// An empty parameter list is marked in the text rather than shown as a bare 0.
					var cntStr = LoadParameters.Parameters.Count > 0 ? LoadParameters.Parameters.Count.ToString() : "0 (ATTENTION)";
					sb.Append("| Parameters count: " + cntStr);
				}
			}

			if (!Links.IsNullOrEmpty())
			{
				var linkIds = string.Join(", ", Links.Select(l => l.GroupId));
				sb.Append("| Links: " + linkIds);
			}

			if (States != null && States.Count > 0)
			{
				sb.Append("| States: " + string.Join(", ", States));
			}

			if (SearchTerms != null)
			{
				sb.Append("| SearchTerms: " + SearchTerms);
			}

			if (Sorting != null && Sorting.Count > 0)
			{
				sb.Append("| Sorting: " + Sorting);
			}

			sb.Append('}');
			return sb.ToString();
		}

        [DataContract]
		public enum LoadingMode
		{
			/// <summary>
			/// Загрузка объектов.
			/// </summary>
			[EnumMember]
			Select = 0,

			/// <summary>
			/// Загрузка только количества объектов.
			/// </summary>
			[EnumMember]
			CountOnly = 1,

			/// <summary>
			/// Проверка существования объектов по ID объектов.
			/// </summary>
			[EnumMember]
			CheckExistence = 2,
			[EnumMember]
			TopRecordsOnly = 3,
			[EnumMember]
			DistinctRecordsOnly = 4,
		}

		public enum LoadTreeMode
		{
			Default = 0,
			Force = 1,
			IncludeParents = 2
		}
	}
}
