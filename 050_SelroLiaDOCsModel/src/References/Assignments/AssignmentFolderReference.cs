/*
 * Defines the assignment folder reference: its class tree with the manual and search folder
 * classes, the folder object with its name field, and the manual folder object with its linked
 * assignments. The reference picks the object type from the object's class. Its nested Factory
 * builds both the reference and its class tree from a master parameter group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Assignments
{
	/// <summary>
	/// Справочник папок заданий: папки с отобранными вручную заданиями и папки-запросы.
	/// Коды свои для этой сборки (UUID версии 5 от имени поля).
	/// </summary>
	public class AssignmentFolderReference : SpecialReference<AssignmentFolderReferenceObject>
	{
		public static readonly Guid ReferenceId = new Guid("a59d8657-d280-5d46-847f-3951b1fbc680");

		public AssignmentFolderReference(ServerConnection connection) : base(connection, ReferenceId)
		{
		}

		/// <summary>
		/// Used by Factory.CreateReference; the public constructor instead takes a connection and
		/// passes ReferenceId.
		/// </summary>
		private AssignmentFolderReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		/// <summary>
		/// Hides the base property behind a cast, which throws InvalidCastException if the class
		/// tree is of another type.
		/// </summary>
		public new AssignmentFolderTypes Classes => (AssignmentFolderTypes)base.Classes;

		protected override AssignmentFolderReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			// A class that is not an AssignmentFolderType gets no object (null).
			if (!(classObject is AssignmentFolderType type))
				return null;

			// The search check comes first, so a class that inherits both keys gives a search
			// folder. Any other folder class, even one that inherits neither key, gives a manual
			// folder.
			if (type.IsSearchFolder)
				return new SearchAssignmentFolderReferenceObject(this);

			return new ManualAssignmentFolderReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<AssignmentFolderReference, AssignmentFolderTypes>
		{
			/// <summary>
			/// Internal, so factories can only be created inside this assembly.
			/// </summary>
			internal Factory()
			{
			}

			public override AssignmentFolderReference CreateReference(ParameterGroup masterGroup)
			{
				return new AssignmentFolderReference(masterGroup);
			}

			public override AssignmentFolderTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new AssignmentFolderTypes(masterGroup);
			}
		}
	}

	public class AssignmentFolderType : ClassObject
	{
		internal AssignmentFolderType(AssignmentFolderTypes owner) : base(owner)
		{
		}

		public new AssignmentFolderTypes Classes => (AssignmentFolderTypes)base.Classes;

		/// <summary>
		/// Папка-запрос.
		/// </summary>
		public bool IsSearchFolder => IsInherit(AssignmentFolderTypes.Keys.SearchFolder);

		/// <summary>
		/// Папка с заданиями, отобранными вручную.
		/// </summary>
		public bool IsManualFolder => IsInherit(AssignmentFolderTypes.Keys.ManualFolder);
	}

	public class AssignmentFolderTypes : SpecialClassTree<AssignmentFolderType>
	{
		public class Keys
		{
			public static readonly Guid ManualFolder = new Guid("766917be-689a-56aa-8625-90ed4484a20b");
			public static readonly Guid SearchFolder = new Guid("bac42453-9019-5b01-99a2-42a323096ae7");
		}

		internal AssignmentFolderTypes(ParameterGroup group) : base(group)
		{
		}

		public AssignmentFolderType ManualFolder => Find(Keys.ManualFolder);

		public AssignmentFolderType SearchFolder => Find(Keys.SearchFolder);

		/// <summary>
		/// Every class in the tree becomes an AssignmentFolderType; classGuid is not used.
		/// </summary>
		protected override AssignmentFolderType CreateClassObject(Guid classGuid)
		{
			return new AssignmentFolderType(this);
		}
	}

	/// <summary>
	/// Папка заданий.
	/// </summary>
	public class AssignmentFolderReferenceObject : SpecialReferenceObject<AssignmentFolderReference>
	{
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid("44ad98ae-5a0e-54e5-88ff-79fc1c966eb3");
		}

		internal AssignmentFolderReferenceObject(AssignmentFolderReference reference) : base(reference)
		{
		}

		public new AssignmentFolderType Class => (AssignmentFolderType)base.Class;

		/// <summary>
		/// Reads the field stored under FieldKeys.Name; the cast throws if that field holds a
		/// parameter of another type.
		/// </summary>
		public StringParameter Name => (StringParameter)this[FieldKeys.Name];
	}

	/// <summary>
	/// Папка с заданиями, отобранными вручную.
	/// </summary>
	public class ManualAssignmentFolderReferenceObject : AssignmentFolderReferenceObject
	{
		public class RelationKeys
		{
			/// <summary>
			/// The relation read by LinkedAssignments, which keeps only the linked objects that are
			/// assignments and builds a new list on each call, so changing that list does not
			/// change the relation.
			/// </summary>
			public static readonly Guid LinkedAssignments = new Guid("7083c772-57a8-5398-a4da-9bd449f5edb5");
		}

		internal ManualAssignmentFolderReferenceObject(AssignmentFolderReference reference) : base(reference)
		{
		}

		/// <summary>
		/// Задания папки.
		/// </summary>
		public List<AssignmentReferenceObject> LinkedAssignments
			=> GetObjects(RelationKeys.LinkedAssignments).OfType<AssignmentReferenceObject>().ToList();
	}
}
