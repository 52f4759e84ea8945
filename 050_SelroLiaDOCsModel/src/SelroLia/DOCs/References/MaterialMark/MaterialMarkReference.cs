/*
 * Models the material mark reference: the reference bound to one fixed reference GUID, its object
 * type, the class type and the class tree. When an object is needed for a class,
 * CreateReferenceObjectForClass picks AbstractMarkReferenceObject for classes inheriting the
 * abstract mark key and the plain object type otherwise. The nested Factory builds the reference
 * and its class tree from a master parameter group, through constructors no other outside code can
 * reach. Objects reach related records through the GUIDs in RelationKeys. Add and Remove helpers
 * delegate to the base linked-object methods, and Create helpers make new objects in the physical
 * properties and chemical structure links.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.References.MaterialsVisualProperties;

namespace SelroLia.DOCs.References.MaterialMark
{
	#region Ссылка
	/// <summary>
	/// Ties the generic reference base to MaterialMarkReferenceObject, so objects it produces are
	/// of that type or a subclass.
	/// </summary>
	public class MaterialMarkReference : SpecialReference<MaterialMarkReferenceObject>
	{
		[Obsolete]
		public MaterialMarkReference()
			: base(new Guid("29d98631-8d3e-4db1-b81e-eb37435a0c80"))
		{
		}
		
		/// <summary>
		/// Uses the same GUID literal as the parameterless constructor, so both constructors bind
		/// to the same reference; the two must be kept identical.
		/// </summary>
		public MaterialMarkReference(ServerConnection connection)
			: base(connection, new Guid("29d98631-8d3e-4db1-b81e-eb37435a0c80"))
		{
		}

		/// <summary>
		/// Private, so reaching it from a master group goes only through Factory.CreateReference.
		/// </summary>
		private MaterialMarkReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		/// <summary>
		/// Hides the base Classes with a typed view. The cast holds when the base tree is a
		/// MaterialMarkTypes, which Factory.CreateClassTree supplies.
		/// </summary>
		public new MaterialMarkTypes Classes
		{
			get { return (MaterialMarkTypes)base.Classes; }
		}

		/// <summary>
		/// Returns null when the class is not a MaterialMarkType. Otherwise it returns the subclass
		/// with field accessors for classes where IsAbstractMaterialMark is true, and the plain
		/// object for the rest. For example, a class inheriting only the Folder key gets
		/// MaterialMarkReferenceObject.
		/// </summary>
		protected override MaterialMarkReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			MaterialMarkType markType = classObject as MaterialMarkType;

			if (markType == null)
				return null;

			// This test has to run before the final return. Both types satisfy the generic
			// parameter, so without it every object would lose the field accessors.
			if (markType.IsAbstractMaterialMark)
				return new AbstractMarkReferenceObject(this);

			return new MaterialMarkReferenceObject(this);
		}

		/// <summary>
		/// Internal constructor keeps creation of factories inside the assembly; the two overrides
		/// pair the reference with its typed class tree.
		/// </summary>
		public class Factory : SpecialReferenceFactory<MaterialMarkReference, MaterialMarkTypes>
		{
			internal Factory()
			{
			}

			/// <summary>
			/// Only way to reach the private group-based constructor.
			/// </summary>
			public override MaterialMarkReference CreateReference(ParameterGroup masterGroup)
			{
				return new MaterialMarkReference(masterGroup);
			}

			/// <summary>
			/// Supplies the tree that the Classes cast on the reference relies on.
			/// </summary>
			public override MaterialMarkTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new MaterialMarkTypes(masterGroup);
			}
		}
	}
	#endregion
	#region Свойства объектов справочника
	/// <summary>
	/// Base object for every material mark. It holds the field and relation key tables and wraps
	/// the links as typed collections and helpers.
	/// </summary>
	public class MaterialMarkReferenceObject : SpecialReferenceObject<MaterialMarkReference>
	{
		internal MaterialMarkReferenceObject(MaterialMarkReference reference)
			: base(reference)
		{
		}

		/// <summary>
		/// Typed view of the class; the cast relies on CreateClassObject building only
		/// MaterialMarkType instances.
		/// </summary>
		public new MaterialMarkType Class
		{
			get { return (MaterialMarkType)base.Class; }
		}

		#region Ключи полей дополнительной информации объекта
		/// <summary>
		/// Содержит ключи полей дополнительной информации объектов справочника.
		/// </summary>
		public class FieldKeys
		{
			/// <summary>
			/// GUIDs identifying the fields read by AbstractMarkReferenceObject. Changing one makes
			/// its getter look up a different field.
			/// </summary>
			public static readonly Guid Name = new Guid("c7a0352d-4a29-4112-8e0e-0966e632f815");
			public static readonly Guid Mark = new Guid("3fbd153e-096f-44b3-acc2-0613c8091047");
			public static readonly Guid NTDType = new Guid("868da86b-a6bf-4fb2-8515-c0d6c7ab767e");
			public static readonly Guid NTDCode = new Guid("f7af6da5-9fd6-46d9-80c8-f686f743eec2");
			public static readonly Guid Code = new Guid("3337fcc1-856e-41d9-a1bf-1206ef6fbd02");
			public static readonly Guid Description = new Guid("814bc54f-b798-4ab1-bad3-997ce3466753");
			public static readonly Guid IsCoating = new Guid("11a96109-ee05-4230-82a8-2b660457ca8f");
			public static readonly Guid OKPCode = new Guid("d34beba4-cae6-4083-8c3f-07425be4a831");
			public static readonly Guid Density = new Guid("221cc2ce-1e11-493e-b8bf-b3beaeeef870");
			public static readonly Guid HeatConductivity = new Guid("88f2afc6-1d48-4b63-bae9-781576fb2494");
			public static readonly Guid HeatCapacity = new Guid("aabe04da-0b09-4fe2-9b95-b5c8aa6e7158");
			public static readonly Guid HeatExpansionLinear = new Guid("dc9345d2-4da2-48d9-8cf8-359b98a6519a");
			public static readonly Guid HeatExpansionVolume = new Guid("6fe4a736-129b-45e4-bf0a-93ad804759e3");
			public static readonly Guid ElectroConductivity = new Guid("c351fe8a-c9dd-4a6d-a9a0-01b9af6452c2");
			public static readonly Guid KickViscosity = new Guid("3a3bf565-fae6-47eb-a7c5-dea65de1d803");
			public static readonly Guid HB = new Guid("e977b7b7-87df-43ce-8966-876ac1f1e7be");
			public static readonly Guid HR = new Guid("24917885-fc06-4585-8b74-fc37ff34fba3");
			public static readonly Guid HV = new Guid("00afa3ef-385d-4d33-b5df-88314653bc62");
			public static readonly Guid SpinSoundness = new Guid("eb16bc0b-dd40-44cd-a329-5d94a104347f");
			public static readonly Guid BreakSoundness = new Guid("14cdbdab-01b1-41a1-9b14-c82a0dc032ab");
			public static readonly Guid DielectricSoundness = new Guid("7a896d92-f4de-490d-aedf-e3c888cba463");
		}
		#endregion
		
		#region Ключи связей объекта
		/// <summary>
		/// Содержит ключи связей объекта со связанными объектами.
		/// </summary>
		public class RelationKeys
		{
			/// <summary>
			/// Link identifiers used by the accessors and helpers below. PhysicalProperties and the
			/// chemical structure link also serve the Create methods, and VisualProperties is the
			/// one to-one link.
			/// </summary>
			public static readonly Guid PhysicalProperties = new Guid("ae609957-7848-4295-928e-f4ccac0a3ff9");
			public static readonly Guid VisualProperties = new Guid("6bebbea9-a5a7-4232-8276-11f6e621c414");
			public static readonly Guid MaterialInterChangeLink = new Guid("cb0f5ec0-0505-44ef-84b3-9ef46270eeaf");
			public static readonly Guid MaterialIncompatibilityLink = new Guid("72187e12-45a1-459c-be25-7da446c110c5");
			public static readonly Guid MaterialWeldabilityLink = new Guid("83868327-41fa-4ded-ae13-6b4d09eb2262");
			public static readonly Guid MaterialChemicalStructure = new Guid("432b8601-d808-44fd-9bd9-02f226c8af07");
			public static readonly Guid MaterialMarkLinksAssortment = new Guid("dd148ccd-2719-4646-a798-59023da12c12");
			public static readonly Guid MaterialLinksMark = new Guid("43300b75-129e-4f62-b5c2-81c4d84ede03");
			public static readonly Guid PartMaterial = new Guid("411799fa-de94-48e0-8795-eec4d8ef9069");
		}
		#endregion
		
		/// <summary>
		/// Each to-many accessor returns the Objects collection of the link found by its key on
		/// every call.
		/// </summary>
		public ReferenceObjectCollection PhysicalProperties
		{
			get { return this.Links.ToMany[RelationKeys.PhysicalProperties].Objects; }
		}

		/// <summary>
		/// The getter uses as, so it yields null both when nothing is linked and when the linked
		/// object is of another type. The setter hands the value straight to SetLinkedObject.
		/// </summary>
		public MaterialsVisualPropertiesReferenceObject VisualProperties
		{
			get { return this.Links.ToOne[RelationKeys.VisualProperties].LinkedObject as MaterialsVisualPropertiesReferenceObject; }
			set { this.Links.ToOne[RelationKeys.VisualProperties].SetLinkedObject(value); }
		}

		public ReferenceObjectCollection MaterialInterChangeLink
		{
			get { return this.Links.ToMany[RelationKeys.MaterialInterChangeLink].Objects; }
		}

		public ReferenceObjectCollection MaterialIncompatibilityLink
		{
			get { return this.Links.ToMany[RelationKeys.MaterialIncompatibilityLink].Objects; }
		}

		public ReferenceObjectCollection MaterialWeldabilityLink
		{
			get { return this.Links.ToMany[RelationKeys.MaterialWeldabilityLink].Objects; }
		}

		public ReferenceObjectCollection MaterialChemicalStructure
		{
			get { return this.Links.ToMany[RelationKeys.MaterialChemicalStructure].Objects; }
		}

		public ReferenceObjectCollection MaterialMarkLinksAssortment
		{
			get { return this.Links.ToMany[RelationKeys.MaterialMarkLinksAssortment].Objects; }
		}
		
		public ReferenceObjectCollection MaterialLinksMark
		{
			get { return this.Links.ToMany[RelationKeys.MaterialLinksMark].Objects; }
		}

		public ReferenceObjectCollection PartMaterial
		{
			get { return this.Links.ToMany[RelationKeys.PartMaterial].Objects; }
		}

		/// <summary>
		/// Creates a new list object of the class given by GUID through the base CreateListObject
		/// for the PhysicalProperties link.
		/// </summary>
		public ReferenceObject CreatePhysicalProperties(Guid listObjectClass)
		{
			return this.CreateListObject(RelationKeys.PhysicalProperties, listObjectClass);
		}
		
		/// <summary>
		/// The ClassObject overload instead asks the link's own LinkReference to create the object.
		/// It is a separate route from the GUID overload above.
		/// </summary>
		public ReferenceObject CreatePhysicalProperties(ClassObject listObjectClass)
		{
			return this.Links.ToMany[RelationKeys.PhysicalProperties].LinkReference.CreateReferenceObject(listObjectClass);
		}
		
		/// <summary>
		/// Add and Remove pairs delegate to the base methods with the link key. Add returns what
		/// AddLinkedObject returns, and Remove reports the RemoveLinkedObject result as a bool.
		/// </summary>
		public ReferenceObject AddMaterialInterChangeLink(ReferenceObject newLinkedObject)
		{
			return this.AddLinkedObject(RelationKeys.MaterialInterChangeLink, newLinkedObject);
		}

		public bool RemoveMaterialInterChangeLink(ReferenceObject linkedObject)
		{
			return this.RemoveLinkedObject(RelationKeys.MaterialInterChangeLink, linkedObject);
		}

		public ReferenceObject AddMaterialIncompatibilityLink(ReferenceObject newLinkedObject)
		{
			return this.AddLinkedObject(RelationKeys.MaterialIncompatibilityLink, newLinkedObject);
		}

		public bool RemoveMaterialIncompatibilityLink(ReferenceObject linkedObject)
		{
			return this.RemoveLinkedObject(RelationKeys.MaterialIncompatibilityLink, linkedObject);
		}

		public ReferenceObject AddMaterialWeldabilityLink(ReferenceObject newLinkedObject)
		{
			return this.AddLinkedObject(RelationKeys.MaterialWeldabilityLink, newLinkedObject);
		}

		public bool RemoveMaterialWeldabilityLink(ReferenceObject linkedObject)
		{
			return this.RemoveLinkedObject(RelationKeys.MaterialWeldabilityLink, linkedObject);
		}

		/// <summary>
		/// Same pair of creation routes as the physical properties ones, here for the
		/// MaterialChemicalStructure link.
		/// </summary>
		public ReferenceObject CreateMaterialChemicalStructure(Guid listObjectClass)
		{
			return this.CreateListObject(RelationKeys.MaterialChemicalStructure, listObjectClass);
		}
		
		public ReferenceObject CreateMaterialChemicalStructure(ClassObject listObjectClass)
		{
			return this.Links.ToMany[RelationKeys.MaterialChemicalStructure].LinkReference.CreateReferenceObject(listObjectClass);
		}
		
		/// <summary>
		/// Link helpers for assortment, mark and part-material links, all following the same
		/// Add/Remove delegation pattern.
		/// </summary>
		public ReferenceObject AddMaterialMarkLinksAssortment(ReferenceObject newLinkedObject)
		{
			return this.AddLinkedObject(RelationKeys.MaterialMarkLinksAssortment, newLinkedObject);
		}

		public bool RemoveMaterialMarkLinksAssortment(ReferenceObject linkedObject)
		{
			return this.RemoveLinkedObject(RelationKeys.MaterialMarkLinksAssortment, linkedObject);
		}

		public ReferenceObject AddMaterialLinksMark(ReferenceObject newLinkedObject)
		{
			return this.AddLinkedObject(RelationKeys.MaterialLinksMark, newLinkedObject);
		}

		public bool RemoveMaterialLinksMark(ReferenceObject linkedObject)
		{
			return this.RemoveLinkedObject(RelationKeys.MaterialLinksMark, linkedObject);
		}

		public ReferenceObject AddPartMaterial(ReferenceObject newLinkedObject)
		{
			return this.AddLinkedObject(RelationKeys.PartMaterial, newLinkedObject);
		}

		public bool RemovePartMaterial(ReferenceObject linkedObject)
		{
			return this.RemoveLinkedObject(RelationKeys.PartMaterial, linkedObject);
		}
	}
	#endregion
	#region Тип справочника
	/// <summary>
	/// Class of a material mark object. Its flags test inheritance from a key in
	/// MaterialMarkTypes.Keys rather than comparing the class's own GUID.
	/// </summary>
	public class MaterialMarkType : ClassObject
	{
		/// <summary>
		/// Internal; built only by MaterialMarkTypes.CreateClassObject.
		/// </summary>
		internal MaterialMarkType(MaterialMarkTypes owner)
			: base(owner)
		{
		}

		public new MaterialMarkTypes Classes
		{
			get { return (MaterialMarkTypes)base.Classes; }
		}

		#region Общие классы
		/// <summary>
		/// True for any class for which IsInherit reports the abstract mark key.
		/// CreateReferenceObjectForClass uses it to decide whether objects get
		/// AbstractMarkReferenceObject.
		/// </summary>
		public bool IsAbstractMaterialMark
		{
			get { return IsInherit(MaterialMarkTypes.Keys.MaterialMark); }
		}

		/// <summary>
		/// Same inheritance test against the Folder key.
		/// </summary>
		public bool IsFolder
		{
			get { return IsInherit(MaterialMarkTypes.Keys.Folder); }
		}
		#endregion
	}
	#endregion
	#region Дерево классов
	/// <summary>
	/// Class tree of the reference. The nested Keys GUIDs select classes, and every node in the
	/// tree is a MaterialMarkType.
	/// </summary>
	public class MaterialMarkTypes : SpecialClassTree<MaterialMarkType>
	{
		#region Ключи классов объектов справочника
		/// <summary>
		/// Содержит ключи классов объектов справочника.
		/// </summary>
		public class Keys
		{
			/// <summary>
			/// The MaterialMark key is also the one IsAbstractMaterialMark tests, so changing it
			/// changes which objects get field accessors.
			/// </summary>
			public static readonly Guid MaterialMark = new Guid("38017366-67ad-4d9f-abfa-c607eb85d9ed");
			public static readonly Guid Folder = new Guid("a9322390-76fd-432c-b9a5-8bb5393d5e39");
			public static readonly Guid Metal = new Guid("cef74ae8-ec08-44b3-a5bc-e673b5954675");
			public static readonly Guid Steel = new Guid("888103a6-7243-4a75-9fc7-43130130af6a");
			public static readonly Guid Alloys = new Guid("70ecd23e-c971-4955-8b5f-acf6e773de7a");
			public static readonly Guid CastIron = new Guid("6ff64df5-2e11-46a8-91d7-0c0af5f7dfaf");
			public static readonly Guid Polymer = new Guid("36980340-d113-44dc-bd9d-8616fb51acce");
		}
		#endregion

		/// <summary>
		/// Internal; Factory.CreateClassTree builds it from the master group.
		/// </summary>
		internal MaterialMarkTypes(ParameterGroup group)
			: base(group)
		{
		}

		#region Общие классы
		/// <summary>
		/// Получает класс справочника: "Абстрактная марка".
		/// </summary>
		public MaterialMarkType MaterialMark
		{
			// Each class getter calls Find with its key on every access, so nothing is cached
			// here.
			get { return this.Find(Keys.MaterialMark); }
		}

		/// <summary>
		/// Получает класс справочника: "Папка".
		/// </summary>
		public MaterialMarkType Folder
		{
			get { return this.Find(Keys.Folder); }
		}

		/// <summary>
		/// Получает класс справочника: "Металл".
		/// </summary>
		public MaterialMarkType Metal
		{
			get { return this.Find(Keys.Metal); }
		}

		/// <summary>
		/// Получает класс справочника: "Сталь".
		/// </summary>
		public MaterialMarkType Steel
		{
			get { return this.Find(Keys.Steel); }
		}

		/// <summary>
		/// Получает класс справочника: "Сплав".
		/// </summary>
		public MaterialMarkType Alloys
		{
			get { return this.Find(Keys.Alloys); }
		}

		/// <summary>
		/// Получает класс справочника: "Чугун".
		/// </summary>
		public MaterialMarkType CastIron
		{
			get { return this.Find(Keys.CastIron); }
		}

		/// <summary>
		/// Получает класс справочника: "Полимер".
		/// </summary>
		public MaterialMarkType Polymer
		{
			get { return this.Find(Keys.Polymer); }
		}
		#endregion

		/// <summary>
		/// Ignores classGuid and builds the same type for every class, so classes differ only
		/// through their inheritance flags.
		/// </summary>
		protected override MaterialMarkType CreateClassObject(Guid classGuid)
		{
			return new MaterialMarkType(this);
		}
	}
	#endregion
}
