using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Plugins;

namespace SelroLia.DOCs.GuardNT.ClientSide;

public class ClientSidePlugin : IClientSidePlugin
{
    public void Register()
    {
    }

    /// <summary>
    /// The request data is ignored. The reply is the access level as decimal text, and "0" when the
    /// driver reports failure.
    /// </summary>
    public string ProcessRequest(string data)
    {
        return GuardNTApi.GetCurrentAccessLevel().ToString();
    }
}
