/*
 * Wraps one worker entry of a technological operation as a reference object. It exposes the
 * entry's stored parameters (rank, times, counts, conditions) and the profession reached through a
 * one-to-one link, and it derives a rate by matching the worker's rank against the profession's
 * tariff group. It can also add or remove this worker in an equipment object's worker link, saving
 * this object first when it has no database id yet. After each save or delete it calls the master
 * object's OnParameterChanged with a null parameter. The rest of the file holds the reference
 * class with its nested factory, Guid constant sets, a registry path helper and plain row classes
 * for grids.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.Permissions;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Computations;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.References.Tables;
using SelroLia.DOCs.Utils;
using SelroLia.Model.Technology.References.ParametersProvider;

namespace SelroLia.Technology.References
{
    /// <summary>
    /// The explicit interface members below read values straight from the typed parameter objects,
    /// which relies on their implicit conversion to double, int or string, and they write through
    /// each parameter's Value property.
    /// </summary>
    public class TechnologicalOperationWorker : SpecialReferenceObject<TechnologicalOperationWorkerReference>, ITechnologicalWorkerParametersProvider, ITechnologicalObjectParametersProvider
    {
        #region Private tools  

        /// <summary>
        /// Guid keys for this object's own parameters and for its two one-to-one link groups, used
        /// by the properties below.
        /// </summary>
        static class WorkerParameters
        {
            public static readonly Guid Rank = new Guid("672CDBFD-000D-4114-AE04-E805393A134A");
            public static readonly Guid EN = new Guid("9FC8620C-E8F2-4A31-A4DD-7207135DE7B7");
            public static readonly Guid TimeKoef = new Guid("692798DF-F911-4D43-AA9F-59A292F65F32");
            public static readonly Guid WorkCount = new Guid("2BE7265A-4A39-4012-A314-0B1136C20AEF");
            public static readonly Guid AutoRange = new Guid("988F3C95-15D8-4077-9063-7556509AF435");
            public static readonly Guid WorkConds = new Guid("3E9EF0D1-0B7D-4AED-A5FB-537B79188251");
            public static readonly Guid PieceTime = new Guid("4B249E65-B5B2-43AD-B3F3-B92B57D469A4");
            public static readonly Guid PrepTime = new Guid("088DBA21-7814-498E-9D91-F91D30C3E172");
            public static readonly Guid TPOperWorkerLinksProfession = new Guid("C041A2A6-0FD8-45D0-A1AD-7A65843EF5D2");
            public static readonly Guid TPOperWorkerPieceTimeLinksUnit = new Guid("4ED4DDD4-D968-4C1B-81F4-5090191ED986");
        }
        #endregion

        /// <summary>
        /// Internal, so callers get instances through the reference's CreateReferenceObjectForClass
        /// rather than constructing them.
        /// </summary>
        internal TechnologicalOperationWorker(TechnologicalOperationWorkerReference reference)
            : base(reference)
        {
        }

        /// <summary>
        /// The group is looked up in LinkGroups before the one-to-one indexer is used, so an object
        /// whose class lacks the profession link yields null instead of indexing a missing group.
        /// </summary>
        public OneToOneLink TPOperWorkerLinksProfession
        {
            get { return this.Links.ToOne.LinkGroups.Find(WorkerParameters.TPOperWorkerLinksProfession) != null ? this.Links.ToOne[WorkerParameters.TPOperWorkerLinksProfession] : null; }
        }
        /// <summary>
        /// Null either when the profession link group is absent or when the link has no linked
        /// object.
        /// </summary>
        public ReferenceObject LinkedProfObject
        {
            get { return TPOperWorkerLinksProfession != null ? TPOperWorkerLinksProfession.LinkedObject : null; }
        }

        /// <summary>
        /// Each parameter property casts the ParameterValues entry to a fixed type; a stored
        /// parameter of a different type would make the cast throw.
        /// </summary>
        public Int32Parameter Rank
        {
            get { return (Int32Parameter)ParameterValues[WorkerParameters.Rank]; }
        }

        public Int32Parameter EN
        {
            get { return (Int32Parameter)ParameterValues[WorkerParameters.EN]; }
        }

        public DoubleParameter TimeKoef
        {
            get { return (DoubleParameter)ParameterValues[WorkerParameters.TimeKoef]; }
        }

        public Int32Parameter WorkCount
        {
            get { return (Int32Parameter)ParameterValues[WorkerParameters.WorkCount]; }
        }

        public DoubleParameter AutoRange
        {
            get { return (DoubleParameter)ParameterValues[WorkerParameters.AutoRange]; }
        }

        public StringParameter WorkConds
        {
            get { return (StringParameter)ParameterValues[WorkerParameters.WorkConds]; }
        }

        public DoubleParameter PieceTime
        {
            get { return (DoubleParameter)ParameterValues[WorkerParameters.PieceTime]; }
        }

        public DoubleParameter PrepTime
        {
            get { return (DoubleParameter)ParameterValues[WorkerParameters.PrepTime]; }
        }

        #region Parameters of Linked profession

        /// <summary>
        /// Reads profession parameters from the linked profession object and returns null when no
        /// profession is linked, so callers must null-check before using Value.
        /// </summary>
        public StringParameter ProfName
        {
            get { return LinkedProfObject != null ? (StringParameter)LinkedProfObject.ParameterValues[ProfessionParameters.ProfName] : null; }
        }

        public StringParameter ProfCode
        {
            get { return LinkedProfObject != null ? (StringParameter)LinkedProfObject.ParameterValues[ProfessionParameters.ProfCode] : null; }
        }

        public StringParameter ProfSMallCode
        {
            get { return LinkedProfObject != null ? (StringParameter)LinkedProfObject.ParameterValues[ProfessionParameters.ProfSmallCode] : null; }
        }
        #endregion

        #region Rate

        /// <summary>
        /// Finds this worker's rate in the linked profession's tariff group by rank.
        /// </summary>
        public DoubleParameter Rate
        {
            get
            {
                // With no profession there is no tariff group to search, so the rate is null.
                if (LinkedProfObject == null)
                    return null;

                // Unlike the one-to-one links above, the tariff group link is indexed directly,
                // without first checking that the group exists.
                ReferenceObjectCollection refCol = LinkedProfObject.Links.ToMany[ProfessionParameters.TariffGroup].LinkReference.Objects;

                // The first tariff whose rank equals this worker's rank wins. Example: Rank 3 and
                // tariffs ranked 2 (rate 1.1) and 3 (rate 1.25) give the 1.25 parameter. No match,
                // or a missing rank on either side, gives null.
                ReferenceObject refObjTariff = refCol == null ? null : refCol
                    .FirstOrDefault(ro =>
                    {
                        Int32Parameter tariffRank = (Int32Parameter)ro.ParameterValues[TariffParameters.Rank];
                        return tariffRank != null && Rank != null && tariffRank.Value == Rank.Value;
                    });

                return refObjTariff != null ? (DoubleParameter)refObjTariff.ParameterValues[TariffParameters.Rate] : null;
            }
        }
        #endregion

        /// <summary>
        /// Same guarded lookup as the profession link, but for the unit attached to piece time.
        /// </summary>
        public OneToOneLink TPOperWorkerPieceTimeLinksUnit
        {
            get { return this.Links.ToOne.LinkGroups.Find(WorkerParameters.TPOperWorkerPieceTimeLinksUnit) != null ? this.Links.ToOne[WorkerParameters.TPOperWorkerPieceTimeLinksUnit] : null; }
        }
        public SelroLia.DOCs.Model.References.Units.Unit TPOperWorkerPieceTimeUnit
        {
            get { return TPOperWorkerPieceTimeLinksUnit != null ? (SelroLia.DOCs.Model.References.Units.Unit)TPOperWorkerPieceTimeLinksUnit.LinkedObject : null; }
            // When the unit link group is absent, the setter does nothing and raises no error.
            set { if (TPOperWorkerPieceTimeLinksUnit != null) TPOperWorkerPieceTimeLinksUnit.SetLinkedObject(value); }
        }

        #region Equipment links
        /// <summary>
        /// Linear scan of the equipment's linked workers, comparing system ids; it returns false
        /// for null equipment, a missing link or a null object collection.
        /// </summary>
        public bool IsLinkedToEquipment(TechnologicalOperationEquipment objEquip)
        {
            Boolean isLink = false;

            if (objEquip != null && objEquip.TPOperEquipLinksWorkers != null && objEquip.TPOperEquipLinksWorkers.LinkReference.Objects != null)
            {
                foreach (ReferenceObject refObj in objEquip.TPOperEquipLinksWorkers.LinkReference.Objects)
                {
                    if (refObj.SystemFields.Id == this.SystemFields.Id)
                    {
                        isLink = true;
                        break;
                    }
                }
            }

            return isLink;
        }

        /// <summary>
        /// Links only when SaveObjectForId reports a nonzero id, so a worker that cannot be saved
        /// is silently not linked.
        /// </summary>
        public void LinkToEquipment(TechnologicalOperationEquipment objEquip)
        {
            if (objEquip != null && objEquip.TPOperEquipLinksWorkers != null && SaveObjectForId(this))
            {
                // An edit session is opened only if the equipment is not already being changed,
                // and only that session is ended afterwards. A caller's own open session stays
                // open for the caller to finish.
                bool mode = !objEquip.Changing;

                if (mode)
                    objEquip.BeginChanges(true);

                objEquip.AddLinkedObject(objEquip.TPOperEquipLinksWorkers.LinkGroup, this);

                if (mode)
                    objEquip.EndChanges();
            }
        }

        /// <summary>
        /// Returns true when the object has a database id. An object that is being edited and still
        /// has id 0 is saved first, then each master up the chain that is still being edited is
        /// saved too. An unsaved object that is not being edited is not saved and returns false.
        /// </summary>
        public bool SaveObjectForId(ReferenceObject refObj)
        {
            // Если объект еще не сохранен в БД и в процессе редактирования, то сначала сохраняем его в БД, а потом все остальное.
            if ((refObj.Changing) && (refObj.SystemFields.Id == 0))
            {
                refObj.ApplyChanges();
                ReferenceObject refObjChild = refObj.MasterObject;
                // Родительские объекты, находящиеся в процессе редактирования, тоже сохраняем
                while (refObjChild != null)
                {
                    if (refObjChild.Changing)
                        refObjChild.ApplyChanges();
                    refObjChild = refObjChild.MasterObject;
                }
            }
            return refObj.SystemFields.Id != 0 ? true : false;
        }

        /// <summary>
        /// Mirrors LinkToEquipment, including the conditional edit session, but does not save this
        /// object first.
        /// </summary>
        public void UnLinkFromEquipment(TechnologicalOperationEquipment objEquip)
        {
            if (objEquip != null && objEquip.TPOperEquipLinksWorkers != null)
            {
                bool mode = !objEquip.Changing;

                if (mode)
                    objEquip.BeginChanges(true);

                objEquip.RemoveLinkedObject(objEquip.TPOperEquipLinksWorkers.LinkGroup, this);

                if (mode)
                    objEquip.EndChanges();
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Runs the base delete first, then notifies the master with a null parameter rather than a
        /// specific changed one.
        /// </summary>
        protected override void OnDelete()
        {
            base.OnDelete();

            MasterObject.OnParameterChanged((Parameter)null);
        }

        /// <summary>
        /// Passes isAdded to the base save unchanged, then notifies the master in the same way as
        /// OnDelete.
        /// </summary>
        protected override void OnSave(bool isAdded)
        {
            base.OnSave(isAdded);

            MasterObject.OnParameterChanged((Parameter)null);
        }
        #endregion

        #region ITechnologicalWorkerParametersProvider Members

        /// <summary>
        /// Получает или задает коэффициент норм времени для расценки.
        /// </summary>
        double ITechnologicalWorkerParametersProvider.PieceTimeRatio { get { return TimeKoef; } set { TimeKoef.Value = value; } }

        /// <summary>
        /// Получает или задает подготовительно-заключительное время.
        /// </summary>
        double ITechnologicalWorkerParametersProvider.PrepTime { get { return PrepTime; } set { PrepTime.Value = value; } }

        /// <summary>
        /// Получает или задает штучное время.
        /// </summary>
        double ITechnologicalWorkerParametersProvider.PieceTime { get { return PieceTime; } set { PieceTime.Value = value; } }

        /// <summary>
        /// Получает или задает степень автоматизации.
        /// </summary>
        double ITechnologicalWorkerParametersProvider.Mechanization { get { return AutoRange; } set { AutoRange.Value = value; } }

        /// <summary>
        /// Получает или задает единицу нормирования.
        /// </summary>
        int ITechnologicalWorkerParametersProvider.UnitRationing { get { return EN; } set { EN.Value = value; } }

        /// <summary>
        /// Получает или задает количество работников.
        /// </summary>
        int ITechnologicalWorkerParametersProvider.NumberOfWorkers { get { return WorkCount; } set { WorkCount.Value = value; } }

        /// <summary>
        /// Получает или задает категорию работника.
        /// </summary>
        int ITechnologicalWorkerParametersProvider.CategoryOfWorker { get { return Rank; } set { Rank.Value = value; } }

        /// <summary>
        /// Получает или задает условия труда.
        /// </summary>
        string ITechnologicalWorkerParametersProvider.LabourConditions { get { return WorkConds; } set { WorkConds.Value = value; } }

        /// <summary>
        /// Получает профессию.
        /// </summary>
        ReferenceObject ITechnologicalWorkerParametersProvider.Profession { get { return LinkedProfObject; } }
        #endregion
    }

    /// <summary>
    /// Reference that produces TechnologicalOperationWorker objects; its constructor is private, so
    /// instances come from the nested Factory.
    /// </summary>
    public class TechnologicalOperationWorkerReference : SpecialReference<TechnologicalOperationWorker>
    {
        private TechnologicalOperationWorkerReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }
        /// <summary>
        /// Hides the base Classes with the specific tree type; the as-cast yields null if the base
        /// tree is of another type.
        /// </summary>
        public TechnologyOperationWorkerTypeTree Classes
        {
            get
            {
                return base.Classes as TechnologyOperationWorkerTypeTree;
            }
        }
        /// <summary>
        /// The class object is not consulted, so every class in this reference produces the same
        /// object type.
        /// </summary>
        protected override TechnologicalOperationWorker CreateReferenceObjectForClass(SelroLia.DOCs.Model.Classes.ClassObject classObject)
        {
            return new TechnologicalOperationWorker(this);
        }

        /// <summary>
        /// Supplies both the reference and its class tree from the same master parameter group.
        /// </summary>
        internal class Factory : SelroLia.DOCs.Model.References.SpecialReferenceFactory
            <TechnologicalOperationWorkerReference, TechnologyOperationWorkerTypeTree>
        {
            public Factory() : base() { }

            public override TechnologicalOperationWorkerReference CreateReference(ParameterGroup masterGroup)
            {
                return new TechnologicalOperationWorkerReference(masterGroup);
            }

            public override TechnologyOperationWorkerTypeTree CreateClassTree(ParameterGroup masterGroup)
            {
                return new TechnologyOperationWorkerTypeTree(masterGroup);
            }
        }
    }

    /// <summary>
    /// Guid keys grouped under panel names; their values are used as given.
    /// </summary>
    public static class TPWaysPanelType
    {
        public static readonly Guid OperationWay = new Guid("49E9DE56-8304-4510-9BC1-3878C8B45A03");
        public static readonly Guid ShopWay = new Guid("320B5313-5803-4ae8-A875-02E4EF15D648");
        public static readonly Guid TechnologyProcessItems = new Guid("64F94E9C-B970-4D57-855C-24AB984CE09E");
        public static readonly Guid DraftsFilesPreview = new Guid("8A815A3A-337F-492A-A3EE-E378AE87565C");
        public static readonly Guid GroupTechnologyProcessParametrization = new Guid("c12fb8c0-af78-463a-8ee8-595cbb7a6d0e");
    }

    public static class EquipmentTypes
    {
        public static readonly Guid B = new Guid("A0468938-0E70-414D-B6F3-DB40244D1D30");
        public static readonly Guid PR = new Guid("722A4733-3819-41F5-A1BE-67F8DD3F91E7");
        public static readonly Guid ZH = new Guid("900D23F2-AE0D-4C49-A0D9-742B5CD6D462");
        public static readonly Guid VI = new Guid("CBDCE63B-C91A-4F28-97C4-36F50E1C265C");
        public static readonly Guid RI = new Guid("43C7C3C3-95BF-4934-9032-4A6C7A27BB2F");
        public static readonly Guid SI = new Guid("05573D4F-955A-4925-8AB8-9621D8B2E747");
        public static readonly Guid SL = new Guid("A3DE31C9-4B00-4209-B69F-9061FD4FDCC2");
        public static readonly Guid K = new Guid("60A1C24D-35BD-41D0-BE45-A2FBDCC41BD6");
        public static readonly Guid M = new Guid("2A90D021-1AA0-4CD6-9DC4-723EF05EDDB4");
        public static readonly Guid O = new Guid("B2DE4E76-9EF4-4021-A0B9-E7B3E6A72F4F");
        public static readonly Guid SZ = new Guid("F42303E0-27A3-4050-BBE8-DE7AD23421DD");

    }

    public static class RegistryEntries
    {
        /// <summary>
        /// Расположение ключа в реестре для ТП (Технология)
        /// </summary>
        public static string TechnologyFolder
        {
            // Built on every access by appending a fixed subkey to the current client
            // configuration's registry key, so a change of connection configuration is picked up.
            get { return SelroLia.DOCs.Model.ServerGateway.Connection.CurrentConfiguration.AsClientConfiguration.RegistryKey + @"\Applications\Технология"; }
        }
        /// <summary>
        /// Код текущего ТП в реестре (Технология)
        /// </summary>
        public static readonly String CurrentTPID = "CurrentTPID";
    }

    /// <summary>
    /// Plain row holder with string columns for a step parameter grid.
    /// </summary>
    public class StepParametersForGrid
    {
        public string ParName { get; set; }
        public string ParValue { get; set; }
        public string Formula { get; set; }
        public string CADVariable { get; set; }
        public string CADObject { get; set; }
    }
    /// <summary>
    /// Row holder for surface parameters: numeric value, deviations, grade and roughness class,
    /// plus text columns.
    /// </summary>
    public class SurfaceParametersForGrid
    {
        public double ParValue { get; set; }
        public string ParValueEI { get; set; }
        public string Tolerance { get; set; }
        public double DeviationUp { get; set; }
        public double DeviationDown { get; set; }
        public int Kvalitet { get; set; }
        public string ParName { get; set; }
        public string Roughness { get; set; }
        public int RoughnessClass { get; set; }
        public string TextValue { get; set; }
        public string Formula { get; set; }
        public string CADVariable { get; set; }
        public string CADObject { get; set; }

        /// <summary>
        /// Unit and roughness objects are kept as public fields next to the display columns, rather
        /// than as properties.
        /// </summary>
        public SelroLia.DOCs.Model.References.Units.Unit ObjectEI;
        public SelroLia.DOCs.Model.References.ReferenceObject ObjectRoughness;
    }
    /// <summary>
    /// Row holder pairing a nomenclature object and its parent with their denotations, amount and
    /// rest.
    /// </summary>
    public class DSEParametersForGrid
    {
        public String ComplexDenotation { get; set; }
        public String ParentComplexDenotation { get; set; }
        public double Amount { get; set; }
        public double Rest { get; set; }

        public NomenclatureObject ObjectDSE;
        public NomenclatureObject ObjectParentSE;
        public Guid GuidDSE;
    }
    /// <summary>
    /// Holds a parent and child id pair; both fields are public and can still be changed after
    /// construction.
    /// </summary>
    public class ObjectsPair
    {
        public int ParentObjectId;
        public int ChildObjectId;
        public ObjectsPair(int idParent, int idChild)
        {
            ParentObjectId = idParent;
            ChildObjectId = idChild;
        }

        /// <summary>
        /// Joins the ids with an ampersand, e.g. parent 12 and child 5 give "12&amp;5". Integer ids
        /// never contain "&amp;", so distinct pairs give distinct codes.
        /// </summary>
        public string PairCode
        {
            get { return ParentObjectId.ToString() + "&" + ChildObjectId.ToString(); }
        }
    }
}
