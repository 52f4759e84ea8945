/*
 * Describes an object's stage system parameter and translates between the forms a stage value can
 * take: a Stage object, an int id, a Guid, a name string or a ReferencePath. FindStage resolves
 * ids, Guids and names against Group.Connection. It is handed to the base helpers
 * ConvertTermValueCore and TryConvertTermValue for serialization, term conversion, server term
 * values and validation. ReferencePath values skip this lookup and go to the base implementation.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Stages;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    internal class StageParameterInfo : SystemParameterInfo
    {
        public StageParameterInfo(ParameterGroup group)
            : base(group)
        {
        }

        public override System.Guid Guid
        {
            get { return new System.Guid("8607C21E-C550-43D9-AFA4-59E81DF50B4B"); }
        }

        public override ParameterType Type
        {
            get { return ParameterType.NVarChar; }
        }

        public override int Length
        {
            get { return -1; }
        }

        public override string Name
        {
            get { return Texts.Stage; }
        }

        public override string Comment
        {
            get { return Texts.ObjectStage; }
        }

        public override SystemParameterType SystemType
        {
            get { return SystemParameterType.Stage; }
        }

        public override List<ComparisonOperator> GetComparisonOperators() =>
            new List<ComparisonOperator>
            {
                ComparisonOperator.Equal,
                ComparisonOperator.NotEqual,
                ComparisonOperator.IsOneOf, 
                ComparisonOperator.IsNotOneOf,
            };

        public override string SerializeValue(object value, ObjectSerializationMode mode)
        {
            // ConvertTermValueCore resolves the value through FindStage; when it gives null,
            // nothing is serialized.
            Stage stage = ConvertTermValueCore(value, true, FindStage);

            if (stage == null)
                return null;

            // ObjectSerializationMode.Name writes the stage name; any other mode writes its Guid
            // string.
            return mode == ObjectSerializationMode.Name
                ? stage.Name
                : stage.Guid.ToString();
        }

        internal override object ConvertTermValue(object value)
        {
            if (value == null)
                return null;

            // The boolean result is discarded; the method returns whatever TryConvertTermValue
            // left in value.
            TryConvertTermValue(ref value, false, FindStage);
            return value;
        }

        public override object ParseValue(string value)
        {
            return !string.IsNullOrEmpty(value)
                ? Stage.Find(Group.Connection, value)
                : null;
        }

        internal override object GetServerTermValue(object value)
        {
            // A null term value becomes the integer 0 rather than null.
            if (value is null)
                return 0;

            if (value is ReferencePath)
                return base.GetServerTermValue(value);

            // Other values are resolved to a Stage and sent as its integer Id; when no stage
            // matches, the null-conditional yields null.
            return ConvertTermValueCore(value, FindStage)?.Id;
        }

        internal override bool IsValidTermValue(object value, Term term, bool throwOnError)
        {
            if (value is ReferencePath)
                return base.IsValidTermValue(value, term, throwOnError);

            // The value is converted in place through FindStage, and only then checked against the
            // Stage type.
            if (!TryConvertTermValue(ref value, throwOnError, FindStage))
                return false;

            return IsValidTermValue(value, term, typeof(Stage), true, throwOnError);
        }

        private Stage FindStage(object value)
        {
            // Ints are looked up as ids and Guids as Guids. Anything else, for example a stage
            // name string, is looked up by its ToString() text, which throws on a null value.
            if (value is int id)
                return Stage.Find(Group.Connection, id);

            if (value is System.Guid guid)
                return Stage.Find(Group.Connection, guid);

            return Stage.Find(Group.Connection, value.ToString());
        }
    }
}
