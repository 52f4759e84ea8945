/*
 * Decides whether a started preview provider can serve a file type: unless the program is already
 * marked installed, it asks the provider once whether the preview program for the extension is
 * installed. On failure it closes the provider process and, for AnyCPU types, may change the used
 * stand-alone variant or drop the type's dictionary entry.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.FilePreview.Service.Viewer.Extensions
{
    internal static class ViewProviderProxyExtension
    {
        public static bool CheckInstalledProgram(this ViewProviderProxy providerProxy, ProviderProcessInfo result, string typeName, Dictionary<string, ProviderProcessInfo> standAloneViewers)
        {
            var isAnyCPU = result.OwnerInfo.Type.StandAlone == "AnyCPU";
            if (!result.OwnerInfo.IsInstalledProgram)
            {
                // A null proxy also lands in the catch, since the call then throws, so the flag
                // ends false.
                try
                {
                    result.OwnerInfo.IsInstalledProgram = providerProxy.IsInstalledPreviewProgram(
                        result.OwnerInfo.OwnerId, result.OwnerInfo.Type.Extension, isAnyCPU);
                }
                catch
                {
                    result.OwnerInfo.IsInstalledProgram = false;
                }
            }

            if (result.OwnerInfo.IsInstalledProgram && providerProxy != null)
                return true;

            if (isAnyCPU && result.OwnerInfo.Type.IsValidStandAlone)
                result.OwnerInfo.Type.ChangeUsedStandAlone();

            result.Process.CloseWithoutException();
            if (isAnyCPU && !result.OwnerInfo.Type.NeedChangeStandAlone)
                standAloneViewers.Remove(typeName);

            return false;
        }
    }
}
