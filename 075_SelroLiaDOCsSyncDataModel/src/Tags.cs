/*
 * Nine tags, numbered zero to eight in declaration order, with no data contract attributes.
 */
namespace SelroLia.DOCs.SyncData.Model {
    public enum Tags
    {
        TypeInfo,
        TypeInfoMap,
        Keys,
        Columns,
        Objects,
        ObjectsMap,
        Table,
        RowsMap,
        LinkedTable
    }
}
