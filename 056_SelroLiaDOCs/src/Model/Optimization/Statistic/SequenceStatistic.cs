/*
 * Turns a list of numbers into summary figures and formats them as text columns.
 * SequenceStatisticCalculator collects values, and its GetStatistic computes count, sum, minimum,
 * maximum, mean, a median and a square-rooted spread into an immutable SequenceStatistic. Header
 * and ToString both draw from the private Get, so labels and values come out in the same order
 * with the same columns.
 */
using SelroLia.DOCs.Common;
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.Optimization.Statistic
{
    public class SequenceStatistic
    {
        public static readonly string Separator = " \\ ";

        public readonly double Average;
        public readonly double Minimum;
        public readonly double Maximum;
        public readonly double Median;
        public readonly double Variance;
        public readonly int ValuesCount;
        public readonly double Sum;
        public readonly bool UseCount;
        public readonly bool UseSum;

        public SequenceStatistic(double average, double minimum, double maximum, double median, double variance, int valuesCount, double sum, bool useCount, bool useSum)
        {
            Average = average;
            Minimum = minimum;
            Maximum = maximum;
            Median = median;
            Variance = variance;
            ValuesCount = valuesCount;
            Sum = sum;
            UseCount = useCount;
            UseSum = useSum;
        }

        public string Header
        {
            get
            {
                // Header is empty when there are no values. It is also empty when all values are
                // equal and counts are off, unless sums are on and there are at least two values.
                // ToString makes none of these checks.
                if (ValuesCount < 1)
                {
                    return string.Empty;
                }

                if (Math.Abs(Minimum - Maximum) < double.Epsilon && !UseCount)
                {
                    if (!UseSum || ValuesCount <= 1)
                    {
                        return string.Empty;
                    }
                }

                return Get("Count", "Sum", "Val", "Min", "Avg±Var", "~Med", "Max").Join(Separator);
            }
        }

        private IEnumerable<string> Get(string count, string sum, string val, string min, string avg, string med, string max)
        {
            if (UseCount)
            {
                yield return count;
            }

            if (UseSum && ValuesCount > 1)
            {
                yield return sum;
            }

            // When the minimum equals the maximum, the four range columns collapse into a single
            // Val column.
            if (Math.Abs(Minimum - Maximum) < double.Epsilon)
            {
                yield return val;
                yield break;
            }

            yield return min;
            yield return avg;
            yield return med;
            yield return max;
        }

        public override string ToString()
        {
            // The format keeps at most two decimals and follows the current culture. For values 2
            // and 4 with sums on and counts off, the header is "Sum \ Min \ Avg±Var \ ~Med \ Max"
            // and the text is "6 \ 2 \ 3±1 \ ~3 \ 4".
            string format = "0.##";
            return Get(ValuesCount.ToString(), Sum.ToString(format), Minimum.ToString(format), Minimum.ToString(format), Average.ToString(format) + "±" + Variance.ToString(format), "~" + Median.ToString(format), Maximum.ToString(format)).Join(Separator);
        }
    }

    public class SequenceStatisticCalculator
    {
        private readonly List<double> _values = new List<double>();

        public void Add(double value)
        {
            _values.Add(value);
        }

        public SequenceStatistic GetStatistic(bool useCount, bool useSum)
        {
            double min = _values.MinOrDefault(x => x);
            double max = _values.MaxOrDefault(x => x);
            double avg = _values.Count == 0 ? 0 : _values.Average();
            // The Median extension is used only with more than three values; with three or fewer,
            // the mean stands in. For example, values 1, 2 and 10 report 4.33 for both.
            double median = _values.Count > 3 ? _values.Median() : avg;
            double variance = _values.Count == 0 ? 0 : _values.Select(x => Math.Pow(x - avg, 2)).Average();
            // The value stored as Variance is the square root of the mean squared deviation, i.e.
            // the population standard deviation. Values 2 and 4 give sqrt(1) = 1.
            variance = Math.Sqrt(variance);
            double sum = _values.Sum();
            return new SequenceStatistic(avg, min, max, median, variance, _values.Count, sum, useCount, useSum);
        }
    }
}
