/*
 * Adds a ReferenceInfo for a parameter group to a list and returns whether it did. The group is
 * skipped, with false, in three cases: none of its parameters can be masked, the list already
 * holds a group with the same numeric id, or building the ReferenceInfo throws
 * InvalidOperationException because the table or its identity field is absent.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DbObfuscatorCore.Classes;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DbObfuscatorCore.Extensions
{
    internal static class ReferenceInfoExtension
    {
        #region Methods
        internal static Boolean TryAddGroup(this List<ReferenceInfo> collection, DatabaseGateway database, ParameterGroup parameterGroup, DdoSettings setting)
        {
            ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup);
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);
            ArgumentsValidator.ThrowIfCollectionIsNull(collection);

            var parameterCollection = parameterGroup.Parameters;

            if (parameterCollection.Exists(delegate(ParameterInfo parameter) { return parameter.CanObfuscate(setting); }) == false)
                return false;

            // Duplicates are found by the numeric PrimaryKey Id, not by the whole Key that
            // ReferenceInfo.Equals compares.
            if (collection.Exists(delegate(ReferenceInfo reference) { return ((PrimaryKey)reference.Key).Id == ((PrimaryKey)parameterGroup.Key).Id; }) == true)
                return false;

            try
            {
                var newReferenceInfo = new ReferenceInfo(database, parameterGroup, setting);
                collection.Add(newReferenceInfo);

                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
        #endregion
    }
}
