/*
 * Static facade for criterion values: each method hands the string or object to the same-named
 * method of the given ConfigurationCriteria, so each criterion sets its own format and validity
 * rules.
 */
using SelroLia.DOCs.References.Configurators;

namespace SelroLia.DOCs.Model.References.Configurators.Criterias
{
    #region Класс CriteriaValueSerializeManager

    public static class CriteriaValueSerializeManager
    {
        public static object Deserialize(ConfigurationCriteria criteria, string valueString)
        {
            return criteria.DeserializeValue(valueString);
        }

        public static string Serialize(ConfigurationCriteria criteria, object value)
        {
            return criteria.SerializeValue(value);
        }

        public static bool IsSerializedValueValid(ConfigurationCriteria criteria, string valueString)
        {
            return criteria.IsSerializedValueValid(valueString);
        }
    }

    #endregion
}
