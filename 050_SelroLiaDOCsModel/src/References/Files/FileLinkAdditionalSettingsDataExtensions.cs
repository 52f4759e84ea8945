/*
 * Works out the default folder and default file name for a file link from its additional settings.
 * Each value is either used as stored or, when its macro flag is set, computed by a formula macro
 * run in a context built on the link's master object. GetDefaultFolder turns the result into a
 * folder, optionally creating a missing path and checking it in, then optionally switches to a
 * subfolder named after the connected user. GetDefaultFileName always turns the macro result into
 * a string.
 */
using JetBrains.Annotations;

using System;
using System.Linq;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.References.Links;

namespace SelroLia.DOCs.Model.References.Files
{
    using SelroLia.DOCs.Model.Desktop;
    using SelroLia.DOCs.Resources.Strings;

    public static class FileLinkAdditionalSettingsDataExtensions
    {
        public static FolderObject GetDefaultFolder(this FileLinkAdditionalSettingsData data, [NotNull] LinkInfo link, bool createIfNotExist = true,[CanBeNull] ReferenceObject parentMasterObject = null)
        {
            object value = null;

            if (!data.PathIsMacro)
            {
                value = data.DefaultPath;
            }
            else
            {
                if (string.IsNullOrEmpty(data.DefaultPath))
                {
                    value = null;
                }
                else
                {
                    using (FormulaMacro macro = new FormulaMacro(data.DefaultPath))
                    {
                        MacroContext context = new MacroContext(link.MasterObject);
                        // The macro can read the optional parent object under this key; it may be
                        // null.
                        context["ParentReferenceObject"] = parentMasterObject;
                        value = macro.Calculate(context);
                    }
                }
            }

            // Either flag forces a missing path to be created: with createIfNotExist false but
            // ForbidSelectionFromOtherFolders true, the folder is still created.
            bool forceCreateDefaultFolder = createIfNotExist || data.ForbidSelectionFromOtherFolders;
            var folder = ConvertValueToFolderObject(value, link.LinkGroup.Connection, forceCreateDefaultFolder);
            if (data.CreateUserSubfolder)
            {
                folder = CreateUserSubfolder(folder, link);
            }
            return folder;
        }

        /// <summary>
        /// A folder is used as is, and an accessor or Guid must resolve to a folder or an exception
        /// is thrown. A string is looked up by path and created only when forceCreate is true. Null
        /// or an empty string yields null, and any other type throws.
        /// </summary>
        private static FolderObject ConvertValueToFolderObject(object value, ServerConnection connection, bool forceCreate)
        {
            FileReference reference = new FileReference(connection);

            FolderObject defaultFolder = null;

            if (value is FolderObject)
            {
                defaultFolder = value as FolderObject;
            }
            else if (value is ObjectAccessor)
            {
                ReferenceObject folder = (ReferenceObject)(value as ObjectAccessor);  
                defaultFolder = folder as FolderObject;
                if (defaultFolder == null)
                {
                    throw new InvalidOperationException(string.Format(Messages.ObjectIsNotFolderException, value));
                }
            }
            else if (value is Guid)
            {
                Guid folderId = (Guid)value;
                defaultFolder = reference.Find(folderId) as FolderObject;
                if (defaultFolder == null)
                {
                    throw new InvalidOperationException(string.Format(Messages.FolderIsNotFoundException, value));
                }
            }
            else if (value is string)
            {
                string folderPath = value as string;
                if (!string.IsNullOrEmpty(folderPath))
                {
                    defaultFolder = reference.FindByPath(folderPath) as FolderObject;
                    if (defaultFolder == null && forceCreate)
                    {
                        defaultFolder = reference.CreatePath(folderPath);
                        if (defaultFolder == null)
                        {
                            throw new InvalidOperationException(string.Format(Messages.UnableToCreateFolderMessage, value));
                        }
                        // The new folder is checked in with the automatic-creation comment.
                        Desktop.CheckIn(defaultFolder, Texts.AutoCreateText, false);
                    }
                }
            }
            else if (value == null)
            {
                defaultFolder = null;
            }
            else
            {
                throw new InvalidOperationException(string.Format(Messages.FolderIsNotFoundException, value));
            }

            return defaultFolder;
        }

        private static FolderObject CreateUserSubfolder(FolderObject parentFolder, LinkInfo link)
        {
            // With no base folder there is nothing to nest under, so GetDefaultFolder also returns
            // null.
            if (parentFolder == null)
            {
                return null;
            }
            FileReference reference = new FileReference(link.LinkGroup.Connection);

            string userSubfolderName = reference.Connection.ClientView.UserName.Trim();
            // The trimmed user name is joined to the parent path, so an existing user folder is
            // found and reused without creating anything.
            var subfolderPath = System.IO.Path.Combine(parentFolder.Path, userSubfolderName);
            var userSubfolder = reference.FindByPath(subfolderPath) as FolderObject;
            if (userSubfolder != null)
            {
                return userSubfolder;
            }

            try
            {
                userSubfolder = parentFolder.CreateFolder(string.Empty, userSubfolderName);
                var comment = string.Format(Messages.CreatingFolderForLinkedObjectsMessage, link.LinkGroup, link.MasterObject.Class);
                var result = Desktop.CheckIn(userSubfolder, comment, false);

                // If check-in returns no objects, null is returned instead of the folder just
                // created.
                if (!result.Any())
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Any failure while creating or checking in is rethrown with the subfolder name
                // and parent folder, keeping the original exception as the inner one.
                throw new InvalidOperationException(string.Format(Messages.CannotCreateSubfolderException, userSubfolderName, parentFolder), ex);
            }

            return userSubfolder;
        }

        public static string GetDefaultFileName(this FileLinkAdditionalSettingsData data, [NotNull] LinkInfo link, [CanBeNull] FileReferenceObject prototype = null)
        {
            // The stored name is returned unchanged when it is not a macro, so it may be null.
            if (!data.FileNameIsMacro)
            {
                return data.DefaultFileName;
            }

            if (string.IsNullOrEmpty(data.DefaultFileName))
            {
                return string.Empty;
            }

            using (FormulaMacro macro = new FormulaMacro(data.DefaultFileName))
            {
                MacroContext context = new MacroContext(link.MasterObject);

                // The optional prototype file is exposed to the formula under this key. A null
                // result becomes an empty string, and any other result is converted with ToString.
                context["FilePrototype"] = prototype;
                object fileName = macro.Calculate(context);

                return fileName == null ? string.Empty : fileName.ToString();
            }
        }
    }
}
