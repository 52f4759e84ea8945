/*
 * Lists the value types a process variable can hold. These run from plain values such as String,
 * Decimal and Guid to system kinds such as Class, Stage and Filter, with String at 0.
 */
using System;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public enum ProcessVariableType
    {
        String,
        Integer,
        Long,
        DateTime,
        Float,
        Double,
        Decimal,
        Boolean,
        Guid,
        ReferenceObject,
        Duration,
        Reference,
        Class,
        Stage,
        SignatureType,
        AccessGroup,
        ParameterPath,
        LinkPath,
        DynamicType,
        Filter,
        HierarchyLink
    }
}
