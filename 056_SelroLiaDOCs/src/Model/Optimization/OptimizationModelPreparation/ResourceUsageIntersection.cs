/*
 * Pairs a DateTimeInterval with an integer UnionParts count; both properties can still be set
 * after construction.
 */
#nullable enable

using SelroLia.DOCs.Common.DataStructures.Intervals;

namespace SelroLia.DOCs.Model.Optimization.OptimizationModelPreparation
{
	internal class ResourceUsageIntersection
	{
		public ResourceUsageIntersection(DateTimeInterval intersection, int unionParts)
		{
			Intersection = intersection;
			UnionParts = unionParts;
		}

		public DateTimeInterval Intersection { get; set; }
		public int UnionParts { get; set; }
	}
}
