namespace SelroLia.DOCs.RPC.Data
{
    /// <summary>
    /// Call parameters packed into one message; GetParameters returns them in parameter order.
    /// </summary>
    public interface IParametersWrapper
    {
        object[] GetParameters();
    }
}
