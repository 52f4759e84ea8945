/*
 * Provides typed access to the field values of a material mark object whose class inherits the
 * abstract mark class. Each property looks up its parameter through the base indexer, using a key
 * from MaterialMarkReferenceObject.FieldKeys, and casts it to the parameter type that field is
 * read as. MaterialMarkReference.CreateReferenceObjectForClass creates this type. It chooses it
 * for any class whose IsAbstractMaterialMark is true, so these accessors exist only on such
 * objects.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.MaterialsVisualProperties;

namespace SelroLia.DOCs.References.MaterialMark
{
	#region Свойства объектов справочника
	/// <summary>
	/// Adds field accessors on top of the relation accessors and link helpers it inherits from
	/// MaterialMarkReferenceObject.
	/// </summary>
	public class AbstractMarkReferenceObject : MaterialMarkReferenceObject
	{
		/// <summary>
		/// Internal, so objects are built inside the assembly, as CreateReferenceObjectForClass
		/// does, with the owning reference passed through.
		/// </summary>
		internal AbstractMarkReferenceObject(MaterialMarkReference reference)
			: base(reference)
		{
		}
		
		/// <summary>
		/// Every getter here reads the parameter by its GUID on each call and casts it directly. A
		/// null result passes through as null, but a parameter of another type makes the cast
		/// throw.
		/// </summary>
		public StringParameter Name
		{
			get { return (StringParameter)this[FieldKeys.Name]; }
		}

		public StringParameter Mark
		{
			get { return (StringParameter)this[FieldKeys.Mark]; }
		}

		/// <summary>
		/// The only integer field here; unlike the neighbouring string fields, it is cast to
		/// Int32Parameter.
		/// </summary>
		public Int32Parameter NTDType
		{
			get { return (Int32Parameter)this[FieldKeys.NTDType]; }
		}
		
		public StringParameter NTDCode
		{
			get { return (StringParameter)this[FieldKeys.NTDCode]; }
		}
		
		public StringParameter Code
		{
			get { return (StringParameter)this[FieldKeys.Code]; }
		}
		
		public StringParameter Description
		{
			get { return (StringParameter)this[FieldKeys.Description]; }
		}
		
		/// <summary>
		/// Read as a BooleanParameter, so the stored field must be boolean-typed.
		/// </summary>
		public BooleanParameter IsCoating
		{
			get { return (BooleanParameter)this[FieldKeys.IsCoating]; }
		}
		
		public StringParameter OKPCode
		{
			get { return (StringParameter)this[FieldKeys.OKPCode]; }
		}
		
		/// <summary>
		/// Density through DielectricSoundness are all doubles. Their keys are
		/// MaterialMarkReferenceObject.FieldKeys values, which are different GUIDs from the
		/// same-named keys in the physical properties reference.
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
	}
	#endregion
}
