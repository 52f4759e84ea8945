/*
 * Checks DynamicDataTable in three ways: row rejection inside a change batch, conversion to a
 * DataTable, and a write after Optimize. Also checks DynamicData wrapping, nullable unwrapping,
 * culture-independent text and DataContract round-tripping. Finally, StreamHelper.ReadStreams must
 * split a stream that cannot seek into parts of the given lengths.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using Xunit;

namespace SelroLia.DOCs.Tests.Part014
{
    public class DynamicDataTests
    {
        [Fact]
        public void TableDropsRejectedRowsAndConvertsToDataTable()
        {
            var table = new DynamicDataTable("Objects");
            var id = table.AddColumn<int>("Id");
            // The non-generic AddColumn returns a base type, so a cast is needed to reach the
            // typed SetValue.
            var name = (DynamicDataColumn<string>)table.AddColumn("Name", typeof(string), nullable: true);

            // Rows are added and one is rejected between BeginChanges and EndChanges.
            table.BeginChanges();
            for (int i = 0; i < 4; i++)
            {
                int row = table.AddRow();
                id.SetValue(row, 10 + i);
                // Row 2 gets no name, so its nullable Name cell has to come out as DBNull.
                if (i != 2)
                    name.SetValue(row, "N" + i);
            }
            // Rejecting row 1 (Id 11) leaves Ids 10, 12 and 13. The unnamed row (Id 12) moves to
            // index 1, which is why Rows[1]["Name"] is expected to be DBNull.
            table.RejectRow(1);
            table.EndChanges();

            DataTable dataTable = table.ConvertToDataTable();

            Assert.Equal(3, table.RowCount);
            Assert.Equal(new object[] { 10, 12, 13 }, new[] { dataTable.Rows[0]["Id"], dataTable.Rows[1]["Id"], dataTable.Rows[2]["Id"] });
            Assert.Equal("N0", dataTable.Rows[0]["Name"]);
            Assert.Equal(DBNull.Value, dataTable.Rows[1]["Name"]);
            // A second EndChanges without a matching BeginChanges is expected to throw.
            Assert.Throws<InvalidOperationException>(() => table.EndChanges());
        }

        // After Optimize the trailing run becomes the column's fallback; a zero written to a
        // later row still reads back as zero.
        [Fact]
        public void ZeroWrittenAfterOptimizeReadsBack()
        {
            var table = new DynamicDataTable("Objects");
            var id = table.AddColumn<int>("Id");
            foreach (int value in new[] { 4, 7, 7 })
                id.SetValue(table.AddRow(), value);
            table.Optimize();

            int row = table.AddRow();
            // Rows 1 and 2 hold 7, so reading 7 back here would show the fallback leaking into the
            // new row; the test expects the 0 that was written.
            id.SetValue(row, 0);

            Assert.Equal(new[] { 4, 7, 7, 0 }, new[] { id.GetValue(0), id.GetValue(1), id.GetValue(2), id.GetValue(row) });
        }

        [Fact]
        public void ValuesWrapConvertAndSurviveDataContractTransfer()
        {
            // Boxing an int? that has a value boxes the plain int, so Create(object) sees an int
            // and returns Int32DynamicData.
            DynamicData wrapped = DynamicData.Create((object)(int?)5);
            Assert.IsType<Int32DynamicData>(wrapped);
            Assert.Equal(DynamicDataType.Int32, wrapped.Type);

            // The generic overload keeps the int? type, so the value is marked Nullable until
            // UnwrapNullable yields the Int32 value.
            var nullable = DynamicData.Create<int?>(7);
            Assert.Equal(DynamicDataStructureType.Nullable, nullable.StructureType);
            Assert.IsType<Int32DynamicData>(nullable.UnwrapNullable());

            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // ru-RU writes decimals with a comma, so getting "1.5" shows that GetString
                // formats without regard to the thread culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
                Assert.Equal("1.5", DynamicData.Create(1.5).GetString());
            }
            finally
            {
                // The original culture is restored even if the assert fails, so later tests on
                // this thread are unaffected.
                Thread.CurrentThread.CurrentCulture = culture;
            }

            // The serializer is declared for the base type while a byte-array instance is written,
            // so the derived type has to round-trip through it.
            var serializer = new DataContractSerializer(typeof(DynamicData));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, DynamicData.Create(new byte[] { 1, 2 }));
                // The stream is rewound to read back what was just written.
                stream.Position = 0;
                var back = (DynamicData)serializer.ReadObject(stream);
                Assert.Equal(DynamicDataType.Byte, back.Type);
                Assert.Equal(DynamicDataStructureType.Array, back.StructureType);
                Assert.Equal(new byte[] { 1, 2 }, (byte[])back);
            }
        }

        [Fact]
        public void ReadStreamsSplitsNonSeekableSourceByLengths()
        {
            // A fixed seed of 1 makes the 300000 bytes the same on every run.
            var bytes = new byte[300000];
            new Random(1).NextBytes(bytes);
            using (var source = new ForwardOnlyStream(bytes))
            {
                // The lengths 100000, 0 and 200000 add up to the whole source. The zero-length
                // part takes no bytes, so the third part must start at offset 100000.
                var parts = StreamHelper.ReadStreams(source, new[] { 100000, 0, 200000 });

                Assert.Equal(3, parts.Count);
                Assert.Equal(0, parts[1].Length);
                Assert.True(StreamHelper.EqualBytesLongUnrolled(StreamHelper.ToBytes(parts[2]), System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Skip(bytes, 100000))));
            }
        }

        private sealed class ForwardOnlyStream : MemoryStream
        {
            public ForwardOnlyStream(byte[] data) : base(data) { }
            /// <summary>
            /// Reporting CanSeek as false forces ReadStreams to read forward only, though the data
            /// is still readable.
            /// </summary>
            public override bool CanSeek => false;
        }
    }
}
