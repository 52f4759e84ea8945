/*
 * Estimates how many iterations a search will need in total, using samples of how the decision
 * tree grows. AddPoint records a sample at every statisticStep-th iteration: the ratio of tree
 * nodes to iterations times works. GetTotalIterationPrediction passes each ratio through a fixed
 * curve to get a fraction, divides that sample's iteration count by the fraction, and returns the
 * median of the results. Samples build up in one list that is never cleared, so each prediction
 * uses every sample since construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Optimization.Model.DecisionTree;

namespace SelroLia.DOCs.Model.Optimization.Statistic
{
	internal class IterationStaticticCalculator
	{
		private readonly int _totalWorksCount;
		private readonly int _statisticStep;
		private readonly Model _model = new Model();

		private readonly List<StatItem> _statItems = new List<StatItem>();

		public IterationStaticticCalculator(int totalWorksCount, int statisticStep)
		{
			_totalWorksCount = totalWorksCount;
			_statisticStep = statisticStep;
		}

		public void AddPoint(DecisionSearchTreeNodeStorage tree, int totalIterationCount)
		{
			// Only iteration counts divisible by the step are sampled, so statisticStep must be
			// non-zero. With a step of 50, iterations 50, 100 and 150 are recorded and 75 is
			// skipped.
			if (totalIterationCount % _statisticStep != 0)
			{
				return;
			}

			// k is nodes per iteration per work. For example, 500 nodes after 100 iterations with
			// 10 works gives 500 / 1000 = 0.5.
			double k = (double)tree.Count / (totalIterationCount * _totalWorksCount);
			_statItems.Add(new StatItem(totalIterationCount, k));
		}

		public int GetTotalIterationPrediction()
		{
			var modelValues = _statItems.Select(x => new
			{
				x.IterationCount,
				Percent = _model.GetModelPercentPrediction(x.K)
			}).ToArray();

			// Samples whose predicted fraction lies in the closed range 0.1 to 0.2 are preferred;
			// if none do, every sample is used.
			var optimalVariants = modelValues.Where(x => _model.IsOptimalRegion(x.Percent)).ToArray();
			if (optimalVariants.Length == 0)
			{
				optimalVariants = modelValues;
			}

			// Each sample's iteration count divided by its predicted fraction gives an estimated
			// total, e.g. 200 / 0.16 = 1250. Estimates that are not greater than zero are dropped,
			// and if none remain the prediction is 0.
			var iterationCount = optimalVariants.Select(x => (double)x.IterationCount / x.Percent).Where(x => x > 0).ToArray();
			if (iterationCount.Length == 0)
			{
				return 0;
			}

			return (int)iterationCount.Median();
		}

		private struct StatItem
		{
			public readonly int IterationCount;
			public readonly double K;

			public StatItem(int iterationCount, double k)
			{
				IterationCount = iterationCount;
				K = k;
			}

			public override string ToString()
			{
				return string.Format("{0} => {1:F3}", IterationCount, K);
			}
		}

		private class Model
		{
			public readonly double A1 = -0.000857249692760724;
			public readonly double A2 = 11.7727550048588;
			public readonly double A3 = -1.5531347019348;
			public readonly double A4 = -6.05326592592027;
			public readonly double A5 = 0.166622604499098;
			public readonly double A6 = -17.8304256442188;

			/// <summary>
			/// Evaluates A1 + A2 * exp(A3 + A4 * k) + A5 / (A6 + k) with the fixed coefficients
			/// above.
			/// </summary>
			public double GetModelPercentPrediction(double k)
			{
				return A1 + A2 * Math.Exp(A3 + A4 * k) + A5 / (A6 + k);
			}

			public bool IsOptimalRegion(double prediction)
			{
				return prediction >= 0.1 && prediction <= 0.2;
			}
		}
	}
}
