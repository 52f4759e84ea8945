/*
 * Answers a version query. GetData inspects the given control and replies with a serialized
 * CheckVersionStateMessage holding two flags, an error flag and a structure-support flag. Both
 * flags are computed by InteractiveCADVersionChecker from the version the control reports.
 */
using System;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;
using SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide
{
    [Serializable]
    public class CheckVersionMessage : BaseDOCsMessage
    {
        public CheckVersionMessage() : base(Guid.Empty)
        {
        }

        public override byte[] GetData(object control, IFilePreviewPluginCallback callback)
        {
            // If the control is not an IInteractiveCADControl, both flags stay false, so the reply
            // reports no error and no structure support.
            bool hasError = false;
            bool hasSupportStructure = false;
            if (control is IInteractiveCADControl interactive)
            {
                var version = interactive.GetVersion();
                hasError = !InteractiveCADVersionChecker.Check(version);
                hasSupportStructure = InteractiveCADVersionChecker.SupportStructureElements(version);
            }
            return new  CheckVersionStateMessage(hasError, hasSupportStructure).Serialize();
        }
    }
}
