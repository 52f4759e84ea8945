/*
 * Resolves the parameters of an applicability records group to their integer ids, so callers can
 * address them by number. The constructor looks up each of fifteen fixed parameter GUIDs in the
 * supplied group and stores the found id, or 0, in the dictionary inherited from DataContextBase.
 * It then calls ValidateParameters, which throws if any entry is 0. Once construction succeeds,
 * every property reads a nonzero id straight from that dictionary.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Applicability.Contexts
{
    /// <summary>
    /// An instance can only exist with a complete set of nonzero ids, because the constructor
    /// throws otherwise; nothing in this class changes the dictionary afterwards.
    /// </summary>
    internal class ApplicabilityRecordsDataContext : DataContextBase
    {
        /// <summary>
        /// The same GUIDs serve as lookup keys into the group and as keys of the dictionary, so
        /// each property reads the entry that was filled for its own GUID.
        /// </summary>
        private static class Parameters
        {
            public static readonly Guid ProjectID = new Guid( "23f7e59a-bf96-4f02-a3f9-c5bc70f226ab" );
            public static readonly Guid ProductID = new Guid( "005747c7-7960-4fb3-ad33-b6298b6912a3" );
            public static readonly Guid Modification = new Guid( "398bfe77-0181-403b-ad5b-6f6ec83cc9c5" );
            public static readonly Guid LinkedObjectID = new Guid( "aacc2fc4-ac99-4d06-bd6c-a76f3256b1f8" );
            public static readonly Guid ReferenceID = new Guid( "ed965205-2393-46de-84d2-63e6d2a3c873" );
            public static readonly Guid StructureVariantID = new Guid( "dd593a1a-0c59-4bab-bc12-ba400fbd82d6" );
            public static readonly Guid ApplicabilityGroup = new Guid( "847b6d4c-24bc-4bc6-afbc-e1033b920683" );
            public static readonly Guid StartActionDate = new Guid( "54149bf2-7713-4b30-bbdd-af82c5805264" );
            public static readonly Guid EndActionDate = new Guid( "40bd4d7f-2bdb-4f4a-a443-3e3a512917f1" );
            public static readonly Guid StartVersionOfRange = new Guid( "63b1485b-91ec-48b6-ae6a-071aa54402ce" );
            public static readonly Guid EndVersionOfRange = new Guid( "78db5813-61a4-4512-b61f-db03b3be4587" );
            public static readonly Guid StartNumberOfRange = new Guid( "dfc0ba12-d4ef-4152-b1c7-6c0a05b6583c" );
            public static readonly Guid EndNumberOfRange = new Guid( "48e29d9f-2a7e-4167-9c5e-bec18650b7d0" );
            public static readonly Guid ApplicabilityAction = new Guid( "60f3c931-d91a-413d-8900-f39c101898e2" );
            public static readonly Guid UseNumberRanges = new Guid( "b01df0ab-6774-445d-af6e-5bb945c687ca" );
        }

        /// <summary>
        /// recordsGroup must not be null, since its Parameters list is read for every entry. A
        /// missing parameter does not throw here: it is recorded as 0 and reported by the
        /// validation step.
        /// </summary>
        public ApplicabilityRecordsDataContext(ParameterGroup recordsGroup)
            : base()
        {
            // Each entry takes the Key.Id of the parameter found by GUID. When Find yields null,
            // the null-conditional chain gives null and ?? substitutes 0. A parameter that is
            // present but has Key.Id 0 therefore looks the same as a missing one. For example, if
            // the group lacks EndNumberOfRange, that entry becomes 0.
            _parametersDictionary = new Dictionary<Guid, int>
            {
                { Parameters.ProjectID, recordsGroup.Parameters.Find( Parameters.ProjectID )?.Key.Id ?? 0 },
                { Parameters.ProductID, recordsGroup.Parameters.Find( Parameters.ProductID )?.Key.Id ?? 0 },
                { Parameters.Modification, recordsGroup.Parameters.Find( Parameters.Modification )?.Key.Id ?? 0 },
                { Parameters.LinkedObjectID, recordsGroup.Parameters.Find( Parameters.LinkedObjectID )?.Key.Id ?? 0 },
                { Parameters.ReferenceID, recordsGroup.Parameters.Find( Parameters.ReferenceID )?.Key.Id ?? 0 },
                { Parameters.StructureVariantID, recordsGroup.Parameters.Find( Parameters.StructureVariantID )?.Key.Id ?? 0 },
                { Parameters.ApplicabilityGroup, recordsGroup.Parameters.Find( Parameters.ApplicabilityGroup )?.Key.Id ?? 0 },
                { Parameters.StartActionDate, recordsGroup.Parameters.Find( Parameters.StartActionDate )?.Key.Id ?? 0 },
                { Parameters.EndActionDate, recordsGroup.Parameters.Find( Parameters.EndActionDate )?.Key.Id ?? 0 },
                { Parameters.StartVersionOfRange, recordsGroup.Parameters.Find( Parameters.StartVersionOfRange )?.Key.Id ?? 0 },
                { Parameters.EndVersionOfRange, recordsGroup.Parameters.Find( Parameters.EndVersionOfRange )?.Key.Id ?? 0 },
                { Parameters.StartNumberOfRange, recordsGroup.Parameters.Find( Parameters.StartNumberOfRange )?.Key.Id ?? 0 },
                { Parameters.EndNumberOfRange, recordsGroup.Parameters.Find( Parameters.EndNumberOfRange )?.Key.Id ?? 0 },
                { Parameters.ApplicabilityAction, recordsGroup.Parameters.Find( Parameters.ApplicabilityAction )?.Key.Id ?? 0 },
                { Parameters.UseNumberRanges, recordsGroup.Parameters.Find( Parameters.UseNumberRanges )?.Key.Id ?? 0 }
            };

            // Must run after the dictionary is filled. In the example above it throws a
            // ParameterNotFound fault whose message lists the EndNumberOfRange GUID, so a
            // half-filled context never leaves the constructor.
            ValidateParameters();
        }

        /// <summary>
        /// Each property indexes the dictionary by its GUID. The initializer adds all fifteen keys,
        /// so these reads cannot hit a missing key.
        /// </summary>
        public int ProjectIDParameterId => _parametersDictionary[ Parameters.ProjectID ];
        public int ProductIDParameterId => _parametersDictionary[ Parameters.ProductID ];
        public int ModificationParameterId => _parametersDictionary[ Parameters.Modification ];
        public int LinkedObjectIDParameterId => _parametersDictionary[ Parameters.LinkedObjectID ];
        public int ReferenceIDParameterId => _parametersDictionary[ Parameters.ReferenceID ];
        public int StructureVariantIDParameterId => _parametersDictionary[ Parameters.StructureVariantID ];
        public int ApplicabilityGroupParameterId => _parametersDictionary[ Parameters.ApplicabilityGroup ];
        public int StartActionDateParameterId => _parametersDictionary[ Parameters.StartActionDate ];
        public int EndActionDateParameterId => _parametersDictionary[ Parameters.EndActionDate ];
        public int StartVersionOfRangeParameterId => _parametersDictionary[ Parameters.StartVersionOfRange ];
        public int EndVersionOfRangeParameterId => _parametersDictionary[ Parameters.EndVersionOfRange ];
        public int StartNumberOfRangeParameterId => _parametersDictionary[ Parameters.StartNumberOfRange ];
        public int EndNumberOfRangeParameterId => _parametersDictionary[ Parameters.EndNumberOfRange ];
        public int ApplicabilityActionParameterId => _parametersDictionary[ Parameters.ApplicabilityAction ];
        public int UseNumberRangesParameterId => _parametersDictionary[ Parameters.UseNumberRanges ];
    }
}
