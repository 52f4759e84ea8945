/*
 * Lists the system columns an object search formula can show. None is 0, so it is the type's
 * default value.
 */
namespace SelroLia.DOCs.Model.Configuration.ControlSettings.ObjectSearch.FormulaTypes
{
    public enum ObjectSearchSystemColumnType
    {
        None,
        Icon,
        ObjectState,
        Reference,
        Class,
        Object,
        Author,
        CreationDate,
        Editor,
        EditDate,
        ClientView,
        Version
    }
}
