/*
 * Links an object to its parent entry and sorts entries by ParentIdOrLevel, then Order.
 */
namespace SelroLia.DOCs.DatabaseObjects.Export
{
    class ObjectParentInfo : System.IComparable<ObjectParentInfo>
    {
        public ObjectParentInfo Parent;
        public int ObjectId;
        public int Order;
        public int ParentIdOrLevel;

        public int CompareTo(ObjectParentInfo other)
        {
            // Example: an entry with level 1 and order 5 sorts before one with level 2 and order
            // 0.
            if (ParentIdOrLevel != other.ParentIdOrLevel)
                return ParentIdOrLevel - other.ParentIdOrLevel;

            return Order - other.Order;
        }

        public override string ToString()
        {
            return ObjectId.ToString();
        }
    }
}
