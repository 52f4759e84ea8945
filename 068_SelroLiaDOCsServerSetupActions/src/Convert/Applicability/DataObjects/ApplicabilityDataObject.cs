/*
 * Gives typed access to the parameters of a reference data object, using the parameter ids from
 * the applicability object context. Each property finds the first parameter with its id by a
 * linear search of the list. A getter returns Guid.Empty, 0 or an empty string when the value is
 * null or of another type. A setter overwrites the value of the existing parameter and does not
 * add one.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Contexts;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.DataObjects;

internal class ApplicabilityDataObject
{
    public ApplicabilityDataObject(ReferenceDataObject dataObject, ApplicabilityObjectContext context)
    {
        DataObject = dataObject;
        Context = context;
    }

    public ReferenceDataObject DataObject { get; }
    public ApplicabilityObjectContext Context { get; }

    /// <summary>
    /// The parameter must be present. When Find returns null, reading Value throws a
    /// NullReferenceException instead of falling back to Guid.Empty, and the same holds for every
    /// property here.
    /// </summary>
    public Guid StartProductGuid => DataObject.Parameters.Find(p => p.ParameterId == Context.StartProductParameterId)
        .Value as Guid? ?? Guid.Empty;

    public Guid EndProductGuid => DataObject.Parameters.Find(p => p.ParameterId == Context.EndProductParameterId)
        .Value as Guid? ?? Guid.Empty;

    public Guid ObjectGuid => DataObject.Parameters.Find(p => p.ParameterId == Context.ObjectGuidParameterId)
        .Value as Guid? ?? Guid.Empty;

    public int LinkedObjectID
    {
        // A value stored as a long or a string rather than a boxed int also reads as 0.
        get => DataObject.Parameters.Find(p => p.ParameterId == Context.LinkedObjectIDParameterId).Value as int? ?? 0;
        set => DataObject.Parameters.Find(p => p.ParameterId == Context.LinkedObjectIDParameterId).Value = value;
    }

    public Guid ReferenceGuid => DataObject.Parameters.Find(p => p.ParameterId == Context.ReferenceGuidParameterId)
        .Value as Guid? ?? Guid.Empty;

    public int ReferenceID
    {
        get => DataObject.Parameters.Find(p => p.ParameterId == Context.ReferenceIDParameterId)
            .Value as int? ?? 0;
        set => DataObject.Parameters.Find(p => p.ParameterId == Context.ReferenceIDParameterId)
            .Value = value;
    }

    public int ApplicabilityGroup
    {
        get => DataObject.Parameters.Find(p => p.ParameterId == Context.ApplicabilityGroupParameterId)
            .Value as int? ?? 0;
        set => DataObject.Parameters.Find(p => p.ParameterId == Context.ApplicabilityGroupParameterId)
            .Value = value;
    }

    public string Conditions
    {
        get => DataObject.Parameters.Find(p => p.ParameterId == Context.ConditionsParameterId)
                   .Value as string ?? string.Empty;
        set => DataObject.Parameters.Find(p => p.ParameterId == Context.ConditionsParameterId)
            .Value = value;
    }
}
