/*
 * Wraps a WPF IDataObject behind the application's IDataObject interface, forwarding each query
 * straight to the wrapped object; Adaptee and Data both expose that same wrapped instance.
 */
using System.Collections.Generic;
using System.Windows;

namespace SelroLia.DOCs.UI.Utils.Adapters
{
    public class DataObjectAdapter : SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI.IDataObject
    {
        private IDataObject _dataObject;

        public DataObjectAdapter(IDataObject dataObject)
        {
            _dataObject = dataObject;
        }

        public object Adaptee { get => _dataObject; }
        public IDataObject Data { get => _dataObject; }

        public bool Contains(string dataFormat) => _dataObject.GetDataPresent(dataFormat);

        public object Get(string dataFormat) => _dataObject.GetData(dataFormat);

        public IEnumerable<string> GetDataFormats() => _dataObject.GetFormats();
    }
}
