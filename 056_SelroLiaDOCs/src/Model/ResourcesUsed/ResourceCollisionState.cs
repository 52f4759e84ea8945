/*
 * Gives a resource's collision status: loading, no collision, or a collision exists.
 */
namespace SelroLia.DOCs.Model.ResourcesUsed
{
    public enum ResourceCollisionState
    {
        Loading,
        NoCollision,
        CollisionExist
    }
}
