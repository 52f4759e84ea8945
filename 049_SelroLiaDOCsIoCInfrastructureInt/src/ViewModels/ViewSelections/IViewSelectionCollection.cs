/*
 * A non-generic list of view selections tied to an owning grid view model that raises
 * collection-change notifications and converts to and from XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base.GridViewModel;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ViewSelections
{
    public interface IViewSelectionCollection : IXmlSerializable, INotifyCollectionChanged, IList, ICollection, IEnumerable
    {
        IGridViewModel Owner { get; }

        String Serialize();
        /// <summary>
        /// Unlike Serialize, this is asynchronous and cancellable, so callers must await the
        /// returned Task.
        /// </summary>
        Task Deserialize(String xmlData, CancellationToken cancellationToken);
    }
}
