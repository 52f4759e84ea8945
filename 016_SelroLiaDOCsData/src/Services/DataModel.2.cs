namespace SelroLia.DOCs.Data.Services
{
    using System.Xml.Serialization;
    using System.Security;
    using SelroLia.DOCs.Common.Interfaces;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Data.Plugins;
    using SelroLia.DOCs.RPC;
    using SelroLia.DOCs.RPC.Client;
    using SelroLia.DOCs.RPC.Services;
}
