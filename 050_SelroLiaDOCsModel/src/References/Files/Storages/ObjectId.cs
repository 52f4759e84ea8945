/*
 * Typed integer identifier of a file reference object, built on EntityId.
 */
namespace SelroLia.DOCs.Model.References.Files.Storages
{
    internal class ObjectId : EntityId<int>
    {
        public ObjectId(int value)
            : base(value)
        {

        }
    }
}
