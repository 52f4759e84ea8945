/*
 * Builds a converted copy of an applicability object together with the linked records it needs.
 * CreateNewDataObject copies system fields from the original according to what the applicability
 * group supports, rebuilds the standard parameters from reference and product data, and then
 * carries over the remaining parameters. It then reads values back through the new object's typed
 * accessors to build one applicability record and, when the product has option codes, one option
 * record per code pair. Every builder uses the sub-contexts taken from the conversion context in
 * the constructor.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Contexts;
using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.DataObjects;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Creators;

internal class ApplicabilityDataCreator
{
    /// <summary>
    /// Together with the end value this gives a range from 1 up to int.MaxValue. The applicability
    /// record uses that range both as its version range and as its number range.
    /// </summary>
    private static readonly int _startNumberRange = 1;
    private static readonly int _endNumberRange = 2_147_483_647;
    /// <summary>
    /// Written unchanged into each applicability record, as is the flag below.
    /// </summary>
    private static readonly int _applicabilityAction = 3;
    private static readonly int _useNumberRanges = 0;
    private readonly ConvertApplicabilityContext _context;
    private readonly ReferenceDataLoader _referenceDataCreator;
    private readonly ProductDataCreator _productDataCreator;
    private readonly ApplicabilityObjectContext _objectContext;
    private readonly ApplicabilityRecordsDataContext _recordContext;
    private readonly OptionRecordsDataContext _optionContext;

    /// <summary>
    /// Caches the three sub-contexts of the conversion context, so the builders below can read
    /// parameter ids from them directly.
    /// </summary>
    public ApplicabilityDataCreator(
        ConvertApplicabilityContext context,
        ProductDataCreator productDataCreator,
        ReferenceDataLoader referenceDataCreator)
    {
        _context = context;
        _productDataCreator = productDataCreator;
        _referenceDataCreator = referenceDataCreator;
        _objectContext = context.ApplicabilityObjectContext;
        _recordContext = context.RecordsDataContext;
        _optionContext = context.OptionRecordsDataContext;
    }

    /// <summary>
    /// Returns a new object with a fresh Guid key and the base applicability class, and only reads
    /// the original. Example: if the group supports owners and revisions but not stages, OwnerId
    /// and the revision fields are copied, while StageId keeps the default of a new
    /// ReferenceDataObject.
    /// </summary>
    public ApplicabilityDataObject CreateNewDataObject(ApplicabilityDataObject originalDataObject, ProductData productData)
    {
        var dataObject = new ApplicabilityDataObject(
            new ReferenceDataObject()
            {
                Key = new GuidKey(Guid.NewGuid()),
                GroupId = originalDataObject.DataObject.GroupId,
                Deleted = originalDataObject.DataObject.Deleted,
                State = originalDataObject.DataObject.State,
                ClassId = _context.BaseApplicabilityClassId,
                OnBehalfOf = originalDataObject.DataObject.OnBehalfOf,
                CredentialId = originalDataObject.DataObject.CredentialId
            },
            _objectContext);

        if (_context.ApplicabilityGroup.SupportsOwner)
        {
            dataObject.DataObject.OwnerId = originalDataObject.DataObject.OwnerId;
        }

        if (_context.ApplicabilityGroup.SupportsDesignContexts)
        {
            dataObject.DataObject.DesignContextId = originalDataObject.DataObject.DesignContextId;
            // Under design contexts the copy keeps the design context and the conflict flags, but
            // OriginalId is set to 0 rather than copied.
            dataObject.DataObject.OriginalId = 0;
            dataObject.DataObject.DeletedInDesignContext = originalDataObject.DataObject.DeletedInDesignContext;
            dataObject.DataObject.ConflictWithOriginal = originalDataObject.DataObject.ConflictWithOriginal;
        }

        if (_context.ApplicabilityGroup.SupportsActivityDates)
        {
            dataObject.DataObject.StartDate = originalDataObject.DataObject.StartDate;
            dataObject.DataObject.EndDate = originalDataObject.DataObject.EndDate;
        }

        if (_context.ApplicabilityGroup.SupportsStages)
        {
            dataObject.DataObject.StageId = originalDataObject.DataObject.StageId;
            dataObject.DataObject.StageEditDate = originalDataObject.DataObject.StageEditDate;
        }

        if (_context.ApplicabilityGroup.SupportsRevisions)
        {
            dataObject.DataObject.LogicalObjectGuid = originalDataObject.DataObject.LogicalObjectGuid;
            dataObject.DataObject.RevisionName = originalDataObject.DataObject.RevisionName;
            dataObject.DataObject.LastRevisionName = originalDataObject.DataObject.LastRevisionName;
            dataObject.DataObject.IsActualRevision = originalDataObject.DataObject.IsActualRevision;
            dataObject.DataObject.SourceVersion = originalDataObject.DataObject.SourceVersion;
        }

        // The standard parameters are rebuilt rather than copied. The guids come from the
        // original, the reference loader looks up the ids and group type from the original's
        // reference and object guids, and name and description are generated from the product.
        // Conditions use the product's XML condition when one was built and fall back to the
        // original's conditions otherwise.
        dataObject.DataObject.Parameters = new List<Parameter>(originalDataObject.DataObject.Parameters.Count)
        {
            new(_objectContext.ObjectGuidParameterId, originalDataObject.ObjectGuid),
            new(_objectContext.ReferenceGuidParameterId, originalDataObject.ReferenceGuid),
            new(_objectContext.ReferenceIDParameterId, _referenceDataCreator.GetReferenceID(originalDataObject.ReferenceGuid)),
            new(_objectContext.LinkedObjectIDParameterId, _referenceDataCreator.GetObjectID(originalDataObject.ReferenceGuid, originalDataObject.ObjectGuid)),
            new(_objectContext.ApplicabilityGroupParameterId, _referenceDataCreator.GetApplicabilityGroupType(originalDataObject.ReferenceGuid)),
            new(_objectContext.NameParameterId, _productDataCreator.GenerateName(productData)),
            new(_objectContext.DescriptionParameterId, _productDataCreator.GenerateDescription(productData)),
            new(_objectContext.ConditionsParameterId, productData.XmlCondition ?? originalDataObject.Conditions)
        };

        // Parameters that the object context counts as standard are skipped. Every other parameter
        // is copied into a new Parameter with the same id and value and added after the rebuilt
        // set.
        foreach (var parameter in originalDataObject.DataObject.Parameters)
        {
            if (!_context.ApplicabilityObjectContext.IsStandardParameter(parameter.ParameterId))
            {
                dataObject.DataObject.Parameters.Add(new Parameter(parameter.ParameterId, parameter.Value));
            }
        }

        // This must come after the parameter list is assigned. The record builders read
        // LinkedObjectID, ReferenceID and ApplicabilityGroup through the new object's accessors,
        // which look those parameters up in that list.
        dataObject.DataObject.AddLinkedObject(_context.ApplicabilityRecordsGroup.Key.Id,
            CreateApplicabilityRecords(dataObject, productData));

        // An empty code list adds no option record link at all.
        if (productData.CodesDictionary.Count > 0)
        {
            dataObject.DataObject.AddLinkedObjects(_context.OptionRecordsGroup.Key.Id,
                CreateOptionRecords(productData, dataObject));
        }

        return dataObject;
    }

    /// <summary>
    /// Produces one record per entry of the code list, in list order, so duplicated pairs give
    /// duplicated records.
    /// </summary>
    private List<ReferenceDataObject> CreateOptionRecords(
        ProductData productData,
        ApplicabilityDataObject objectData
        )
    {
        var records = new List<ReferenceDataObject>(productData.CodesDictionary.Count);

        foreach (var (codes, denotations) in productData.CodesDictionary)
        {
            // Each option record copies the deleted flag, state and credential fields of the new
            // object.
            var referenceDataObject = new ReferenceDataObject()
            {
                Key = new GuidKey(Guid.NewGuid()),
                ClientViewId = objectData.DataObject.ClientViewId,
                Deleted = objectData.DataObject.Deleted,
                State = objectData.DataObject.State,
                ClassId = _context.OptionRecordClassId,
                OnBehalfOf = objectData.DataObject.OnBehalfOf,
                CredentialId = objectData.DataObject.CredentialId
            };

            // Links back to the new object through its linked object id, reference id and group
            // type. The codes part of the pair goes into the option value codes parameter and the
            // denotations part into the option codes parameter.
            referenceDataObject.Parameters = new List<Parameter>(objectData.DataObject.Parameters.Count)
            {
                new(_optionContext.LinkedObjectIDParameterId, objectData.LinkedObjectID),
                new(_optionContext.ReferenceIDParameterId, objectData.ReferenceID),
                new(_optionContext.ApplicabilityGroupParameterId, objectData.ApplicabilityGroup),
                new(_optionContext.OptionValueCodesParameterId, codes),
                new(_optionContext.OptionCodesParameterId, denotations)
            };

            records.Add(referenceDataObject);
        }

        return records;
    }
    
    
    /// <summary>
    /// Builds the single applicability record of the new object. It holds the product's project,
    /// product and modification, the object's linking ids and activity dates, and the fixed range
    /// and action values. A missing modification string is stored as an empty string. The dates are
    /// read from the new object, which holds the original's dates only when the group supports
    /// activity dates.
    /// </summary>
    private ReferenceDataObject CreateApplicabilityRecords(
        ApplicabilityDataObject objectData,
        ProductData productData)
    {
        return new ReferenceDataObject()
        {
            Key = new GuidKey(Guid.NewGuid()),
            ClientViewId = objectData.DataObject.ClientViewId,
            Deleted = objectData.DataObject.Deleted,
            State = objectData.DataObject.State,
            ClassId = _context.ApplicabilityRecordClassId,
            OnBehalfOf = objectData.DataObject.OnBehalfOf,
            CredentialId = objectData.DataObject.CredentialId,

            Parameters = new List<Parameter>(objectData.DataObject.Parameters.Count)
            {
                new(_recordContext.ProjectIDParameterId, productData.ProjectId),
                new(_recordContext.ProductIDParameterId, productData.ProductId),
                new(_recordContext.ModificationParameterId, productData.ModificationString ?? string.Empty),
                new(_recordContext.LinkedObjectIDParameterId, objectData.LinkedObjectID),
                new(_recordContext.ReferenceIDParameterId, objectData.ReferenceID),
                new(_recordContext.ApplicabilityGroupParameterId, objectData.ApplicabilityGroup),
                new(_recordContext.StartActionDateParameterId, objectData.DataObject.StartDate),
                new(_recordContext.EndActionDateParameterId, objectData.DataObject.EndDate),
                new(_recordContext.StructureVariantIDParameterId, _context.BaseStructureVariantId),
                new(_recordContext.StartVersionOfRangeParameterId, _startNumberRange),
                new(_recordContext.EndVersionOfRangeParameterId, _endNumberRange),
                new(_recordContext.StartNumberOfRangeParameterId, _startNumberRange),
                new(_recordContext.EndNumberOfRangeParameterId, _endNumberRange),
                new(_recordContext.ApplicabilityActionParameterId, _applicabilityAction),
                new(_recordContext.UseNumberRangesParameterId, _useNumberRanges)
            }
        };
    }
}
