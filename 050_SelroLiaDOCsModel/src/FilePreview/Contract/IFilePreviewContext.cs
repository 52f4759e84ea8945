/*
 * Carries what a previewer needs about one file: its path, extension, parameters, previewer Guids,
 * linked object and reference, and print and async options. It is IDisposable, so whoever holds a
 * context disposes it when done.
 */
using System;

namespace SelroLia.DOCs.Model.FilePreview.Contract
{
    public interface IFilePreviewContext : IDisposable
    {
        DateTime LastModificationTime { get; }
        string FilePath { get; }
        string FileExtension { get; }
        string Parameters { get; }
        Guid CustomFilePreviewerGuid { get; }
        Guid DefaultFilePreviewerGuid { get; }
        bool ShowToolsButtons { get; }
        int LinkedObjectId { get; }
        int LinkedReferenceId { get; }
        Guid LinkedObjectGuid { get; }
        Guid HierarchyLink { get; }
        bool EnablePrint { get; }
        void GenerateFile();
        /// <summary>
        /// IsChanged takes another context to compare against this one.
        /// </summary>
        bool IsChanged(IFilePreviewContext filePreviewContext);

        bool AsyncModeSupported { get; }

        string ConfigurationSettings { get; }

        string ObjectContext { get; }
    }

    /// <summary>
    /// A separate interface, so only contexts tied to an object instance expose that instance's
    /// Guid.
    /// </summary>
    public interface IFilePreviewContextLinkedInstance
    {
        Guid LinkedObjectInstanceGuid { get; }
    }

}
