/*
 * Checks ValuesHelper's conversions of database values. DBNull or unparsable input returns the
 * supplied default. Longs, numeric and Guid strings, Guid byte arrays and "1" convert to the
 * requested type.
 */
using System;
using SelroLia.DOCs.Common;
using Xunit;

namespace SelroLia.DOCs.Tests.Part014
{
    public class ValuesHelperTests
    {
        [Fact]
        public void DatabaseValuesConvertOrFallBackToDefault()
        {
            var guid = Guid.NewGuid();

            Assert.Equal(7, ValuesHelper.GetInt32Value(DBNull.Value, 7));
            Assert.Equal(42, ValuesHelper.GetInt32Value(42L, 0));
            Assert.Equal(1.5, ValuesHelper.GetDoubleValue("1.5", 0));
            Assert.Equal(guid, ValuesHelper.GetGuidValue(guid.ToString(), Guid.Empty));
            Assert.Equal(guid, ValuesHelper.GetGuidValue(guid.ToByteArray(), Guid.Empty));
            Assert.True(ValuesHelper.GetBooleanValue("1", false));
            Assert.Equal(-1, ValuesHelper.GetInt32Value("not a number", -1));
            // The integer 1 converts to DatabaseServerType.Oracle, with the target type taken from
            // the default's type.
            Assert.Equal(SelroLia.DOCs.Common.DatabaseServerType.Oracle, ValuesHelper.Convert(1, SelroLia.DOCs.Common.DatabaseServerType.SqlServer));
        }
    }
}
