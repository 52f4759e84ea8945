using SelroLia.DOCs.FileConversionModule.SelroLiaCadBase;
using SelroLia.DOCs.FileConversionModule.SelroLiaCad.Providers;
using SelroLia.Model;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters
{
    /// <summary>
    /// Exports the 3D model to glTF. Registered under "glb" (binary) and "gltf" (text); the file extension picks the form.
    /// </summary>
    internal class ToGltfGlbConverter : To3dDocumentConverterBase
    {
        public static readonly string Format = "glb";

        public ToGltfGlbConverter(CombinedParametersReader parametersReader, ICadDocumentProvider cadDocumentProvider) : base(parametersReader, cadDocumentProvider)
        {
        }

        protected override ExportTo3dCommon GetSpecificExportTo(Document document)
            => new ExportToGLTF(document)
            {
                Export3DNodes = _parametersReader.GetBoolSetting(_export3DNodes)
            };
    }
}
