namespace SelroLia.DOCs.FileConversionShared.WorkerModels
{
    /// <summary>
    /// One conversion setting sent to the worker as text. ValueType holds the assembly-qualified
    /// name of the value's type, and Value its text, which the worker parses back with that type's
    /// TypeConverter. Members default to empty strings.
    /// </summary>
    public class ConversionOptions
    {
        public string Name { get; set; } = string.Empty;

        public string FieldName { get; set; } = string.Empty;

        public string Value { get; set; } = string.Empty;

        public string ValueType { get; set; } = string.Empty;
    }
}
