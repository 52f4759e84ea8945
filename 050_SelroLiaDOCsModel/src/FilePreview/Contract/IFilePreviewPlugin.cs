using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.Contract
{
    /// <summary>
    /// Exchanges byte data with a control and receives a callback for calls in the other direction.
    /// </summary>
    public interface IFilePreviewPlugin
    {
        byte[] ExchangeData(object control, byte[] data, IFilePreviewPluginCallback callback);
    }
}
