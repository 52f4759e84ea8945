/*
 * Represents one class in the macro tool tree and builds its subtree: a parameters group always, a
 * links group and an objects-lists group only when the class has links or one-to-many tables, then
 * one ClassObjectTool per child class, which repeats the same structure one level down.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Model.Macros.Tools
{
	public class ClassObjectTool : GuidTool
	{
		public ClassObjectTool(ClassObject classObject)
			: base(classObject.Name, classObject.Name, classObject.Guid)
		{
			ClassObject = classObject ?? throw new ArgumentNullException(nameof(classObject));
			CursorPosition = 0;
			Icon = classObject.Icon;
		}

		public ClassObject ClassObject { get; }

		protected override void FillChildren()
		{
			Children.Add(new ClassObjectParametersGroup(ClassObject));
			
			if (ClassObject.GetLinks().Count > 0)
			{
			   Children.Add(new ClassObjectLinksGroup(ClassObject));
			}

			if (ClassObject.OneToManyTables.Count > 0)
			{
			   Children.Add(new ObjectsListsGroup(ClassObject));
			}

			foreach (var childObject in ClassObject.ChildClasses)
			{
				Children.Add(new ClassObjectTool(childObject));
			}
		}
	}
}
