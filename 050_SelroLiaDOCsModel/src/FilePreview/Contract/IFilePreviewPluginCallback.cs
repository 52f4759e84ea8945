using System.Threading.Tasks;

namespace SelroLia.DOCs.Model.FilePreview.Contract
{
    /// <summary>
    /// Sends bytes back to a named plugin module and class, asynchronously.
    /// </summary>
    public interface IFilePreviewPluginCallback
    {
        Task<byte[]> BackwardExchangeData(string pluginModuleName, string pluginClassName, byte[] data);
    }
}
