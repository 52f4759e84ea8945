/*
 * Two savers built on FileObjectSaverBase store a converted file through SaveCore.
 * ConvertedFileObjectSaver forwards its arguments unchanged and leaves its ActionBeforeCheckIn
 * hook empty. SecondaryRepresentationSaver first keeps the source file and the task in fields. Its
 * hook reads them back to mark the saved file as a secondary representation of the source, with
 * the task's template attached when one is set.
 */
using System;
using System.Security.AccessControl;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ConversionTaskQueue;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Files.Representation;
using SelroLia.DOCs.References.TypicalRepresentations;

namespace SelroLia.DOCs.FileConversionService.Services.FileObjectSavers
{
    internal class ConvertedFileObjectSaver : FileObjectSaverBase
    {
        /// <summary>
        /// deleteFileIfExists is handed to the base unchanged, whereas the secondary saver always
        /// passes false.
        /// </summary>
        public ConvertedFileObjectSaver(ReferenceFactory referenceFactory, bool deleteFileIfExists) : base(referenceFactory, deleteFileIfExists)
        {
        }

        public FileReferenceObject Save(FileObject sourceFileObject, string convertedFile, FolderObject saveFolder)
        {
            return SaveCore(sourceFileObject, convertedFile, saveFolder);
        }

        /// <summary>
        /// Left empty, so a plain converted file gets no changes beyond what SaveCore does.
        /// </summary>
        protected override void ActionBeforeCheckIn(FileReferenceObject savedFileReferenceObject)
        {
        }
    }

    internal class SecondaryRepresentationSaver : FileObjectSaverBase
    {
        /// <summary>
        /// Set by each Save call and read back in ActionBeforeCheckIn; they keep the values of the
        /// most recent Save.
        /// </summary>
        private FileObject _masterFile;
        private SecondaryRepresentationTaskReferenceObject _secondaryRepresentationTask;
        public SecondaryRepresentationSaver(ReferenceFactory referenceFactory) : base(referenceFactory, false)
        {
        }

        public FileReferenceObject Save(SecondaryRepresentationTaskReferenceObject secondaryRepresentationTask, FileObject sourceFileObject, string convertedFile, FolderObject saveFolder)
        {
            // Both fields must be set before SaveCore, because ActionBeforeCheckIn has no other
            // way to reach them and throws if either is still null.
            _masterFile = sourceFileObject;
            _secondaryRepresentationTask = secondaryRepresentationTask;
            return SaveCore(sourceFileObject, convertedFile, saveFolder);
        }

        protected override void ActionBeforeCheckIn(FileReferenceObject savedFileReferenceObject)
        {
            // Only a FileObject result is changed; any other reference object makes the hook
            // return without doing anything.
            var destFileObject = savedFileReferenceObject as FileObject;
            if (destFileObject is null)
                return;

            if (_masterFile == null)
                throw new InvalidOperationException("_masterFile is null");

            if (_secondaryRepresentationTask is null)
                throw new InvalidOperationException("_secondaryRepresentationTask is null");

            TypicalRepresentationsReferenceObject representationTemplate = null;
            // An empty GUID means no template was chosen, so the lookup is skipped and
            // representationTemplate stays null.
            if ((Guid) _secondaryRepresentationTask.SecondaryRepresentationTemplate != Guid.Empty)
                representationTemplate = ReferenceFactory.TypicalRepresentationsReference.Find(_secondaryRepresentationTask.SecondaryRepresentationTemplate);

            destFileObject.Modify(f =>
            {
                // Here we set our file to be a secondary representation.
                f.RepresentationType = RepresentationType.Secondary;
                f.SetMasterFile(_masterFile);
                if (representationTemplate != null)
                    f.SetRepresentationTemplate(representationTemplate);

            }, true, false, false);
        }
    }
}
