/*
 * Turns the parameter values of a conversion task reference object into a flat list of
 * ConversionOptions. When the task has a linked conversion format object, that object's options
 * are appended too. ReadCore filters and maps either object, and IsSkipGroup excludes two fixed
 * parameter groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.FileConversionShared.WorkerModels;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ConversionTaskQueue;

namespace SelroLia.DOCs.FileConversionService.Services
{
    internal static class ConversionParametersReader
    {
        private static readonly Guid _conversionTaskParametersGroup = new Guid("25867924-BD1A-4608-871D-6D1F304DB1D8");
        private static readonly Guid _conversionTaskMainGroup = new Guid("93E60269-1440-4371-A734-430115E0DF00");

        public static List<ConversionOptions> Read(ConversionTaskReferenceObject conversionTaskReferenceObject)
        {
            var conversionOptions = ReadCore(conversionTaskReferenceObject);

            if (conversionTaskReferenceObject.ConversionFormatObject == null)
            {
                // Without a format object, only the task's own options are returned.
                return conversionOptions;
            }

            var formatOptions = ReadCore(conversionTaskReferenceObject.ConversionFormatObject);
            // Format options follow task options, so a name present in both appears twice, with
            // the task's entry first.
            conversionOptions.AddRange(formatOptions);

            return conversionOptions;
        }

        private static List<ConversionOptions> ReadCore(ReferenceObject referenceObject)
        {
            // A value is kept if its group is a one-to-one table group, or if it is a non-system
            // parameter of a group with no master group. In both cases the group must not be one
            // of the skipped ones and the value must be non-null. Each kept value is stored as its
            // string form together with the assembly-qualified name of its runtime type.
            return referenceObject.ParameterValues
                .Where(p =>
                    (p.ParameterInfo.Group.IsTableOneToOne ||
                    (p.ParameterInfo.Group.MasterGroup == null && !p.ParameterInfo.IsSystem)) &&
                    !IsSkipGroup(p.ParameterInfo.Group.Guid) && p.Value != null)
                .Select(p => new ConversionOptions
                {
                    Name = p.ParameterInfo.Name,
                    FieldName = p.ParameterInfo.FieldName,
                    Value = p.Value.ToString() ?? string.Empty,
                    ValueType = p.Value.GetType().AssemblyQualifiedName ?? string.Empty
                })
                .ToList();
        }

        private static bool IsSkipGroup(Guid guid) =>
            guid == _conversionTaskParametersGroup ||
            guid == _conversionTaskMainGroup;
    }
}
