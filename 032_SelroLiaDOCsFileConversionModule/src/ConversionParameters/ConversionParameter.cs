/*
 * An immutable record holding one conversion setting under a display name and a field name.
 */
namespace SelroLia.DOCs.FileConversionModule.ConversionParameters
{
    public record ConversionParameter
    {
        public ConversionParameter(string name, string fieldName, object value)
        {
            Name = name;
            FieldName = fieldName;
            Value = value;
        }

        public string Name { get; }

        public string FieldName { get; }

        /// <summary>
        /// Stored untyped. ConversionParameterReader casts it straight to the requested type.
        /// </summary>
        public object Value { get; }
    }
}
