/*
 * Declares the parent system parameter as an unbounded text column marked as a system key and
 * excluded from search support. Its comment reuses its name, and terms on it offer only equality
 * and set-membership operators.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    internal class ParentParameterInfo : SystemParameterInfo
    {
        public ParentParameterInfo(ParameterGroup group)
            : base(group)
        {
        }

        public override Guid Guid
        {
            get { return new Guid("49D4CA0B-4629-4874-BCDE-963FB8CFC5B9"); }
        }

        public override ParameterType Type
        {
            get { return ParameterType.NVarChar; }
        }

        public override int Length
        {
            // -1 replaces the base Type.MaxSize; the other unbounded text system parameters in
            // these files use the same value.
            get { return -1; }
        }

        public override string Name
        {
            get { return Texts.ParentParameter; }
        }

        public override string Comment
        {
            get { return Name; }
        }

        public override SystemParameterType SystemType
        {
            get { return SystemParameterType.Parent; }
        }

        public override bool IsSystemKey
        {
            get { return true; }
        }

        public override bool SupportsSearch
        {
            get { return false; }
        }

        public override List<ComparisonOperator> GetComparisonOperators()
        {
            // A new list is built on each call, so a caller can change the returned list without
            // affecting later calls.
            return new List<ComparisonOperator> { ComparisonOperator.Equal, ComparisonOperator.NotEqual, ComparisonOperator.IsOneOf, ComparisonOperator.IsNotOneOf };
        }
    }
}
