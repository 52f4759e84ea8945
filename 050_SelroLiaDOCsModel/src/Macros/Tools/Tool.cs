/*
 * Leaf tool holding a code snippet and a cursor offset, both serialized to XML while ElementName
 * is not. The shorter constructors default to an empty name and code and an offset of 0.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Macros.Tools
{
	[Serializable]
	public class Tool : ToolGroup
	{
		public Tool()
		: this(string.Empty)
		{ }

		public Tool(string name)
		: this(name, string.Empty)
		{ }

		public Tool(string name, string code)
		: this(name, code, 0)
		{ }

		public Tool(string name, string code, int cursorPosition)
			: base(name)
		{
			Code = code;
			CursorPosition = cursorPosition;
			Icon = IconImage.Get("Paste_small");
		}

		[XmlElement]
		public string Code
		{
			get;
			set;
		}

		[XmlAttribute]
		public int CursorPosition
		{
			get;
			set;
		}

		[XmlIgnore]
		public string ElementName
		{
			get;
			set;
		}

		/// <summary>
		/// Not a folder, so SortChildren places tools after folders.
		/// </summary>
		public override bool IsFolder
		{
			get { return false; }
		}

		public override bool IsGroupedMethod
		{
			get { return HasChildren; }
		}
	}
}
