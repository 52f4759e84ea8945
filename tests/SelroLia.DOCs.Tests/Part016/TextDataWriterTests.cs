/*
 * Checks the attribute helpers of the TextDataWriter base class through a subclass that records
 * what reaches its overridden members. Plain writes skip a value equal to its default and a null
 * string. Incremental mode writes even a default, canWrite false suppresses the write, and a
 * forced write always emits. Typed values arrive formatted as the expected list shows.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Data;
using Xunit;

namespace SelroLia.DOCs.Tests.Part016
{
    public class TextDataWriterTests
    {
        /// <summary>
        /// Element, attribute and raw writes append a token to Written, and the other overrides do
        /// nothing. The list therefore shows exactly which attributes and elements were emitted.
        /// </summary>
        private sealed class AttributeList : TextDataWriter
        {
            public readonly List<string> Written = new List<string>();
            public override bool IsXml => true;
            public override bool IsJson => false;
            public override void WriteStartDocument() { }
            public override void WriteEndDocument() { }
            public override void WriteStartObject(string name) { }
            public override void WriteForcedStartObject(string name) { }
            public override void WriteEndObject() { }
            public override void WriteStartArray(string name) { }
            public override void WriteEndArray() { }
            public override void WriteStartElement(string name) => Written.Add("<" + name);
            public override void WriteEndElement() => Written.Add(">");
            public override void WriteAttributeString(string name, string value) => Written.Add(name + "=" + value);
            public override void WriteAttributeString(string name, string value, string prefix, string ns) => Written.Add(prefix + ":" + name + "=" + value);
            public override void WriteElementString(string name, string value) => Written.Add(name + ":" + value);
            public override void WriteValueString(string value) { }
            public override void WriteRaw(string data) => Written.Add(data);
            public override void WriteComment(string text) { }
            public override void Flush() { }
            public override void Close() { }
            public override System.IO.Stream Output => null;
            public override void Serialize<T>(T value) => Written.Add(typeof(T).Name);
        }

        [Fact]
        public void ExportSkipsDefaultsUnlessIncrementalAndSelected()
        {
            var writer = new AttributeList();
            var guid = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");

            // The value equals its default (-1) and incremental mode is off, so nothing is
            // written.
            writer.WriteAttribute("Length", -1, -1, incrementalMode: false, canWrite: true);
            // Incremental mode writes the default too, giving the first entry "Length=-1".
            writer.WriteAttribute("Length", -1, -1, incrementalMode: true, canWrite: true);
            // canWrite false suppresses the write even in incremental mode.
            writer.WriteAttribute("Caption", "", incrementalMode: true, canWrite: false);
            // A null string is skipped.
            writer.WriteAttribute("Caption", (string)null);
            // The forced variant writes 0 without any default check.
            writer.WriteForcedAttribute("Id", 0);
            writer.WriteAttribute("Type", ParameterTypeId.Money);
            writer.WriteAttribute("Cert", guid);
            writer.WriteAttribute("Price", 1.5m);
            // The UTC DateTime is written in round-trip form ending in Z.
            writer.WriteAttribute("When", new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc));
            // A null value in incremental mode with canWrite still yields an element: a start and
            // an end with nothing between.
            writer.WriteInnerElement("UserControl", null, incrementalMode: true, canWrite: true);

            Assert.Equal(new[]
            {
                "Length=-1", "Id=0", "Type=Money", "Cert=0f8fad5b-d9cb-469f-a165-70867728950e",
                "Price=1.5", "When=2020-01-02T03:04:05.0000000Z", "<UserControl", ">",
            }, writer.Written);
        }
    }
}
