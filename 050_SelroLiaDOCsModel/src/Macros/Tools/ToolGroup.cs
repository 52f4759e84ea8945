using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Macros.Tools
{
	[Serializable]
	public class ToolGroup : IToolGroup
	{
		private static readonly IconImage _defaultIcon = IconImage.Get("Folder_small");

		/// <summary>
		/// Stays null until Children is first read, which keeps FillChildren lazy.
		/// </summary>
		private Collection<ToolGroup> _children;

		public ToolGroup()
		: this(string.Empty)
		{ }

		public ToolGroup(string name)
		{
			Name = name;
			Icon = _defaultIcon;
		}

		public ToolGroup(string name, bool hasOverloads)
			: this(name)
		{
			HasOverloads = hasOverloads;
		}

		[XmlIgnore]
		public virtual bool IsFolder
		{
			get { return true; }
		}

		[XmlIgnore]
		public virtual bool IsGroupedMethod
		{
			get { return false; }
		}

		[XmlIgnore]
		public virtual bool HasChildren
		{
			get { return Children.Count > 0; }
		}

		[XmlIgnore]
		public IconImage Icon
		{
			get;
			set;
		}

	    [XmlIgnore]
		public bool HasOverloads
		{
			get;
		}

		[XmlAttribute]
		public string Name
		{
			get;
			set;
		}

		#region Daughter elements

		/// <summary>
		/// Gets a list of child elements. There are <see cref="ToolGroup"/> and <see cref="Tool"/> instances
		/// </summary>
		/// <value>List of children</value>
		[XmlArray("Children")]
		[XmlArrayItem("ToolGroup", typeof(ToolGroup))]
		[XmlArrayItem("Tool", typeof(Tool))]
		public virtual Collection<ToolGroup> Children
		{
			get
			{
				if (_children == null)
				{
					_children = new Collection<ToolGroup>();
					// Runs once per instance; the collection is assigned first, so a FillChildren
					// that reads Children does not recurse.
					FillChildren();
				}

				return _children;
			}
		}

		/// <summary>
		/// Sorting the list of child elements. At the first place all the folders,
		/// the remaining elements are sorted by name throughout the hierarchy
		/// </summary>
		/// <param name="sortLowChildren">Do you need to sort subelements?</param>
		internal void SortChildren(bool sortLowChildren = true)
		{
			// Children is copied before clearing, because the sort reads the same collection it
			// refills.
			var x = new List<ToolGroup>(Children);
			Children.Clear();

			// false sorts before true, so folders come first; names use the default string
			// comparison.
			foreach (var group in x.OrderBy(g => !g.IsFolder).ThenBy(g => g.Name))
			{
				Children.Add(group);
			}

			if (!sortLowChildren)
			{
				return;
			}

			foreach (var child in Children)
			{
				// Child calls use the default true, so the whole subtree below is sorted.
				child.SortChildren();
			}
		}

		/// <summary>
		/// Filling in the list of child elements
		/// </summary>
		protected virtual void FillChildren()
		{
		}

		#endregion Daughter elements

		public ToolGroup FindByName(string name)
		{
			// Returns null until Children has been read, and looks only at direct children.
			return _children?.FirstOrDefault(e => e.Name == name);
		}

		/// <summary>
		/// Equality is by Name only; a null name hashes to -1.
		/// </summary>
		public override int GetHashCode()
		{
			return Name?.GetHashCode() ?? -1;
		}

		public override bool Equals(object obj)
		{
			// Tools whose names collide in hash are treated as equal, so different names can
			// compare equal.
			return obj is ToolGroup group && GetHashCode() == obj.GetHashCode();
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
