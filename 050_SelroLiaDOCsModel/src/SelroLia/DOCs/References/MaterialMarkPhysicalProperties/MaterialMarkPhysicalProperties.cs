/*
 * Models the physical properties reference: an object type with typed accessors for its fields,
 * its class type and a class tree with one class key. Each field getter reads the parameter
 * through the base indexer by a GUID from FieldKeys and casts it to its parameter type. The class
 * tree builds one class type for every node, and IsPhysicalProperties tells classes apart through
 * IsInherit.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.MaterialMarkPhysicalProperties
{
	#region Свойства объектов справочника
	/// <summary>
	/// Record of physical properties. It has no relation accessors, only field getters built on the
	/// base indexer.
	/// </summary>
	public class MaterialMarkPhysicalPropertiesReferenceObject : SpecialReferenceObject<MaterialMarkPhysicalPropertiesReference>
	{
		/// <summary>
		/// Internal, so the reference machinery inside the assembly creates these objects.
		/// </summary>
		internal MaterialMarkPhysicalPropertiesReferenceObject(MaterialMarkPhysicalPropertiesReference reference)
			: base(reference)
		{
		}

		/// <summary>
		/// Typed class view; valid because CreateClassObject builds only
		/// MaterialMarkPhysicalPropertiesType.
		/// </summary>
		public new MaterialMarkPhysicalPropertiesType Class
		{
			get { return (MaterialMarkPhysicalPropertiesType)base.Class; }
		}
		
		#region Ключи полей дополнительной информации объекта
		/// <summary>
		/// Содержит ключи полей дополнительной информации объектов справочника.
		/// </summary>
		public class FieldKeys
		{
			/// <summary>
			/// These GUIDs differ from the same-named keys in
			/// MaterialMarkReferenceObject.FieldKeys. For example, Density here and Density on a
			/// mark are separate fields.
			/// </summary>
			public static readonly Guid Density = new Guid("25ebde99-92a4-4ece-883a-441a3d03c3af");
			public static readonly Guid HeatConductivity = new Guid("0d682d8c-fe78-428d-ac17-4dc0917bf5ae");
			public static readonly Guid HeatCapacity = new Guid("6e0d021a-c3f4-48fe-a99b-7477a30c95c0");
			public static readonly Guid HeatExpansionLinear = new Guid("0b15b728-2833-43b2-8a41-0973e1f86b0a");
			public static readonly Guid HeatExpansionVolume = new Guid("7c86ef5a-5c43-4e23-80cf-5004be13953b");
			public static readonly Guid ElectroConductivity = new Guid("3466639a-5c46-47a5-ba58-6d478140a62c");
			public static readonly Guid KickViscosity = new Guid("78e2655b-c6ef-43b1-9d44-90ac491164e5");
			public static readonly Guid HB = new Guid("ede90c6b-9046-4d34-b350-639318164ae7");
			public static readonly Guid HR = new Guid("57a45ed4-e217-4244-bcc9-c4396ec7aebb");
			public static readonly Guid HV = new Guid("98e43234-dbab-4f27-ac0e-cfbb520d523a");
			public static readonly Guid SpinSoundness = new Guid("ec5a2ddc-6261-4b97-acfb-23b624360818");
			public static readonly Guid BreakSoundness = new Guid("1a6a681c-9777-4e7c-ad3a-0f75be1756e2");
			public static readonly Guid DielectricSoundness = new Guid("c3756566-5018-4b45-b4f9-62740b3175a6");
			public static readonly Guid Condition = new Guid("0527853c-f077-4bfd-bbfb-484ef907699c");
			public static readonly Guid ThermalTreatment = new Guid("da61daa5-9f57-47ae-82e2-149cd2160b0b");
			public static readonly Guid Temperature = new Guid("96fb0b3e-9c81-4245-9ed1-c51bf61bc60b");
			public static readonly Guid MeltingTemperature = new Guid("9da5a209-e5c6-412d-99e9-a3d9784c297e");
			public static readonly Guid YieldStrength = new Guid("5db3874f-e1f6-462c-8512-ed7c4370135b");
			public static readonly Guid CompressionStrength = new Guid("79b382c4-ccb5-43a9-9e62-da4f78b0b646");
			public static readonly Guid ElasticModulus = new Guid("201cae23-a814-4321-9023-2fe356bc5b13");
			public static readonly Guid PoissonRatio = new Guid("69c2acbe-e91a-430f-ad73-2ef43088deec");
		}
		#endregion
		
		/// <summary>
		/// Every getter casts the parameter found by its key on each call. A null result passes
		/// through, and a parameter of another type makes the cast throw.
		/// </summary>
		public DoubleParameter Density
		{
			get { return (DoubleParameter)this[FieldKeys.Density]; }
		}

		public DoubleParameter HeatConductivity
		{
			get { return (DoubleParameter)this[FieldKeys.HeatConductivity]; }
		}

		public DoubleParameter HeatCapacity
		{
			get { return (DoubleParameter)this[FieldKeys.HeatCapacity]; }
		}

		public DoubleParameter HeatExpansionLinear
		{
			get { return (DoubleParameter)this[FieldKeys.HeatExpansionLinear]; }
		}

		public DoubleParameter HeatExpansionVolume
		{
			get { return (DoubleParameter)this[FieldKeys.HeatExpansionVolume]; }
		}

		public DoubleParameter ElectroConductivity
		{
			get { return (DoubleParameter)this[FieldKeys.ElectroConductivity]; }
		}

		public DoubleParameter KickViscosity
		{
			get { return (DoubleParameter)this[FieldKeys.KickViscosity]; }
		}

		public DoubleParameter HB
		{
			get { return (DoubleParameter)this[FieldKeys.HB]; }
		}

		public DoubleParameter HR
		{
			get { return (DoubleParameter)this[FieldKeys.HR]; }
		}

		public DoubleParameter HV
		{
			get { return (DoubleParameter)this[FieldKeys.HV]; }
		}

		public DoubleParameter SpinSoundness
		{
			get { return (DoubleParameter)this[FieldKeys.SpinSoundness]; }
		}

		public DoubleParameter BreakSoundness
		{
			get { return (DoubleParameter)this[FieldKeys.BreakSoundness]; }
		}

		public DoubleParameter DielectricSoundness
		{
			get { return (DoubleParameter)this[FieldKeys.DielectricSoundness]; }
		}

		/// <summary>
		/// Condition and ThermalTreatment are the only string fields; the rest are doubles.
		/// </summary>
		public StringParameter Condition
		{
			get { return (StringParameter)this[FieldKeys.Condition]; }
		}

		public StringParameter ThermalTreatment
		{
			get { return (StringParameter)this[FieldKeys.ThermalTreatment]; }
		}

		/// <summary>
		/// Temperature through PoissonRatio are doubles with no counterpart among the mark's
		/// fields.
		/// </summary>
		public DoubleParameter Temperature
		{
			get { return (DoubleParameter)this[FieldKeys.Temperature]; }
		}

		public DoubleParameter MeltingTemperature
		{
			get { return (DoubleParameter)this[FieldKeys.MeltingTemperature]; }
		}

		public DoubleParameter YieldStrength
		{
			get { return (DoubleParameter)this[FieldKeys.YieldStrength]; }
		}

		public DoubleParameter CompressionStrength
		{
			get { return (DoubleParameter)this[FieldKeys.CompressionStrength]; }
		}

		public DoubleParameter ElasticModulus
		{
			get { return (DoubleParameter)this[FieldKeys.ElasticModulus]; }
		}

		public DoubleParameter PoissonRatio
		{
			get { return (DoubleParameter)this[FieldKeys.PoissonRatio]; }
		}
	}
	#endregion
	#region Тип справочника
	/// <summary>
	/// Class of a physical properties object, with one flag based on inheritance.
	/// </summary>
	public class MaterialMarkPhysicalPropertiesType : ClassObject
	{
		/// <summary>
		/// Internal; built by the class tree's CreateClassObject.
		/// </summary>
		internal MaterialMarkPhysicalPropertiesType(MaterialMarkPhysicalPropertiesTypes owner)
			: base(owner)
		{
		}

		public new MaterialMarkPhysicalPropertiesTypes Classes
		{
			get { return (MaterialMarkPhysicalPropertiesTypes)base.Classes; }
		}

		#region Общие классы
		/// <summary>
		/// True for a class for which IsInherit reports the single key in Keys.
		/// </summary>
		public bool IsPhysicalProperties
		{
			get { return IsInherit(MaterialMarkPhysicalPropertiesTypes.Keys.PhysicalProperties); }
		}
		#endregion
	}
	#endregion
	#region Дерево классов
	public class MaterialMarkPhysicalPropertiesTypes : SpecialClassTree<MaterialMarkPhysicalPropertiesType>
	{
		#region Ключи классов объектов справочника
		/// <summary>
		/// Содержит ключи классов объектов справочника.
		/// </summary>
		public class Keys
		{
			/// <summary>
			/// The only class key in this tree; both IsPhysicalProperties and the
			/// PhysicalProperties getter depend on it.
			/// </summary>
			public static readonly Guid PhysicalProperties = new Guid("091fd5bb-235e-4f4b-bfb4-bd04dfc2c16b");
		}
		#endregion

		/// <summary>
		/// Internal, so the tree is built from a parameter group inside the assembly.
		/// </summary>
		internal MaterialMarkPhysicalPropertiesTypes(ParameterGroup group)
			: base(group)
		{
		}

		#region Общие классы
		/// <summary>
		/// Получает класс справочника: "Физические свойства".
		/// </summary>
		public MaterialMarkPhysicalPropertiesType PhysicalProperties
		{
			// Looks the class up by key with Find on every access.
			get { return this.Find(Keys.PhysicalProperties); }
		}
		#endregion

		/// <summary>
		/// Ignores classGuid, so every class in this tree is the same type.
		/// </summary>
		protected override MaterialMarkPhysicalPropertiesType CreateClassObject(Guid classGuid)
		{
			return new MaterialMarkPhysicalPropertiesType(this);
		}
	}
	#endregion
}
