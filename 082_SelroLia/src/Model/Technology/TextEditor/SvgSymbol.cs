/*
 * Holds a named symbol with its file path and raw bytes, exposed as read-only memory over the
 * array passed in.
 */
using System;

namespace SelroLia.Model.Technology.TextEditor
{
	public class SvgSymbol
    {
        public SvgSymbol(string name, string filePath, byte[] data)
        {
            Name = name;
            FilePath = filePath;
            Data = new ReadOnlyMemory<byte>(data);
        }

        public string Name { get; }
        public string FilePath { get; }
        public ReadOnlyMemory<byte> Data { get; }
    }
}
