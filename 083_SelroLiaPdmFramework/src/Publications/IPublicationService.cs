/*
 * Declares how a publication links a target object and file to a source object: add the link, look
 * up its source file, or delete it. Each call identifies the link by the target object, the target
 * file, a target link Guid and the source object, and only AddPublication also takes the source
 * file.
 */
using SelroLia.PdmFramework.Repository;
using SelroLia.PdmFramework.Structure;
using System;

namespace SelroLia.PdmFramework.Publications
{
    public interface IPublicationService
    {
        void AddPublication(IPdmPublishableObject targetObject, IWorkingCopy targetFile, Guid targetLinkObjectGuid, IPdmPublishableObject sourceObject, IWorkingCopy sourceFile);

        IWorkingCopy GetPublicationSourceFile(IPdmPublishableObject targetObject, IWorkingCopy targetFile, Guid targetLinkObjectGuid, IPdmPublishableObject sourceObject);

        void DeletePublication(IPdmPublishableObject targetObject, IWorkingCopy targetFile, Guid targetLinkObjectGuid, IPdmPublishableObject sourceObject);
    }
}
