/*
 * Automatic edit action that overwrites the destination file's local content with the source
 * file's head revision. It checks the destination back in when it did the checkout itself.
 */
using System.IO;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
    public  class ReplaceFileEditActionReferenceObject : EditActionReferenceObject
    {
        internal ReplaceFileEditActionReferenceObject(ActionsReference reference) : base(reference)
        {
        }

        public override bool IsAutomatic
        {
            get
            {
                return true;
            }
        }

        public static readonly System.Guid DestFileGuid = new System.Guid("66f43647-f81c-48d9-a889-d78014fa47f2");
        public static readonly System.Guid SourceFileGuid = new System.Guid("276d2618-d602-493d-9150-66c301cbcc83");


        public FileObject DestinationFile
        {
            get { return this.Links.ToOne[DestFileGuid].LinkedObject as FileObject; }
        }

        public FileObject SourceFile
        {
            get { return this.Links.ToOne[SourceFileGuid].LinkedObject as FileObject; }
        }

        protected override bool ExecuteAction( out bool needCheckInNomenclatureObj )
        {
            needCheckInNomenclatureObj = false;

            bool needCheckInDestinationFileObject = false;
            // Checked out only if the current user does not already hold it; the second test
            // catches a checkout that did not take effect.
            if ( !DestinationFile.IsCheckedOutByCurrentUser )
            {
                DestinationFile.CheckOut( false );
                needCheckInDestinationFileObject = true;
            }
            if ( !DestinationFile.IsCheckedOutByCurrentUser )
                return false;

            // пытаемся получить последнюю ревизию
            SourceFile.GetHeadRevision();

            // When the source has no local file, the action fails, and a destination checked out
            // here stays checked out.
            if ( File.Exists( SourceFile.LocalPath ) )
            {
                File.Copy( SourceFile.LocalPath, DestinationFile.LocalPath, true );
                // File.Copy keeps the source's attributes, so the read-only flag is cleared on the
                // copy.
                new FileInfo( DestinationFile.LocalPath ).IsReadOnly = false;

                // Checks in only a checkout made here. needCheckInNomenclatureObj stays false
                // because no nomenclature object is touched.
                if ( needCheckInDestinationFileObject )
                    Desktop.Desktop.CheckIn( DestinationFile, Texts.ReplaceFileActionCheckInText, false );
                return true;
            }
            return false;
        }

        protected override string ToStringBase()
        {
            return string.Format( Texts.ReplaceFileActionText, DestinationFile, SourceFile );
        }
    }
}
