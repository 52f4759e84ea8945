/*
 * Specializes the reference-object import for a given list of object Ids under a parent Id. The
 * base additional-parameter step is replaced by a one-time lookup of two parameter groups and two
 * parameters, each found by a fixed GUID. When an object in the operation group is linked to an
 * object in the step group, the step's text value is copied into its custom text parameter if that
 * parameter is missing or empty. The base class then links the two objects.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using static SelroLia.DOCs.Converter.Legacy.LegacyGroups;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Import;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.Converter.Actions
{
    class ImportTPObjectsAction : ImportRefrenceObjectsAction
    {
        /// <summary>
        /// These four Ids are set by Initialize. _customTextParameterId stays 0 until every lookup
        /// succeeds, and that 0 both disables the copy in AddLinkedObject and makes Initialize try
        /// again.
        /// </summary>
        private int _operationGroupId;
        private int _stepGroupId;
        private int _textParameterId;
        private int _customTextParameterId;
        public ImportTPObjectsAction(DatabaseGateway sourceDatabase, int sourceRefrence, Guid sourceGroupGuid, string caption, SelroLia.DOCs.DatabaseObjects.Import.ImportContext context, bool objectAccess, Guid destinationGroupGuid, int multiDestination, int parentId, List<int> listIds) :
            base(sourceDatabase, sourceRefrence, sourceGroupGuid, caption, context, objectAccess, destinationGroupGuid, multiDestination)
        {
            // Sets base-class fields: the parent Id, the _isTP flag and the list of Ids to import.
            this._parentId = parentId;
            this._isTP = true;
            this._tpIdList = listIds;

        }
        protected override int SetObjectAdditionalParameters(DbDataReader Refsreader, LegacyGroup SourceGroup, GroupDocs11 ParPlaces, SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceGateway referenceGateway, ParameterGroupCollection groups, List<ReferenceDataObject> dataObjects, ReferenceDataObject dataObject, ReferenceClassesInfo classes, int NewGroupId, int defaultGroupclassID, int OldGroupID, ParameterGroup PG, bool raiseMessage)
        {
            // Each call runs Initialize, which returns at once after its first success. The result
            // is ignored, and 0 is always returned.
            this.Initialize(groups);
            return 0;
        }
        protected override void AddLinkedObject(ReferenceDataObject dataObject, ReferenceDataObject LinkeddataObject)
        {
            // Group and parameter Ids are compared by absolute value, so negated Ids still match.
            if (this._customTextParameterId > 0 && Math.Abs(dataObject.GroupId) == this._operationGroupId && Math.Abs(LinkeddataObject.GroupId) == this._stepGroupId)
            {
                var textParamter = LinkeddataObject.Parameters.Find(p => Math.Abs(p.ParameterId) == this._textParameterId);
                if (textParamter != null)
                {
                    var customTextParameter = LinkeddataObject.Parameters.Find(p => Math.Abs(p.ParameterId) == this._customTextParameterId);
                    if (customTextParameter == null)
                        LinkeddataObject.Parameters.Add(new Parameter(textParamter.ParameterId > 0 ? this._customTextParameterId : -this._customTextParameterId, textParamter.Value));
                    else if (customTextParameter.Value == null || customTextParameter.Value.ToString().Length == 0)
                        customTextParameter.Value = textParamter.Value;
                }
            }

            // Base linking runs whether or not any value was copied.
            base.AddLinkedObject(dataObject, LinkeddataObject);
        }
        private bool Initialize(ParameterGroupCollection groups)
        {
            // A positive custom Id means every lookup has already succeeded.
            if (this._customTextParameterId > 0)
                return true;
            var storageTechProcessGroup = groups.Find(new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93"));
            var storageTechStepGroup = groups.Find(new Guid("EDC9F590-1B93-485E-B628-13DD41F01541"));
            // If either group is missing, nothing is stored and false is returned, so a later call
            // retries.
            if (storageTechProcessGroup != null && storageTechStepGroup != null)
            {
                this._operationGroupId = storageTechProcessGroup.Key.Id;
                this._stepGroupId = storageTechStepGroup.Key.Id;
                var textParamterInfo = storageTechStepGroup.Parameters.Find(new Guid("96BA3751-0EF6-4AAC-BED7-B8D07754C165"));
                var customTextParameterInfo = storageTechStepGroup.Parameters.Find(new Guid("852D8879-D7B6-4711-9791-4D562E3CAF95"));
                if (textParamterInfo != null && customTextParameterInfo != null)
                {
                    this._textParameterId = textParamterInfo.Key.Id;
                    this._customTextParameterId = customTextParameterInfo.Key.Id;
                    return true;
                }
            }
            return false;
        }
    }
}
