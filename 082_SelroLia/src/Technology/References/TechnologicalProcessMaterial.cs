/*
 * Holds one material entry of a technological process: typed accessors over its numeric and text
 * parameters, and three optional one-to-one links to a material, a unit and a production unit. The
 * ITechnologicalMaterialParametersProvider members map English names onto these parameters,
 * reading through implicit conversions and writing through Value, and expose the linked unit and
 * production unit. Saving or deleting the record notifies the master object after the base
 * handling.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.Model.Technology.References;
using SelroLia.Model.Technology.References.ParametersProvider;

namespace SelroLia.Technology.References
{
	public class TechnologicalProcessMaterial : DOCs.Model.References.SpecialReferenceObject<TechnologicalProcessMaterialReference>, ITechnologicalMaterialParametersProvider, ITechnologicalObjectParametersProvider
	{
		internal TechnologicalProcessMaterial(TechnologicalProcessMaterialReference reference) : base(reference)
		{
		}

		/// <summary>
		/// Public, unlike the private id tables of the instruction records, so other code can
		/// address these parameters and link groups by the same ids.
		/// </summary>
		public static class MaterialParameters
		{
			public static readonly Guid DetailBilletMass = new Guid("D59F3B07-4D9D-4D6D-AE85-4DEDDBACEC05");
			public static readonly Guid DetailBilletLength = new Guid("BBBE6D17-A55E-48E6-9C67-DF5086BF0F48");
			public static readonly Guid DetailBilletWidth = new Guid("886186D3-63F7-4AFA-9C45-7A8229A842B0");
			public static readonly Guid ExpenseNorm = new Guid("10E2CD66-82C0-4E51-9515-F1DBC1F4AA70");
			public static readonly Guid KIM = new Guid("89DB9651-EBBA-44CE-8542-11C0977CD454");
			public static readonly Guid BilletDetailCount = new Guid("42C84845-6DC6-4108-8FD0-FBCACBD2F72E");
			public static readonly Guid DetailCost = new Guid("30485D2E-15FD-4CB6-8214-0F0B930F3D39");
			public static readonly Guid EN = new Guid("88C7A84B-16B7-4440-993D-F53A0A270251");
			public static readonly Guid Name = new Guid("54D2BB2B-3D6E-4876-84E9-2BB42701E7A9");
			public static readonly Guid TPLinksMaterial = new Guid("28BCF151-8316-40F1-99EC-B57D68364357");
			public static readonly Guid TPMaterialLinksUnit = new Guid("8829E27A-0279-49DC-89CC-6B4C34CEB63F");
			public static readonly Guid TPMaterialLinksFactory = new Guid("5F867E47-0596-4B96-847F-5F7237BB8D59");
		}

		public OneToOneLink TPLinksMaterial
		{
			get
			{
				// Each link property checks the group exists before indexing, returning null for
				// objects that lack it.
				return this.Links.ToOne.LinkGroups.Find(MaterialParameters.TPLinksMaterial) != null ?
					this.Links.ToOne[MaterialParameters.TPLinksMaterial] : null;
			}
		}

		public OneToOneLink TPMaterialLinksUnit
		{
			get
			{
				return this.Links.ToOne.LinkGroups.Find(MaterialParameters.TPMaterialLinksUnit) != null ?
					this.Links.ToOne[MaterialParameters.TPMaterialLinksUnit] : null;
			}
		}

		public OneToOneLink TPMaterialLinksFactory
		{
			get
			{
				return this.Links.ToOne.LinkGroups.Find(MaterialParameters.TPMaterialLinksFactory) != null ?
					this.Links.ToOne[MaterialParameters.TPMaterialLinksFactory] : null;
			}
		}

		public ReferenceObject LinkedMaterial
		{
			get
			{
				// Untyped: any linked reference object is returned as it is, or null when there is
				// no link.
				return TPLinksMaterial?.LinkedObject;
			}
		}

		public Unit LinkedUnit
		{
			get
			{
				// Unlike the instruction records this is a direct cast: null passes through, but a
				// linked object of another type throws InvalidCastException.
				return (Unit)TPMaterialLinksUnit?.LinkedObject;
			}
		}

		public ProductionUnit LinkedOPP
		{
			get
			{
				// Same direct cast as LinkedUnit, so a link to something other than a
				// ProductionUnit throws rather than giving null.
				return (ProductionUnit)TPMaterialLinksFactory?.LinkedObject;
			}
		}

		public DoubleParameter DetailBilletMass
		{
			get
			{
				// Each parameter accessor casts the stored value directly, so a parameter of
				// another type throws InvalidCastException.
				return (DoubleParameter)this.ParameterValues[MaterialParameters.DetailBilletMass];
			}
		}

		public DoubleParameter DetailBilletLength
		{
			get
			{
				return (DoubleParameter)this.ParameterValues[MaterialParameters.DetailBilletLength];
			}
		}

		public DoubleParameter DetailBilletWidth
		{
			get
			{
				return (DoubleParameter)this.ParameterValues[MaterialParameters.DetailBilletWidth];
			}
		}

		public DoubleParameter ExpenseNorm
		{
			get
			{
				return (DoubleParameter)this.ParameterValues[MaterialParameters.ExpenseNorm];
			}
		}

		public DoubleParameter KIM
		{
			get
			{
				return (DoubleParameter)this.ParameterValues[MaterialParameters.KIM];
			}
		}

		public Int32Parameter BilletDetailCount
		{
			get
			{
				return (Int32Parameter)this.ParameterValues[MaterialParameters.BilletDetailCount];
			}
		}

		public DoubleParameter DetailCost
		{
			get
			{
				return (DoubleParameter)this.ParameterValues[MaterialParameters.DetailCost];
			}
		}

		public Int32Parameter EN
		{
			get
			{
				return (Int32Parameter)this.ParameterValues[MaterialParameters.EN];
			}
		}

		public StringParameter Name
		{
			get
			{
				return (StringParameter)this.ParameterValues[MaterialParameters.Name];
			}
		}

		protected override void OnDelete()
		{
			base.OnDelete();
			// Runs after the base deletion and passes no particular parameter.
			MasterObject.OnParameterChanged(null);
		}

		protected override void OnSave(bool isAdded)
		{
			base.OnSave(isAdded);
			// Runs after the base save, whether the object was added or updated.
			MasterObject.OnParameterChanged(null);
		}

		string ITechnologicalMaterialParametersProvider.Name
		{
			get
			{
				// Converts the StringParameter to string implicitly; the setter writes through
				// Value.
				return Name;
			}
			set
			{
				Name.Value = value;
			}
		}

		double ITechnologicalMaterialParametersProvider.CostPerPart
		{
			get
			{
				// CostPerPart is backed by DetailCost.
				return DetailCost;
			}
			set
			{
				DetailCost.Value = value;
			}
		}

		double ITechnologicalMaterialParametersProvider.UtilizationFactor
		{
			get
			{
				// UtilizationFactor reads and writes KIM.
				return KIM;
			}
			set
			{
				KIM.Value = value;
			}
		}

		double ITechnologicalMaterialParametersProvider.ConsumptionRate
		{
			get
			{
				// ConsumptionRate is ExpenseNorm; its unit is given separately by
				// ConsumptionRateUnit, the linked unit.
				return ExpenseNorm;
			}
			set
			{
				ExpenseNorm.Value = value;
			}
		}

		double ITechnologicalMaterialParametersProvider.WorkpieceMass
		{
			get
			{
				// The three workpiece members map to the DetailBillet mass, width and length
				// parameters.
				return DetailBilletMass;
			}
			set
			{
				DetailBilletMass.Value = value;
			}
		}

		double ITechnologicalMaterialParametersProvider.WorkpieceWidth
		{
			get
			{
				return DetailBilletWidth;
			}
			set
			{
				DetailBilletWidth.Value = value;
			}
		}

		double ITechnologicalMaterialParametersProvider.WorkpieceLenght
		{
			get
			{
				return DetailBilletLength;
			}
			set
			{
				DetailBilletLength.Value = value;
			}
		}

		int ITechnologicalMaterialParametersProvider.UnitRationing
		{
			get
			{
				// UnitRationing reads and writes EN through the Int32Parameter's conversion to
				// int.
				return EN;
			}
			set
			{
				EN.Value = value;
			}
		}

		int ITechnologicalMaterialParametersProvider.NumberOfPartsProducedFromWorkpiece
		{
			get
			{
				// Backed by BilletDetailCount.
				return BilletDetailCount;
			}
			set
			{
				BilletDetailCount.Value = value;
			}
		}

		Unit ITechnologicalMaterialParametersProvider.ConsumptionRateUnit
		{
			get
			{
				// Read-only here: the unit comes from the TPMaterialLinksUnit link, so changing it
				// means changing that link.
				return LinkedUnit;
			}
		}

		DOCs.Model.References.Users.UserReferenceObject ITechnologicalMaterialParametersProvider.Supplier
		{
			get
			{
				// Returns the linked ProductionUnit typed as UserReferenceObject; null when no
				// factory link is set.
				return LinkedOPP;
			}
		}
	}
}
