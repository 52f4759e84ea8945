/*
 * Holds configured file previewers under the XML root FilePreviewers and filters them by
 * extension.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;

namespace SelroLia.DOCs.Model.FilePreview.Settings
{
    [XmlRoot( "FilePreviewers" )]
    public class FilePreviewersCollection : List<FilePreviewer>
    {
        public IEnumerable<FilePreviewer> GetFilePreviewersForExtension( string extension )
        {
            // The extension is lowercased but keeps any leading dot, so ".PNG" is looked up as
            // ".png"; a null extension throws.
            return this.Where( p => p.Extensions.Contains( extension.ToLower() ) );
        }
    }
}
