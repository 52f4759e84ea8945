/*
 * Groups the one-to-many tables of a class under one node, adding a ReferenceGroup per table in
 * name order.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Tools
{
	public class ObjectsListsGroup : ToolGroup
	{
		public ObjectsListsGroup(ClassObject classObject) 
			: base(Strings.Texts.ObjectListsText)
		{
			ClassObject = classObject ?? throw new ArgumentNullException(nameof(classObject));
		}

		public ClassObject ClassObject { get; }

		public override bool IsFolder => false;

		/// <summary>
		/// Unlike the parameters group, this reports children only when the class actually has
		/// one-to-many tables.
		/// </summary>
		public override bool HasChildren => ClassObject.OneToManyTables.Count > 0;

		protected override void FillChildren()
		{
			foreach (var table in ClassObject.OneToManyTables.OrderBy(t => t.Name))
			{
				Children.Add(new ReferenceGroup(table));
			}
		}
	}
}
