/*
 * Holds the state of one pooled provider process: the owner info and the key it was created for,
 * the owners waiting for a preview, the process, and the RPC clients opened to it. The pool
 * creates it, the starter sets Process and Service, and the viewer service adds the CAD and
 * exchange clients.
 */
using System.Collections.Generic;
using System.Diagnostics;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.FilePreview.Service.Viewer
{
    internal class ProviderProcessInfo
    {
        public ProviderProcessInfo(ServiceCallbackOwnerInfo ownerInfo, string typeName)
        {
            OwnerInfo = ownerInfo;
            TypeName = typeName;
            Owners = new List<IViewerServiceOwner>();
        }

        public ServiceCallbackOwnerInfo OwnerInfo { get; }
        public string TypeName { get; }

        public List<IViewerServiceOwner> Owners { get; }

        public FilePreviewClient Service { get; set; }

        public CADClient CadService { get; set; }

        public TechnologyCadExchangeServiceClient TechnologyCadExchangeService { get; set; }

        public Process Process { get; set; }
    }
}
