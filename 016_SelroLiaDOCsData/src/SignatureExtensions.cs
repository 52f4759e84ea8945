/*
 * Rebinds an imported signature to its owner object. Unless the context is in duplicate mode, it
 * also remaps the signature's type, users and workflow to their new ids.
 */
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data;

#pragma warning disable CS1591 // Без комментария XML для открытого видимого типа или члена

public static class SignatureExtensions
{
    public static bool ReplaceImported(this Signature signature, IImportContext context, ReferenceDataObject owner)
    {
        signature.ObjectId = owner.Key.Id;
        signature.ObjectVersion = owner.Version;

        // In duplicate mode only the owner id and version change. Otherwise a missing signature
        // type returns false after those two are already set.
        if (!context.IsDuplicateMode)
        {
            var newSignatureTypeId = context.FindNewObject(signature.TypeId, ImportedObjectType.SignatureType);
            if (newSignatureTypeId == 0)
                return false;

            signature.ReplaceImportedParameters(context, owner, newSignatureTypeId);
        }
        return true;
    }

    public static void ReplaceImportedParameters(this Signature signature, IImportContext context, ReferenceDataObject owner, int signatureTypeId)
    {
        signature.TypeId = signatureTypeId;
        signature.ReferenceId = owner.GroupId;
        signature.UserId = context.FindNewUser(signature.UserId);
        signature.OnBehalfOf = context.FindNewUser(signature.OnBehalfOf);
        // Only positive workflow ids are looked up.
        if (signature.WorkflowId > 0)
            signature.WorkflowId = context.FindNewObject(signature.WorkflowId, SystemParameterGroups.Workflow);
    }
}
