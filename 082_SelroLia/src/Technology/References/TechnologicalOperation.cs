/*
 * Wraps one operation record of a technological process and gives typed access to its parameters,
 * its link groups and the records reached through them. Parameters are read by fixed identifiers,
 * and links return null when the object's class lacks the group. The time properties and the two
 * summing methods derive seconds and totals from the piece and preparation times, converting
 * between the units linked to this operation and those linked to its steps or sibling operations.
 * Serial numbers of the operations in a process are tied together. A new object gets an order and
 * a serial in OnBeginChanges, and a change of order or numeration type reaches OnOrderChanged
 * through OnParameterChanged, which renumbers every operation of the process. The explicit
 * interface members expose the same data as plain strings, numbers and units, and create equipment
 * entries and steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Source;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Search;
using SelroLia.Model.Technology;
using SelroLia.Model.Technology.References;
using SelroLia.Model.Technology.Types;
using SelroLia.Model.Technology.References.ParametersProvider;
using static SelroLia.Model.Technology.References.NumerationTypes;
using SelroLia.DOCs.Model.References.Units;
namespace SelroLia.Technology.References
{
	/// <summary>
	/// Besides the typed members, the class implements the sketch provider members and the
	/// operation parameters provider members explicitly, so those views are only reachable through
	/// the interface types.
	/// </summary>
	public class TechnologicalOperation : TemplateChangesAnnouncerReferenceObject<TechnologicalOperation, TechnologicalOperationReference>,
		ITechnologicalObjectWithSketch,
		ITechnologicalOperationParametersProvider
	{
		#region Parameters
		/// <summary>
		/// Identifiers of the operation's parameters. The typed properties below use them as keys
		/// into ParameterValues, and OnOrderChanged compares a changed parameter's Guid against
		/// NumerationType.
		/// </summary>
		public static class TechnologicalOperationParameters
		{
			public static readonly Guid OperTxt = new Guid("E0A5E7C8-A184-4454-A806-35F701E78BEA");

			public static readonly Guid Litera = new Guid("9954B2C3-5AFF-4E69-9383-4DD4A37BBF3F");

			public static readonly Guid GTPNum = new Guid("DDD46985-C745-4F32-B7CE-13E2DA1BA3EF");

			public static readonly Guid PieceTime = new Guid("236AE24D-A143-44CD-9333-567342A59C64");

			public static readonly Guid PrepTime = new Guid("DB3E2AEA-00FE-47D9-BDCF-F9697551F213");

			public static readonly Guid OperCode = new Guid("B797936D-0514-4B46-A8DE-D9B7CE9B5172");

			public static readonly Guid KOID = new Guid("BE36171C-45B1-4C20-AC97-A954E312B2B4");

			public static readonly Guid OutKoef = new Guid("66E06B57-D0A3-4E4E-9054-F216A478D862");

			public static readonly Guid PutInRep = new Guid("2295A313-53EA-463D-99AA-67BEAB1D2408");

			public static readonly Guid NumInRep = new Guid("0EE5B1F6-1BED-474A-9E50-2918DC189F82");

			public static readonly Guid CAMProgramm = new Guid("56441446-05AB-4C4B-8663-A4FECDCAFFAA");

			public static readonly Guid MethodID = new Guid("3593ED2D-3857-4709-98FD-870258949C7F");

			public static readonly Guid OperDocuments = new Guid("7ABB3055-8703-4E14-9D4A-7C3C596DA198");

			public static readonly Guid AlternativeEquipment = new Guid("6f1e8b44-90f6-411b-af27-aab6c96e8d30");
			
			public static readonly Guid Kvalitet = new Guid("2832aa8e-2d30-450f-a800-af97db5e4b98");

			public static readonly Guid Roughless = new Guid("9250fb71-b328-41dc-8e77-cfc5584aca28");

            public static readonly Guid SerialNumber = new Guid("dd917321-2c60-48dc-b9e4-63fd8529e659");
            public static readonly Guid NumerationType = new Guid("c5ef37d7-a33d-4374-bd53-63a9e34b0fa9");
            public static readonly Guid Index = new Guid("c564f328-05f5-4cf9-a1b4-dc82b4c6511d");
		}

		/// <summary>
		/// Identifiers of the one-to-one link groups. Each one backs a getter that first checks the
		/// group exists and returns null when it does not.
		/// </summary>
		public static class OneToOneGroups
		{
			public static readonly Guid TPOperLinksFile = new Guid("86B14E5F-0DA5-48BF-90AB-EDD5357022CA");
			public static readonly Guid TPOperLinksRefOper = new Guid("F0D0D4C6-628E-4311-92F7-C7ECF6E683F5");
			public static readonly Guid TPOperLinksUser = new Guid("2F59C64C-7858-4A4A-9BCB-393E2F99AE78");
			public static readonly Guid TPOperLinksKind = new Guid("1515EA1B-6DDC-4D83-9665-57D47D947B57");
			public static readonly Guid TPOperPieceTimeLinksUnit = new Guid("57B9BFD4-44DA-432C-8328-23C41327B30A");
			public static readonly Guid TPOperPrepTimeLinksUnit = new Guid("1CAD14EF-4AB2-4D6E-B487-1912E36143C2");
		}

		/// <summary>
		/// Identifiers of the one-to-many link groups. These back the relation getters and, through
		/// their LinkReference, the typed reference properties for steps, equipment, materials and
		/// the other lists.
		/// </summary>
		public static class OneToManyGroups
		{
			public static readonly Guid TPOperLinksTP = new Guid("39506D96-8F9B-4FBA-9A31-083B0A37A828");
			public static readonly Guid TPOperLinksFactory = new Guid("3BF81D67-CC49-4607-AB0C-910D5E9A0903");
			public static readonly Guid TPSteps = new Guid("EDC9F590-1B93-485E-B628-13DD41F01541");
			public static readonly Guid TPOperationEquipment = new Guid("F6BBD806-776D-4D77-A763-BC3C5602F90E");
			public static readonly Guid TPOperationManuals = new Guid("2BBE8915-380F-4790-BA51-4549AA577F2E");
			public static readonly Guid TPOperationWorkers = new Guid("1CF6D619-251A-4AFB-8E79-3AEC80DD6BFC");
			public static readonly Guid TPOperationMaterials = new Guid("FA2E0E16-BF94-4A02-B7C0-F08C63684C38");
			public static readonly Guid TPOperLinksDocumentation = new Guid("376CD078-E3D0-4EDD-A678-DC9D28A8E09E");
			public static readonly Guid TPOperAddParameters = new Guid("60E8167B-47DE-4BBF-808F-12D05C73B058");
			public static readonly Guid TPOperExcludeDSE = new Guid("7E0F192A-D77F-4814-ACE4-ECCC51DC1057");
            public static readonly Guid TPOperDSE = new Guid("CF730822-C853-4966-AAEB-F7EF24CAB35F");
    	}
		#endregion Parameters

		/// <summary>
		/// Created on first use by SketchValuesReceiver and then reused for the life of this
		/// object.
		/// </summary>
		private CADValuesReceiver sketchValuesReceiver;
		private CADObjectReceiver _cadObjectReciever;

		internal TechnologicalOperation(TechnologicalOperationReference reference)
			: base(reference)
		{
		}

		public TechnologicalOperationType Class
		{
			get { return (TechnologicalOperationType)base.Class; }
		}

		public CADValuesReceiver SketchValuesReceiver
		{
			get
			{
				// The receiver gets a delegate rather than the file, so LinkedSketch is read each
				// time the receiver invokes it, not once here.
				if (sketchValuesReceiver == null)
				{
					sketchValuesReceiver = new CADValuesReceiver(() => LinkedSketch);
				}
				return sketchValuesReceiver;
			}
		}

		public CADObjectReceiver CADObjectReciever
		{
			get
			{
				// Built lazily like the values receiver, and it also reads the sketch through a
				// delegate.
				if (_cadObjectReciever == null)
				{
					_cadObjectReciever = new CADObjectReceiver(() => LinkedSketch);
				}
				return _cadObjectReciever;
			}
		}
		public FileObject LinkedSketch
		{
			// Yields null when the group is missing, nothing is linked, or the linked object is
			// not a FileObject.
			get { return TPOperLinksFile != null ? TPOperLinksFile.LinkedObject as FileObject : null; }
		}
		public OneToOneLink TPOperLinksFile
		{
			// Checking the group list first makes the getter return null for classes that do not
			// define this group, instead of indexing a group that is not there.
			get { return Links.ToOne.LinkGroups.Find(OneToOneGroups.TPOperLinksFile) != null ? Links.ToOne[OneToOneGroups.TPOperLinksFile] : null; }
		}
		public OneToOneLink TPOperLinksRefOper
		{
			get { return Links.ToOne.LinkGroups.Find(OneToOneGroups.TPOperLinksRefOper) != null ? Links.ToOne[OneToOneGroups.TPOperLinksRefOper] : null; }
		}
		public ReferenceObject LinkedOperation
		{
			get { return TPOperLinksRefOper != null ? TPOperLinksRefOper.LinkedObject : null; }
		}
		public OneToOneLink TPOperLinksUser
		{
			get { return Links.ToOne.LinkGroups.Find(OneToOneGroups.TPOperLinksUser) != null ? Links.ToOne[OneToOneGroups.TPOperLinksUser] : null; }
		}
		public UserReferenceObject Developer
		{
			get { return TPOperLinksUser != null ? TPOperLinksUser.LinkedObject as UserReferenceObject : null; }
		}
		public OneToOneLink TPOperLinksKind
		{
			get { return Links.ToOne.LinkGroups.Find(OneToOneGroups.TPOperLinksKind) != null ? Links.ToOne[OneToOneGroups.TPOperLinksKind] : null; }
		}
		public ReferenceObject ProcessingKind
		{
			get { return TPOperLinksKind != null ? TPOperLinksKind.LinkedObject : null; }
		}
		public OneToManyRelation TPOperLinksFactory
		{
			get { return Links.ToMany.LinkGroups.Find(OneToManyGroups.TPOperLinksFactory) != null ? Links.ToMany[OneToManyGroups.TPOperLinksFactory] : null; }
		}
		/// <summary>
		/// Shop, Area and Workplace all live in one relation and are told apart only by the flags
		/// on the production unit's class.
		/// </summary>
		public ProductionUnit Shop
		{
			get
			{
				if (TPOperLinksFactory != null)
				{
					// Takes the first linked production unit whose class is a shop, so when
					// several are linked, the others are ignored.
					return TPOperLinksFactory.Objects
						.OfType<ProductionUnit>()
						.FirstOrDefault(productionUnit => productionUnit.Class.IsShop);
				}
				return null;
			}
			set
			{
				// The assignment only happens when the relation exists and the value's class is a
				// shop. Otherwise it is silently ignored, so assigning an area to Shop changes
				// nothing.
				if (TPOperLinksFactory != null && value.Class.IsShop)
				{
					// The current shop is unlinked before the new one is added, so the relation
					// keeps at most one shop that is set through this property.
					if (Shop != null)
					{
						this.RemoveLinkedObject(TPOperLinksFactory.LinkGroup, Shop);
					}
					this.AddLinkedObject(TPOperLinksFactory.LinkGroup, value);
				}
			}
		}
		public ProductionUnit Area
		{
			get
			{
				if (TPOperLinksFactory != null)
				{
					return TPOperLinksFactory.Objects
						.OfType<ProductionUnit>()
						.FirstOrDefault(productionUnit => productionUnit.Class.IsArea);
				}
				return null;
			}
			set
			{
				// Same replacement rule as Shop, keyed on the area flag. A value of any other kind
				// leaves the links untouched.
				if (TPOperLinksFactory != null && value.Class.IsArea)
				{
					if (Area != null)
					{
						this.RemoveLinkedObject(TPOperLinksFactory.LinkGroup, Area);
					}
					this.AddLinkedObject(TPOperLinksFactory.LinkGroup, value);
				}
			}
		}
		public ProductionUnit Workplace
		{
			get
			{
				if (TPOperLinksFactory != null)
				{
					return TPOperLinksFactory.Objects
						.OfType<ProductionUnit>()
						.FirstOrDefault(productionUnit => productionUnit.Class.IsWorkplace);
				}
				return null;
			}
			set
			{
				// Same replacement rule as Shop, keyed on the workplace flag.
				if (TPOperLinksFactory != null && value.Class.IsWorkplace)
				{
					if (Workplace != null)
					{
						this.RemoveLinkedObject(TPOperLinksFactory.LinkGroup, Workplace);
					}
					this.AddLinkedObject(TPOperLinksFactory.LinkGroup, value);
				}
			}
		}
		public OneToManyLink TPOperLinksTP
		{
			// The cast yields null when the group exists but is not a OneToManyLink.
			get { return Links.ToMany.LinkGroups.Find(OneToManyGroups.TPOperLinksTP) != null ? Links.ToMany[OneToManyGroups.TPOperLinksTP] as OneToManyLink : null; }
		}
		public OneToManyRelation TPOperAddParameters
		{
			get { return Links.ToMany.LinkGroups.Find(OneToManyGroups.TPOperAddParameters) != null ? Links.ToMany[OneToManyGroups.TPOperAddParameters] : null; }
		}
		public OneToManyRelation TPOperationEquipment
		{
			get { return Links.ToMany.LinkGroups.Find(OneToManyGroups.TPOperationEquipment) != null ? Links.ToMany[OneToManyGroups.TPOperationEquipment] : null; }
		}
		public OneToManyRelation TPOperationManuals
		{
			get { return Links.ToMany.LinkGroups.Find(OneToManyGroups.TPOperationManuals) != null ? Links.ToMany[OneToManyGroups.TPOperationManuals] : null; }
		}
		public OneToManyRelation TPOperationMaterials
		{
			get { return Links.ToMany.LinkGroups.Find(OneToManyGroups.TPOperationMaterials) != null ? Links.ToMany[OneToManyGroups.TPOperationMaterials] : null; }
		}
		public OneToManyRelation TPOperationWorkers
		{
			get { return Links.ToMany.LinkGroups.Find(OneToManyGroups.TPOperationWorkers) != null ? Links.ToMany[OneToManyGroups.TPOperationWorkers] : null; }
		}
		public OneToManyLink TPOperExcludeDSE
		{
			get { return Links.ToMany.LinkGroups.Find(OneToManyGroups.TPOperExcludeDSE) != null ? Links.ToMany[OneToManyGroups.TPOperExcludeDSE] as OneToManyLink : null; }
		}
		public OneToManyRelation TPOperLinksDocumentation
		{
			get { return Links.ToMany.LinkGroups.Find(OneToManyGroups.TPOperLinksDocumentation) != null ? Links.ToMany[OneToManyGroups.TPOperLinksDocumentation] : null; }
		}
	    public OneToManyRelation TPSteps
		{
			get { return Links.ToMany.LinkGroups.Find(OneToManyGroups.TPSteps) != null ? Links.ToMany[OneToManyGroups.TPSteps] : null; }
		}
		public OneToOneLink TPOperPieceTimeLinksUnit
		{
			get { return Links.ToOne.LinkGroups.Find(OneToOneGroups.TPOperPieceTimeLinksUnit) != null ? Links.ToOne[OneToOneGroups.TPOperPieceTimeLinksUnit] : null; }
		}
		public Unit TPOperPieceTimeUnit
		{
			get { return TPOperPieceTimeLinksUnit != null ? TPOperPieceTimeLinksUnit.LinkedObject as Unit : null; }
			// Private, and writes only when the link group exists. Outside code sets it only
			// through the interface's PieceTimeUnit.
			private set { if (TPOperPieceTimeLinksUnit != null) TPOperPieceTimeLinksUnit.SetLinkedObject(value); }
		}
		public OneToOneLink TPOperPrepTimeLinksUnit
		{
			get { return Links.ToOne.LinkGroups.Find(OneToOneGroups.TPOperPrepTimeLinksUnit) != null ? Links.ToOne[OneToOneGroups.TPOperPrepTimeLinksUnit] : null; }
		}
		public Unit TPOperPrepTimeUnit
		{
			get { return TPOperPrepTimeLinksUnit != null ? TPOperPrepTimeLinksUnit.LinkedObject as Unit : null; }
			private set { if (TPOperPrepTimeLinksUnit != null) TPOperPrepTimeLinksUnit.SetLinkedObject(value); }
		}
		public TechnologicalStepReference StepReferenceInstance
		{
			// Null when the steps group is missing or its reference is not a
			// TechnologicalStepReference. Several interface members and ResetChildrenStepsOrders
			// use it without a null check.
			get { return TPSteps != null ? TPSteps.LinkReference as TechnologicalStepReference : null; }
		}
		public Reference OperationDocumentationReferenceInstance
		{
			get { return TPOperLinksDocumentation != null ? TPOperLinksDocumentation.LinkReference : null; }
		}
		public List<string> DocumentationCodes
		{
			get
			{
				// Builds a fresh list on each read, with no caching.
				List<string> codes = new List<string>();
				if (OperationDocumentationReferenceInstance != null && OperationDocumentationReferenceInstance.Objects != null)
				{
					foreach (ReferenceObject documentationObject in OperationDocumentationReferenceInstance.Objects)
					{
						string code = (StringParameter)documentationObject.ParameterValues[DocumentParameters.Code];
						// Keeps each non-empty code once, in the order the documentation objects
						// are enumerated. For example, codes A, "", A, B give [A, B].
						if (!string.IsNullOrEmpty(code) && !codes.Contains(code))
							codes.Add(code);
					}
				}
				return codes;
			}
		}
		public TechnologicalOperationEquipmentReference OperationEquipmentReferenceInstance
		{
			get { return TPOperationEquipment != null ? TPOperationEquipment.LinkReference as TechnologicalOperationEquipmentReference : null; }
		}
		public TechnologicalOperationInstructionReference OperationInstructionReferenceInstance
		{
			get { return TPOperationManuals != null ? TPOperationManuals.LinkReference as TechnologicalOperationInstructionReference : null; }
		}
		public TechnologicalOperationMaterialReference OperationMaterialReferenceInstance
		{
			get { return TPOperationMaterials != null ? TPOperationMaterials.LinkReference as TechnologicalOperationMaterialReference : null; }
		}
		public TechnologicalOperationWorkerReference OperationWorkersReferenceInstance
		{
			get { return TPOperationWorkers != null ? TPOperationWorkers.LinkReference as TechnologicalOperationWorkerReference : null; }
		}
		public Guid EquipmentFolderGuid
		{
			// The stored value is unboxed directly to Guid.
			get { return (Guid)this[TechnologicalOperationParameters.AlternativeEquipment].Value; }
			set { this[TechnologicalOperationParameters.AlternativeEquipment].Value = value; }
		}
		public TechnologicalOperationAdditionalParameterReference OperationAdditionalParameterReferenceInstance
		{
			get { return TPOperAddParameters != null ? TPOperAddParameters.LinkReference as TechnologicalOperationAdditionalParameterReference : null; }
		}
        public int? Order
        {
            get { return SystemFields.Order; }
            set
            {
                // Validation and writing are skipped when the value is unchanged, so assigning the
                // current order again never throws for a duplicate.
                if (SystemFields.Order != value)
                {
                    ValidateOrder(value);
                    SystemFields.Order = value;
                }
            }
        }
        public void ValidateOrder(int? order)
        {
            // Only a non-null, non-negative order is accepted, and it must not already be used in
            // this object's reference. Null or a negative value falls through to the second
            // exception.
            if (order.HasValue && (order.Value >= 0))
            {
                if (TechnologyOrderManagementUtilities.IsOrderNumberExists(Reference, order.Value))
                {
                    throw new InvalidOperationException(string.Format("Операция с номером {0} уже существует", order.Value));
                }
                return;
            }
            throw new InvalidOperationException("Неверный номер операции");
        }
        public Int32Parameter SerialNumber
		{
			// Holds the displayed operation number. The numeration type decides whether
			// ResetSerialNumber recomputes it, leaves it alone or clears it.
			get { return (Int32Parameter)ParameterValues[TechnologicalOperationParameters.SerialNumber]; }
		}

		public NumerationType NumerationType
		{
			// Parsed on every read from the stored string parameter.
			get { return NumerationTypes.ParseValue(ParameterValues[TechnologicalOperationParameters.NumerationType] as StringParameter); }
		}

		public StringParameter Index
		{
			get { return (StringParameter)ParameterValues[TechnologicalOperationParameters.Index]; }
		}

        [Obsolete("Use property Name.")]
		public StringParameter OperTxt
		{
			get { return (StringParameter)ParameterValues[TechnologicalOperationParameters.OperTxt]; }
		}

		public StringParameter Name
		{
			// Reads the same parameter as the obsolete OperTxt, so both properties always show the
			// same value.
			get { return (StringParameter)ParameterValues[TechnologicalOperationParameters.OperTxt]; }
		}

		public StringParameter Litera
		{
			get { return (StringParameter)ParameterValues[TechnologicalOperationParameters.Litera]; }
		}

		public DoubleParameter PieceTime
		{
			get { return (DoubleParameter)ParameterValues[TechnologicalOperationParameters.PieceTime]; }
		}

		public DoubleParameter PrepTime
		{
			get { return (DoubleParameter)ParameterValues[TechnologicalOperationParameters.PrepTime]; }
		}

		public StringParameter Kvalitet
		{
			get { return (StringParameter)ParameterValues[TechnologicalOperationParameters.Kvalitet]; }
		}

		public StringParameter Roughless
		{
			get { return (StringParameter)ParameterValues[TechnologicalOperationParameters.Roughless]; }
		}

		public TimeSpan PieceTimeSpan
		{
			get
			{
				int ps;
				// With no unit linked, the stored value is taken as hours. For example, 1.5
				// becomes 5400 seconds.
				if (TPOperPieceTimeUnit == null)
				{
					ps = (int)(PieceTime.Value * 3600);
				}
				else
				{
					// With a unit linked, the value is converted from that unit into the base unit
					// of its class. The result is truncated to an int and used as seconds.
					ps = (int)TPOperPieceTimeUnit.Class.GetBaseUnit().Convert(PieceTime.Value, TPOperPieceTimeUnit);
				}

				// The fractional part of the seconds is dropped by the int cast above. For
				// example, 10.9 seconds gives a TimeSpan of 10 seconds.
				return new TimeSpan(0, 0, ps);
			}
		}

		public TimeSpan PrepTimeSpan
		{
			get
			{
				int ps;
				if (TPOperPrepTimeUnit == null)
				{
					// Same rule as PieceTimeSpan: with no unit, the value is hours, so 0.25
					// becomes 900 seconds.
					ps = (int)(PrepTime.Value * 3600);
				}
				else
				{
					ps = (int)TPOperPrepTimeUnit.Class.GetBaseUnit().Convert(PrepTime.Value, TPOperPrepTimeUnit);
				}

				return new TimeSpan(0, 0, ps);
			}
		}

		public TimeSpan SummTime
		{
			// The sum of the two spans above, each already truncated to whole seconds.
			get { return PieceTimeSpan + PrepTimeSpan; }
		}

		[Obsolete("Use property Code.")]
		public StringParameter OperCode
		{
			get { return (StringParameter)ParameterValues[TechnologicalOperationParameters.OperCode]; }
		}

		public StringParameter Code
		{
			// Shares the parameter with the obsolete OperCode. OnLinkChanged overwrites it
			// whenever the reference operation link changes.
			get { return (StringParameter)ParameterValues[TechnologicalOperationParameters.OperCode]; }
		}

		public Int32Parameter KOID
		{
			get { return (Int32Parameter)ParameterValues[TechnologicalOperationParameters.KOID]; }
		}

		public DoubleParameter OutKoef
		{
			get { return (DoubleParameter)ParameterValues[TechnologicalOperationParameters.OutKoef]; }
		}

		public BooleanParameter PutInRep
		{
			get { return (BooleanParameter)ParameterValues[TechnologicalOperationParameters.PutInRep]; }
		}

		public BooleanParameter NumInRep
		{
			get { return (BooleanParameter)ParameterValues[TechnologicalOperationParameters.NumInRep]; }
		}

		public StringParameter CAMProgramm
		{
			get { return (StringParameter)ParameterValues[TechnologicalOperationParameters.CAMProgramm]; }
		}

		public Int32Parameter MethodID
		{
			get { return (Int32Parameter)ParameterValues[TechnologicalOperationParameters.MethodID]; }
		}

		public StringParameter LinkedCode
		{
			// Reads the code parameter of the linked reference operation, cast to a parameter
			// container. Returns null when nothing is linked.
			get { return LinkedOperation != null ? ((ParameterContainer)LinkedOperation).ParameterValues[OperationTypesParameters.Code] as StringParameter : null; }
		}

		public Int32Parameter GTPNum
		{
			get { return (Int32Parameter)ParameterValues[TechnologicalOperationParameters.GTPNum]; }
		}

		public StringParameter OperDocuments
		{
			get { return (StringParameter)ParameterValues[TechnologicalOperationParameters.OperDocuments]; }
		}
		public OneToManyRelation TPOperationDSE
		{
			get { return Links.ToMany.LinkGroups.Find(OneToManyGroups.TPOperDSE) != null ? Links.ToMany[OneToManyGroups.TPOperDSE] : null; }
		}

		public TechnologicalOperationDSEReference OperationDSEReferenceInstance
		{
			get { return TPOperationDSE != null ? TPOperationDSE.LinkReference as TechnologicalOperationDSEReference : null; }
		}

		protected override string ToStringBase()
		{
			// Formats as the serial number and the name, for example "10 - Drilling".
			return string.Format("{0} - {1}", (int)this.SerialNumber, this.Name);
		}
		/// <summary>
		/// Вернет техпроцесс
		/// </summary>
		public TechnologicalProcess GetTP()
		{
			// Null when the master object is not a TechnologicalProcess. ResetSerialNumber(int?)
			// and UpdateSerialNumbers dereference it directly.
			return this.MasterObject as TechnologicalProcess;
		}
		/// <summary>
		/// Расчет времени на ТО в маршрутной операции
		/// </summary>
		public void SumTimeBySteps()
		{
			double sumPieceTime = 0;

            // The total is expressed in the operation's linked piece time unit, or in the
            // parameter's own unit when none is linked.
            Unit pointUnitTime = TPOperPieceTimeUnit == null ? PieceTime.ParameterInfo.Unit : TPOperPieceTimeUnit;
            var stepRef = StepReferenceInstance;
			if (stepRef != null)
			{
				// The objects are loaded first so that CountLoaded covers all steps.
				stepRef.Objects.Load();
				if (stepRef.Objects.CountLoaded > 0)
				{
					TechnologicalStep stepObj;
					Unit stepUnitFirst, stepUnitSecond;
					double valMain, valSecond;
					for (int i = 0; i < stepRef.Objects.CountLoaded; i++)
					{
						stepObj = stepRef.Objects[i] as TechnologicalStep;
                        // Each step time uses its own linked unit, falling back to its parameter's
                        // unit, so steps in minutes and in hours can add up correctly.
                        stepUnitFirst = stepObj.TPStepBaseTimeUnit == null ? stepObj.BaseTime.ParameterInfo.Unit : stepObj.TPStepBaseTimeUnit;
                        stepUnitSecond = stepObj.TPStepAddTimeUnit == null ? stepObj.AddTime.ParameterInfo.Unit : stepObj.TPStepAddTimeUnit;

                        // When either unit is missing, the raw value is added without conversion.
                        // For example, a base time of 2 min plus an added time of 30 s, into a
                        // minutes target, gives 2.5.
                        valMain = pointUnitTime != null && stepUnitFirst != null ? pointUnitTime.Convert(stepObj.BaseTime.Value, stepUnitFirst) : stepObj.BaseTime.Value;
                        valSecond = pointUnitTime != null && stepUnitSecond != null ? pointUnitTime.Convert(stepObj.AddTime.Value, stepUnitSecond) : stepObj.AddTime.Value;

                        sumPieceTime += valMain + valSecond;
					}
				}
			}

			// Writes only when the total differs, so an unchanged total raises no parameter
			// change.
			if (PieceTime.Value != sumPieceTime)
				PieceTime.Value = sumPieceTime;
		}
		/// <summary>
		/// Расчет времени на ТО в технологическом процессе
		/// </summary>
		public void SumTimeByTP()
		{
			if (TPOperLinksTP != null)
			{
				// Only the first object of the process link is used. With no process linked, the
				// method returns without touching the times.
				TPOperLinksTP.Objects.Load();

				TechnologicalProcess tp = TPOperLinksTP.Objects.FirstOrDefault() as TechnologicalProcess;
				if (tp == null)
					return;

				double sumPieceTime = 0;
				double sumPrepTime = 0;
				// Piece and preparation totals each use their own target unit, taken from the
				// linked unit or from the parameter.
				Unit pointUnitTime = TPOperPieceTimeUnit == null ? PieceTime.ParameterInfo.Unit : TPOperPieceTimeUnit;
				Unit pointUnitPrepTime = TPOperPrepTimeUnit == null ? PrepTime.ParameterInfo.Unit : TPOperPrepTimeUnit;
				var operRef = tp.OperationReferenceInstance;
				if (operRef != null)
				{
					operRef.Objects.Load();
					if (operRef.Objects.CountLoaded > 0)
					{
						TechnologicalOperation operObj;
						Unit operUnit, operPrepUnit;
						for (int i = 0; i < operRef.Objects.CountLoaded; i++)
						{
							// The loop covers every operation of the process except this one, so
							// the old PieceTime and PrepTime of this operation are not part of the
							// new totals.
							operObj = operRef.Objects[i] as TechnologicalOperation;
							if (operObj.SystemFields.Guid == SystemFields.Guid)
								continue;
							operUnit = operObj.TPOperPieceTimeUnit == null ? operObj.PieceTime.ParameterInfo.Unit : operObj.TPOperPieceTimeUnit;
							operPrepUnit = operObj.TPOperPrepTimeUnit == null ? operObj.PrepTime.ParameterInfo.Unit : operObj.TPOperPrepTimeUnit;

							// If either the target or the sibling's unit is missing, the sibling's
							// raw value is added unconverted.
							sumPieceTime += pointUnitTime == null || operUnit == null
                                ? operObj.PieceTime.Value
                                : pointUnitTime.Convert(operObj.PieceTime.Value, operUnit);

							sumPrepTime += pointUnitPrepTime == null || operPrepUnit == null
                                ? operObj.PrepTime.Value
                                : pointUnitPrepTime.Convert(operObj.PrepTime.Value, operPrepUnit);
						}
					}
				}

				// As in SumTimeBySteps, each time is written only when it changed.
				if (PieceTime.Value != sumPieceTime)
					PieceTime.Value = sumPieceTime;

				if (PrepTime.Value != sumPrepTime)
					PrepTime.Value = sumPrepTime;
			}
		}

		protected override void OnBeginChanges(bool isAdded)
		{
			// The base handler runs first. The new-object setup below then runs only when the
			// object is being added.
			base.OnBeginChanges(isAdded);

            if (IsAdded)
            {
                // The new order comes from the utilities and goes through the Order setter, so
                // ValidateOrder checks it before the serial number is derived from it.
                Order = TechnologyOrderManagementUtilities.GenerateNewOrderNumber(Reference);
                // Runs after the order is set because automatic numbering ranks this operation by
                // its order.
                ResetSerialNumber();

                // A missing time unit defaults to the parameter's own unit, so the time
                // conversions later have a unit to work with.
                if (TPOperPieceTimeUnit == null)
                    TPOperPieceTimeUnit = PieceTime.ParameterInfo.Unit;
                if (TPOperPrepTimeUnit == null)
                    TPOperPrepTimeUnit = PrepTime.ParameterInfo.Unit;
            }
		}

		protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
		{
			if (link == TPOperLinksRefOper)
			{
				// Unlinking the reference operation clears the code to an empty string rather than
				// keeping the old value.
				Code.Value = LinkedCode != null ? LinkedCode.Value : string.Empty;
			}
			else if (link == TPOperExcludeDSE)
			{
				// Each step is edited in its own session and the change is committed at once. An
				// excluded object added to or removed from the operation is mirrored into every
				// step's exclude link.
				foreach (TechnologicalStep step in StepReferenceInstance.Objects)
				{
					using (EditSession editSession = new EditSession(step, true))
					{
						// A non-null added object means a link was added. Otherwise the removed
						// object is unlinked from the step.
						if (addedObject != null)
						{
							step.TPStepExcludeDSE.AddLinkedObject(addedObject);
						}
						else
						{
                            step.TPStepExcludeDSE.RemoveLinkedObject(removedObject);
                        }
                        editSession.EndChanges();
					}
				}
			}
			// The base handler runs after the local updates for every link, including ones not
			// handled here.
			base.OnLinkChanged(link, addedObject, removedObject);
		}
        protected override void OnParameterChanged(Parameter p, object oldValue)
        {
            // Renumbering runs before the base handler sees the change.
            OnOrderChanged(p);
            base.OnParameterChanged(p, oldValue);
        }
        public void ResetSerialNumber()
        {
            switch (NumerationType)
            {
                // Auto and any unlisted type both recompute from the current order.
                case NumerationType.Auto:
                default:
                    ResetSerialNumber(Order);
                    break;

                // Manual numbering keeps whatever serial number is stored.
                case NumerationType.Manually:
                    break;

                case NumerationType.Disabled:
                    SerialNumber.SetNull();
                    break;
            }
        }
        public void ResetChildrenStepsOrders()
        {
            // The steps are reloaded so that every current step is renumbered. Each step opens and
            // closes its own edit around ResetSerialNumber.
            StepReferenceInstance.Objects.Reload();
            foreach (TechnologicalStep step in StepReferenceInstance.Objects)
            {
                step.BeginChanges(true);
                step.ResetSerialNumber();
                step.EndChanges();
            }
        }

        private void ResetSerialNumber(int? order)
        {
            // Looks at the other operations of the process whose order is lower than the given one
            // and whose numbering is automatic, and collects their serial numbers.
            var usedSn = GetTP().OperationGroup.Objects
                        .OfType<TechnologicalOperation>()
                        .Where(oper =>
                        {
                            if (oper.SystemFields.Guid != SystemFields.Guid)
                            {
                                if ((oper.Order.Value < order.Value))
                                {
                                    return (oper.NumerationType == NumerationTypes.NumerationType.Auto);
                                }
                            }
                            return false;
                        })
                        .Select(op => op.SerialNumber.GetInt32())
                        .ToList();

            // The new serial is the highest of those plus the operation interval, or the interval
            // alone when none precede. For example, earlier auto serials 10 and 20 give 20 plus
            // the interval.
            SerialNumber.Value = (usedSn.Count > 0 ? usedSn.Max() : 0) + TechnologyOrderManagementUtilities.OperationInterval;
        }

        private void OnOrderChanged(Parameter p)
        {
            if (p == null)
                return;

            // An order change uses the parameter's new value rather than reading Order, then
            // renumbers the whole process.
            if (p.ParameterInfo.IsSystem && p.ParameterInfo.SystemType == SystemParameterType.Order)
            {
                if (NumerationType == NumerationType.Auto)
                {
                    ResetSerialNumber((int?)p.Value);

                    UpdateSerialNumbers();
                }
            }

            // Switching to Auto recomputes the serial, and any other type clears it. In both cases
            // the index is emptied and all operations are renumbered.
            if (p.ParameterInfo.Guid == TechnologicalOperationParameters.NumerationType)
            {
                if(NumerationTypes.ParseValue(p as StringParameter) == NumerationType.Auto)
                {
                    ResetSerialNumber(Order);
                }
                else
                {
                    SerialNumber.SetNull();
                }
                Index.Value = Index.EmptyValue;
                UpdateSerialNumbers();
            }
        }
        private void UpdateSerialNumbers()
        {
            foreach (TechnologicalOperation oper in GetTP().OperationGroup.Objects.OfType<TechnologicalOperation>())
            {
                // Only operations not already being edited are opened here. This call ends only
                // those edits, so an edit opened by a caller is left for that caller to end.
                bool changeIsNotLocked = false;
                if (!oper.Changing)
                {
                    oper.BeginChanges(true);
                    changeIsNotLocked = true;
                }
                // Each operation, this one included, reapplies its own numeration rule against the
                // serials the others hold at that moment.
                oper.ResetSerialNumber();
                if (changeIsNotLocked)
                {
                    oper.EndChanges();
                }
            }
        }

        #region ITechnologicalOperationParametersProvider implementation

        string ITechnologicalOperationParametersProvider.Order
        {
            // Pads to at least three digits, so serial 5 gives "005", while 1234 stays "1234".
            get { return SerialNumber.GetString().PadLeft(3, '0'); }
            // The text is parsed with int.Parse, so non-numeric input throws instead of being
            // stored.
            set { SerialNumber.Value = int.Parse(value); }
        }

        string ITechnologicalOperationParametersProvider.Name
		{
            get { return Name; }
			set { Name.Value = value; }
		}

        string ITechnologicalOperationParametersProvider.Code
		{
            get { return Code; }
			set { Code.Value = value; }
		}

        string ITechnologicalOperationParametersProvider.Index
        {
            get { return Index; }
            set { Index.Value = value; }
        }

        int ITechnologicalOperationParametersProvider.Koid
		{
			get { return KOID; }
			set { KOID.Value = value; }
		}

        string ITechnologicalOperationParametersProvider.NCProgram
		{
			get { return CAMProgramm; }
			set { CAMProgramm.Value = value; }
		}

        double ITechnologicalOperationParametersProvider.PieceTime
		{
			get { return PieceTime; }
			set { PieceTime.Value = value; }
		}

        double ITechnologicalOperationParametersProvider.PrepTime
		{
			get { return PrepTime; }
			set { PrepTime.Value = value; }
		}

        Guid ITechnologicalOperationParametersProvider.AlternativeEquipmentGroup
		{
			get { return EquipmentFolderGuid; }
			set { EquipmentFolderGuid = value; }
		}

        ITechnologicalProcessParametersProvider ITechnologicalOperationParametersProvider.TechnologicalProcess
		{
            get { return GetTP(); }
        }

        Unit ITechnologicalOperationParametersProvider.PrepTimeUnit
		{
			get { return TPOperPrepTimeUnit; }
			set { TPOperPrepTimeUnit = value; }
		}
        Unit ITechnologicalOperationParametersProvider.PieceTimeUnit
        {
			get { return TPOperPieceTimeUnit; }
			set { TPOperPieceTimeUnit = value; }
		}

        string ITechnologicalOperationParametersProvider.Version
		{
            // No version is kept: reads give an empty string and writes are ignored.
            get { return string.Empty; }
            set { }
		}

        FileObject ITechnologicalObjectSketchProvider.Sketch
		{
			get { return LinkedSketch; }
		}

        CADObjectReceiver ITechnologicalObjectSketchProvider.CADObjectReceiver
		{
			get { return CADObjectReciever; }
		}
		
		CADValuesReceiver ITechnologicalObjectSketchProvider.CADValuesReceiver
		{
			get { return SketchValuesReceiver; }
		}

        /// <summary>
        /// The accessors store nothing, so handlers attached through the interface are never raised
        /// by this class.
        /// </summary>
        event EventHandler ITechnologicalObjectSketchProvider.SketchChanged { add { } remove { } }

        IEnumerable<ITechnologicalStepParametersProvider> ITechnologicalOperationParametersProvider.Steps
		{
            // Returns the live step objects of the step reference, not a copy.
            get { return StepReferenceInstance.Objects; }
		}

        IEnumerable<ITechnologicalEquipmentParametersProvider> ITechnologicalOperationParametersProvider.Equipments
		{
            get { return OperationEquipmentReferenceInstance.Objects; }
		}

        ITechnologicalEquipmentParametersProvider ITechnologicalOperationParametersProvider.CreateEquipment(string searchFilter)
        {
            var refInfo = Reference.Connection.ReferenceCatalog.Find(TechnologyReferences.TechnologicalEquipment);

            Filter filter = null;
            // A blank or whitespace filter stays null, which leads to an unlinked entry. Text that
            // CodeManager recognises as XML is deserialized, and any other text is parsed against
            // the equipment reference's description.
            if (!string.IsNullOrWhiteSpace(searchFilter))
                filter = SelroLia.DOCs.Model.References.Macros.CodeManager.IsXml(searchFilter)
                    ? Filter.Deserialize(searchFilter, refInfo.Connection)
                    : Filter.Parse(searchFilter, refInfo.Description);

            // Forwards through the interface to the Filter overload, which in turn forwards to the
            // ReferenceObject overload.
            return ((ITechnologicalOperationParametersProvider)this).CreateEquipment(filter);
        }

        /// <summary>
        /// As the 2.0 elements do it: only the first catalog object that matches the filter is
        /// used; with no filter or no match the entry is created unlinked.
        /// </summary>
        ITechnologicalEquipmentParametersProvider ITechnologicalOperationParametersProvider.CreateEquipment(Filter searchFilter)
        {
            ReferenceObject stoEquipment = null;
            if (searchFilter != null)
            {
                // A new reference to the equipment catalog is created for each call before
                // searching.
                Reference equipmentRef = Reference.Connection.ReferenceCatalog
                    .Find(TechnologyReferences.TechnologicalEquipment).CreateReference();
                stoEquipment = equipmentRef.Find(searchFilter, null).FirstOrDefault();
            }

            return ((ITechnologicalOperationParametersProvider)this).CreateEquipment(stoEquipment);
        }

        /// <summary>
        /// The name is copied from the catalog object into EquipStr when the link is made; any other
        /// object, or null, leaves the entry unlinked and unnamed.
        /// </summary>
        ITechnologicalEquipmentParametersProvider ITechnologicalOperationParametersProvider.CreateEquipment(ReferenceObject stoEquipment)
        {
            // The entry is created in the operation's equipment reference with its operation
            // equipment class, whether or not a catalog object is given.
            TechnologicalOperationEquipment equipment = OperationEquipmentReferenceInstance.CreateReferenceObject(OperationEquipmentReferenceInstance.Classes.GetTechnologicalOperationEquipmentClass());
            if (stoEquipment is SelroLia.DOCs.Technology.References.TechnologicalEquipmentReferenceObject linkedEquipment)
            {
                equipment.LinkedSTOObject = linkedEquipment;
                equipment.EquipStr.Value = linkedEquipment.Name;
            }

            return equipment;
        }

        IEnumerable<ITechnologicalMaterialParametersProvider> ITechnologicalOperationParametersProvider.Materials
		{
            get { return OperationMaterialReferenceInstance.Objects; }
        }

        ITechnologicalStepParametersProvider ITechnologicalOperationParametersProvider.CreateStep(ITechnologicalStepParametersProvider step)
		{
            // A prototype that is not a TechnologicalStep is rejected with an exception. Null
            // means a blank step.
            if(step != null && (!(step is TechnologicalStep)))
            {
                throw new InvalidOperationException("Incorrect prototype type.");
            }
            TechnologicalStep prototype = step as TechnologicalStep;
			if (prototype != null)
			{
				// A prototype is copied into this operation's steps table, and the copy is
				// returned.
				return (ITechnologicalStepParametersProvider)prototype.CreateCopy(TPSteps as OneToManyTable);
            }
            else
            {
                return StepReferenceInstance.CreateReferenceObject();
            }
        }

        IEnumerable<ITechnologicalInstructionParametersProvider> ITechnologicalOperationParametersProvider.Instructions
		{
			get { return OperationInstructionReferenceInstance.Objects; }
		}

		IEnumerable<ITechnologicalWorkerParametersProvider> ITechnologicalOperationParametersProvider.Workers
		{
			get { return OperationWorkersReferenceInstance.Objects; }
		}

        IEnumerable<UserReferenceObject> ITechnologicalOperationParametersProvider.ProductionUnits
		{
            // Only linked factory objects that are user reference objects are returned.
            get { return TPOperLinksFactory.Objects.OfType<UserReferenceObject>(); }
		}

        ProductionUnit ITechnologicalOperationParametersProvider.Shop
		{
			get { return Shop; }
			// Forwards to Shop, so the same kind check and replacement apply. A production unit of
			// the wrong kind is ignored.
			set { Shop = value; }
		}

        ProductionUnit ITechnologicalOperationParametersProvider.Area
		{
			get { return Area; }
			set { Area = value; }
		}

        ProductionUnit ITechnologicalOperationParametersProvider.Workplace
		{
			get { return Workplace; }
			set { Workplace = value; }
		}
		#endregion ITechnologicalOperationParametersProvider implementation
	}
}
