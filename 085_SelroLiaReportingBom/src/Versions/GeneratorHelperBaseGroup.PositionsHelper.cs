/*
 * Assigns position numbers to the rows of one BOM group and records each assignment in the report
 * generation context. Rows are first clustered into merged positions: rows that share a base
 * version chain get one number, while rows with a manual position or a parseable value in the
 * "-00" column get a cluster of their own. Rows are then walked in version order, and each cluster
 * takes its number from the first of its rows that is reached. Manual numbers are kept, and the
 * others come from the running auto position, which is returned so the caller can keep numbering.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.Reporting.Bom.Properties;
using SelroLia.DOCs.Reporting;
using static SelroLia.Reporting.Bom.DataSetBomGenerator;

namespace SelroLia.Reporting.Bom.Versions
{
	internal class BaseGroupPositionsHelper : PositionsHelper<BaseGroupGeneratorHelper>
	{
		public BaseGroupPositionsHelper(BaseGroupGeneratorHelper generatorHelper)
			: base(generatorHelper)
		{
		}

		/// <summary>
		/// Returns the last auto position used. Example: with currentAutoPosition 5 and 5 not in
		/// manualPositions, the first unpositioned cluster gets 5 and each later one gets
		/// GetNextPosition from the previous value.
		/// </summary>
		protected override int SetRowsPositions(
			IReportGenerationContext context,
			BomGroup bomGroup,
			IReadOnlyCollection<DataRow> dataRows,
			IReadOnlyCollection<int> manualPositions,
			int currentAutoPosition)
		{
			var mergedPositions = MergePositions(dataRows);
			// When the starting number is already taken manually, even the first auto-numbered row
			// must advance past it.
			var isFirstAutoPosition = manualPositions.Contains(currentAutoPosition);

			// Order matters: the first row reached in a cluster fixes the number shared by the
			// whole cluster.
			foreach (var row in SortByVersion(dataRows, bomGroup))
			{
				var rowId = (Guid)row["s_Guid"];

				var mergedPosition = mergedPositions.FirstOrDefault(x => x.MergedRows.Contains(rowId));
				if (mergedPosition == null)
				{
					continue;
				}

				ObjectPositionInfo positionInfo;
				// A sibling row already fixed this cluster's number, or the row was created with a
				// manual one.
				if (mergedPosition.Position.HasValue)
				{
					row["ab34ef56-6c68-4e23-a532-dead399b2f2e"] = mergedPosition.Position.Value;
					positionInfo = CreatePositionInfo(row, mergedPosition.Position.Value);
				}
				else
				{
					int newPosition;

					if (HasManualPosition(row))
					{
						newPosition = (int)row["ab34ef56-6c68-4e23-a532-dead399b2f2e"];
					}
					else
					{
						if (isFirstAutoPosition)
						{
							currentAutoPosition = GetNextPosition(currentAutoPosition, bomGroup.PositionStep, manualPositions);
						}

						newPosition = currentAutoPosition;
						// From here on, every auto-numbered row advances before taking its number.
						isFirstAutoPosition = true;
					}

					row["ab34ef56-6c68-4e23-a532-dead399b2f2e"] = newPosition;
					positionInfo = CreatePositionInfo(row, newPosition);
					// Stored on the cluster so its remaining rows reuse this number instead of
					// drawing a new one.
					mergedPosition.Position = newPosition;
				}

				context.ObjectPositions.Add(positionInfo);
				UpdateMergedObjectsPositions(row, positionInfo.Position, context);
			}

			return currentAutoPosition;
		}

		private static IReadOnlyCollection<DataRow> SortByVersion(IReadOnlyCollection<DataRow> dataRows, BomGroup bomGroup)
		{
			return dataRows
				.OrderBy(x => x, new VersionComparer(bomGroup))
				.ToList();
		}

		private static Guid GetBaseVersion(DataRow dataRow)
		{
			// A DBNull or non-Guid value yields Guid.Empty, which callers read as the row being
			// its own base.
			return dataRow[BaseGroupGeneratorHelper.BaseVersion] is Guid baseVersion ? baseVersion : Guid.Empty;
		}

		private static bool IsIncludedInBaseParentVersion(DataRow row)
		{
			// False when the column is missing, when the value is not a string or when it does not
			// parse as an int.
			var includeQuantityStr = row.Table.Columns.Contains("-00") ? row["-00"] as string : null;
			return includeQuantityStr != null && int.TryParse(includeQuantityStr, out _);
		}

		private static bool HasManualPosition(DataRow row)
		{
			// Needs both the flag column set and a non-null value in the position column.
			return (bool)row["205b60d4-747a-4b7e-8b90-b743692a9d5a"] && !(row["ab34ef56-6c68-4e23-a532-dead399b2f2e"] is DBNull);
		}

		private static IReadOnlyCollection<MergedPosition> MergePositions(IReadOnlyCollection<DataRow> dataRows)
		{
			var mergedPositions = new List<MergedPosition>();
			foreach (var row in dataRows)
			{
				var rowId = (Guid)row["s_Guid"];
				var baseVersionId = GetBaseVersion(row);
				var includeQuantity = IsIncludedInBaseParentVersion(row);
				var hasManualPosition = HasManualPosition(row);

				MergedPosition mergedPosition;

				// Such rows always start a new cluster, but a cluster without a manual position
				// can still be joined by later rows of the same base.
				if (includeQuantity || hasManualPosition)
				{
					mergedPositions.Add(new MergedPosition
					{
						RowId = rowId,
						BaseVersion = baseVersionId != default ? baseVersionId : rowId,
						MergedRows = new HashSet<Guid>() { rowId },
						HasManualPosition = hasManualPosition,
						Position = hasManualPosition ? (int?)row["ab34ef56-6c68-4e23-a532-dead399b2f2e"] : null
					});
					continue;
				}
				// A row with no base version looks for a cluster keyed by its own id, so a base
				// row processed after its versions joins their cluster.
				if (baseVersionId != default)
				{
					mergedPosition = mergedPositions
						.Where(x => !x.HasManualPosition)
						.FirstOrDefault(x => x.BaseVersion == baseVersionId);
				}
				else
				{
					mergedPosition = mergedPositions
						.Where(x => !x.HasManualPosition)
						.FirstOrDefault(x => x.BaseVersion == rowId);
				}

				if (mergedPosition == null)
				{
					mergedPosition = new MergedPosition
					{
						RowId = rowId,
						BaseVersion = baseVersionId != default ? baseVersionId : rowId,
						MergedRows = new HashSet<Guid>() { rowId }
					};
					mergedPositions.Add(mergedPosition);
				}
				else
				{
					mergedPosition.MergedRows.Add(rowId);
				}
			}
			return mergedPositions;
		}

		private class MergedPosition
		{
			public Guid RowId { get; set; }

			/// <summary>
			/// Either the base version id or, when there is none, the id of the row that created
			/// the cluster.
			/// </summary>
			public Guid? BaseVersion { get; set; }

			public HashSet<Guid> MergedRows { get; set; }

			public int? Position { get; set; }

			public bool HasManualPosition { get; set; }
		}

		private class VersionComparer : IComparer<DataRow>
		{
			private readonly BomGroup _bomGroup;

			public VersionComparer(BomGroup bomGroup)
			{
				_bomGroup = bomGroup;
			}

			/// <summary>
			/// Rows from different version chains fall back to the group's ordering. Within one
			/// chain, rows that pass IsIncludedInBaseParentVersion sort first, so they are numbered
			/// before the other rows of that chain.
			/// </summary>
			public int Compare(DataRow x, DataRow y)
			{
				var xVersion = GetBaseVersion(x);
				var yVersion = GetBaseVersion(y);

				Guid xVersionId = xVersion == Guid.Empty ? (Guid)x["s_Guid"] : xVersion;
				Guid yVersionId = yVersion == Guid.Empty ? (Guid)y["s_Guid"] : yVersion;

				if (xVersionId != yVersionId)
				{
					return _bomGroup.Compare(x, y);
				}

				var xInclude = IsIncludedInBaseParentVersion(x);
				var yInclude = IsIncludedInBaseParentVersion(y);

				if (xInclude && !yInclude)
				{
					return -1;
				}

				if (!xInclude && yInclude)
				{
					return 1;
				}

				return _bomGroup.Compare(x, y);
			}
		}
	}
}
