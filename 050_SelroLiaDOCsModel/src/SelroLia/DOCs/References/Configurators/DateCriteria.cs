/*
 * Criterion whose value is either a date or the TodayText resource string. The value is stored as
 * a string and copied to and from ConfigurationSettings.Date and ApplyDate.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.References.Configurators
{
    public class DateCriteria : SystemCriteria
    {
        internal DateCriteria(ConfigurationCriteriasReference reference) : base(reference)
        {
        }

        /// <summary>
        /// Returns a DateTime for parseable text, the TodayText string itself when the text equals
        /// it, and null otherwise, including for an empty string.
        /// </summary>
        internal override object DeserializeValue(string valueString)
        {
            if (DateTime.TryParse(valueString, out DateTime date))
                return date;

            if (valueString == Resources.Strings.Texts.TodayText)
                return valueString;

            return null;
        }

        internal override ValueTask<object> DeserializeValueAsync(string valueString, CancellationToken cancellationToken)
        {
            return new ValueTask<object>(DeserializeValue(valueString));
        }

        internal override string SerializeValue(object value)
        {
            if (value is DateTime)
            {
                DateTime date = (DateTime)value;
                // A date equal to today is saved as TodayText, so a later read returns that marker
                // string rather than the original DateTime.
                if (date == DateTime.Today)
                    return Resources.Strings.Texts.TodayText;

                return date.ToString();
            }
            if (value != null && value.Equals(Resources.Strings.Texts.TodayText))
                return Resources.Strings.Texts.TodayText;

            return string.Empty;
        }

        internal override bool IsSerializedValueValid(string valueString)
        {
            return DateTime.TryParse(valueString, out DateTime date) || valueString == Resources.Strings.Texts.TodayText;
        }

        public override void ApplyToConfigurationSettings(ConfigurationSettings configurationSettings, object value, bool apply)
        {
            configurationSettings.ApplyDate = apply;
            // An empty string, which is what SerializeValue gives for null or unknown values, is
            // stored as null; a DateTime or the marker string is stored as given.
            configurationSettings.Date = Equals(value, string.Empty) ? null : value;
        }

        public override object GetValueFromConfigurationSettings(ConfigurationSettings configurationSettings, out bool apply)
        {
            apply = configurationSettings.ApplyDate;
            return configurationSettings.Date;
        }
    }
}
