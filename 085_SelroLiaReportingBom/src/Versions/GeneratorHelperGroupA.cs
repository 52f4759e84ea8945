/*
 * Version helper for group form A. Besides the base class's constant data group, it builds a
 * variable data group and one VersionGroup per version, all sharing the same base version, version
 * list and per-object quantities. Group row tags gain the litera tag and, when set, the
 * GroupBomTag property.
 */
using System.Collections.Generic;
using System.Data;
using SelroLia.DOCs.Reporting;
using SelroLia.Reporting.Bom.Properties;
using SelroLia.Reporting.Distributions.Bom;
using Texts = SelroLia.Reporting.Bom.Resources.Texts;

namespace SelroLia.Reporting.Bom.Versions
{
	public class GeneratorHelperGroupA : BaseGroupGeneratorHelper
	{
		public const string LiteraTag = "VersionLitera";

		public VersionGroup VariableDataGroup { get; private set; }
		public List<VersionGroup> VariableDataVersionGroups { get; private set; }

		public GeneratorHelperGroupA(DataSetBomGenerator generator) : base(generator)
		{
			VariableDataVersionGroups = new List<VersionGroup>();
		}

		protected override void CreateSchema(DataTable masterTable, IReportGenerationContext context)
		{
			base.CreateSchema(masterTable, context);
		}

		public override List<TagColumn> GetGroupTags(DataRow groupRow)
		{
			List<TagColumn> tags = base.GetGroupTags(groupRow);
			tags.Add(new TagColumn(LiteraTag, LiteraTag));
			if (!string.IsNullOrEmpty(Properties.GroupBomTag))
			{
				tags.Add(new TagColumn(Properties.GroupBomTag, Properties.GroupBomTag));
			}

			return tags;
		}

		protected override void CreateVersionGroups(
			DataTable masterTable,
			VersionDesignation baseVersion,
			SortedDictionary<VersionKey, VersionInfo> objectVersions)
		{
			base.CreateVersionGroups(masterTable, baseVersion, objectVersions);

			VariableDataGroup = new VersionGroup(this)
			{
				Name = Texts.VersionVariableDataGroup,
				BaseVersion = baseVersion,
				Versions = _versions,
				ObjectVersions = objectVersions,
				FormB = false
			};

			// Cleared first so a repeated grouping run replaces the per-version groups instead of
			// appending to them.
			VariableDataVersionGroups.Clear();
			// One group per sorted version, named by its full designation and carrying its litera,
			// so the list follows the order of _versions.
			foreach (VersionDesignation version in _versions)
			{
				VariableDataVersionGroups.Add(new VersionGroup(this)
				{
					Name = version.FullDesignation,
					Litera = version.Litera,
					BaseVersion = baseVersion,
					Versions = _versions,
					ObjectVersions = objectVersions,
					FormB = false
				});
			}
		}
	}
}
