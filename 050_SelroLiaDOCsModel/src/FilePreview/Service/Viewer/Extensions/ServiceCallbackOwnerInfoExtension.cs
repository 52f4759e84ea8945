/*
 * Builds the key under which a provider process is pooled. The key starts with the preview type,
 * or with the assembly name when there is no preview type. The stand-alone mode, the context and
 * the preview key follow, each joined by an underscore and each only when present. If both the
 * preview type and the assembly name are empty, the result is null.
 */
namespace SelroLia.DOCs.Model.FilePreview.Service.Viewer.Extensions
{
    internal static class ServiceCallbackOwnerInfoExtension
    {
        public static string GetTypeName(this ServiceCallbackOwnerInfo callbackOwner)
        {
            var typeName = callbackOwner.Type.PreviewType;
            if (string.IsNullOrEmpty(typeName))
                typeName = callbackOwner.Type.AssemblyName;
            if (string.IsNullOrEmpty(typeName))
                return null;

            if (!string.IsNullOrEmpty(callbackOwner.Type.StandAlone))
                typeName += "_" + callbackOwner.Type.StandAlone;
            if (!string.IsNullOrEmpty(callbackOwner.Context))
                typeName += "_" + callbackOwner.Context;
            if (!string.IsNullOrEmpty(callbackOwner.Type.PreviewKey))
                typeName += "_" + callbackOwner.Type.PreviewKey;

            return typeName;
        }
    }
}
