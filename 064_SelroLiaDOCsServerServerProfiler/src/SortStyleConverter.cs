/*
 * Binding converter that maps a SortByStyle value to a text Style, so a column matching the
 * current sort shows demibold text. Each shared instance is tied to one sort key through SortBy.
 * Each takes its Styles from Application.Current.Resources when the class is first used, so those
 * resources must already be loaded by then.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using SelroLia.DOCs.ServerProfiler.Common.Contracts;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
    public class SortStyleConverter : IValueConverter
    {
        /// <summary>
        /// For a reads column: a Reads value gives the demibold reads style, and every other value
        /// gives reads_TextStyle.
        /// </summary>
        public static SortStyleConverter InstanceReads { get; } = new SortStyleConverter
        {
            SortBy = SortByStyle.Reads,
            Default = (Style)Application.Current.Resources["reads_TextStyle"],
            TableName = (Style)Application.Current.Resources["reads_TextStyle"],
            Writes = (Style)Application.Current.Resources["writes_TextStyle"],
            Reads = (Style)Application.Current.Resources["reads_DemiBoldTextStyle"],
            WritesReads = (Style)Application.Current.Resources["writes_TextStyle"],
            ReadsWrites = (Style)Application.Current.Resources["reads_DemiBoldTextStyle"],
        };

        /// <summary>
        /// Mirror of InstanceReads for a writes column, with demibold writes text when the value is
        /// Writes.
        /// </summary>
        public static SortStyleConverter InstanceWrites { get; } = new SortStyleConverter
        {
            SortBy = SortByStyle.Writes,
            Default = (Style)Application.Current.Resources["writes_TextStyle"],
            TableName = (Style)Application.Current.Resources["writes_TextStyle"],
            Writes = (Style)Application.Current.Resources["writes_DemiBoldTextStyle"],
            Reads = (Style)Application.Current.Resources["reads_TextStyle"],
            WritesReads = (Style)Application.Current.Resources["writes_DemiBoldTextStyle"],
            ReadsWrites = (Style)Application.Current.Resources["reads_TextStyle"],
        };

        public SortByStyle SortBy { get; set; }
        public Style Default { get; set; }
        public Style TableName { get; set; }
        public Style Reads { get; set; }
        public Style Writes { get; set; }
        public Style ReadsWrites { get; set; }
        public Style WritesReads { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed SortByStyle; anything else makes the cast throw
            // InvalidCastException.
            SortByStyle sortByStyle = (SortByStyle)value;
            // Any value other than this instance's SortBy yields Default: InstanceReads given
            // Writes returns reads_TextStyle, and given Reads returns reads_DemiBoldTextStyle. For
            // the two shared instances, only the case equal to SortBy is ever reached, and the
            // other cases serve instances configured differently.
            if (sortByStyle != SortBy)
            {
                return Default;
            }

            switch (sortByStyle)
            {
                case SortByStyle.Reads:
                    return Reads;
                case SortByStyle.ReadsWrites:
                    return ReadsWrites;
                case SortByStyle.Writes:
                    return Writes;
                case SortByStyle.WritesReads:
                    return WritesReads;
                default:
                    return TableName;
            }
        }

        /// <summary>
        /// One-way converter; nothing is converted back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
