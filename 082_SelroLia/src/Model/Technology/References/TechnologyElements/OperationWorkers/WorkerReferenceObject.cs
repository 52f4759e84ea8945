/*
 * Represents one worker record, with typed accessors for its numeric and text rationing parameters
 * and for two linked objects. The same data is also exposed through
 * ITechnologicalWorkerParametersProvider. The interface members read by converting the typed
 * parameter to a plain value and write through the parameter's Value, so both views share the same
 * stored parameters. Field GUIDs select parameters through the base indexer, and relation GUIDs
 * select linked objects through GetObject and SetLinkedObject.
 */
using System;
using System.Diagnostics.CodeAnalysis;


using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.Model.Technology.Common.Services;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.Model.Technology.References.TechnologyElements.OperationWorkers
{
    /// <summary>
    /// Представляет член справочника "Профессии и 'сложности' работ"
    /// </summary>
    public class WorkerReferenceObject : SpecialReferenceObject<WorkersReference>, ITechnologicalWorkerParametersProvider
    {
        
        /// <summary>
        /// Each getter below passes one of these GUIDs to the base indexer and casts the result, so
        /// a stored parameter of another type throws InvalidCastException.
        /// </summary>
        public class FieldKeys
        {
            public static readonly Guid EN = new Guid("512091e0-b3bd-47d9-b51c-37e71af1d852");  //Ед.нормирования
            public static readonly Guid WorkCount = new Guid("1cfa06bf-5fc0-4f0c-8f4d-3b6ca2b718f2");  //Необходимое кол-во рабочих
            public static readonly Guid TimeKoef = new Guid("02f8e242-5189-46c7-bde3-9edd2fad44af"); //Коэффициент времени нарезки
            public static readonly Guid PrepTime = new Guid("96b0d0e6-d12c-4086-b8e9-022317f1707c"); //Подготовительное время
            public static readonly Guid Rank = new Guid("88a4a879-9616-4d67-bcf0-11f1a93c0a0b");  //Коэффициент сложности разряда
            public static readonly Guid AutoRange = new Guid("aa69919c-175f-4a7a-92f1-6116e7a01875"); //Коэффициент механизации автоматизации
            public static readonly Guid WorkConds = new Guid("9cd6fa95-9555-405a-a0da-560688c92130");  //Условия труда
            public static readonly Guid PieceTime = new Guid("18e43348-ea04-4b3d-8d6c-5a8eddc576d1");  //Время на штуку
        }

        /// <summary>
        /// Relation keys for the two linked objects. Only TPWorkerProfession is also reachable
        /// through the provider interface, and only for reading.
        /// </summary>
        public class RelationKeys
        {
            public static readonly Guid TPWorkerPieceTimeUnit = new Guid("cde30c0b-ff96-4aeb-b15a-e792e8b43544"); //Единицы штучек
            public static readonly Guid TPWorkerProfession = new Guid("b17f4611-17b8-47dc-a35e-a1555447e895");  //Профессии
        }

        #region Implementation of ITechnologicalWorkerParametersProvider
        /// <summary>
        /// Explicit members are visible only through the interface, so PrepTime and PieceTime on
        /// the class still return parameter objects. Several interface names differ from the field
        /// names: PieceTimeRatio maps to TimeKoef, Mechanization to AutoRange, UnitRationing to EN,
        /// NumberOfWorkers to WorkCount, CategoryOfWorker to Rank and LabourConditions to
        /// WorkConds.
        /// </summary>
        double ITechnologicalWorkerParametersProvider.PieceTimeRatio
        {
            get
            {
                // Returning the DoubleParameter as double relies on that parameter type's implicit
                // conversion. The int and string members below rely on the same kind of
                // conversion.
                return TimeKoef;
            }
            set
            {
                TimeKoef.Value = value;
            }
        }

        double ITechnologicalWorkerParametersProvider.PrepTime
        {
            get
            {
                return PrepTime;
            }
            set
            {
                PrepTime.Value = value;
            }
        }

        double ITechnologicalWorkerParametersProvider.PieceTime
        {
            get
            {
                return PieceTime;
            }
            set
            {
                PieceTime.Value = value;
            }
        }

        double ITechnologicalWorkerParametersProvider.Mechanization
        {
            get
            {
                return AutoRange;
            }
            set
            {
                AutoRange.Value = value;
            }
        }

        int ITechnologicalWorkerParametersProvider.UnitRationing
        {
            get
            {
                return EN;
            }
            set
            {
                EN.Value = value;
            }
        }

        int ITechnologicalWorkerParametersProvider.NumberOfWorkers
        {
            get
            {
                return WorkCount;
            }
            set
            {
                WorkCount.Value = value;
            }
        }

        int ITechnologicalWorkerParametersProvider.CategoryOfWorker
        {
            get
            {
                return Rank;
            }
            set
            {
                Rank.Value = value;
            }
        }

        string ITechnologicalWorkerParametersProvider.LabourConditions
        {
            get
            {
                return WorkConds;
            }
            set
            {
                WorkConds.Value = value;
            }
        }

        /// <summary>
        /// This member is read-only through the interface; the profession can be changed only
        /// through TPWorkerProfession on the class.
        /// </summary>
        DOCs.Model.References.ReferenceObject ITechnologicalWorkerParametersProvider.Profession
        {
            get
            {
                return TPWorkerProfession;
            }
        }
        #endregion

        internal WorkerReferenceObject(WorkersReference reference) : base(reference)
        {
        }

        /// <summary>
        /// Direct cast of the base class object, so a class of another type throws
        /// InvalidCastException.
        /// </summary>
        public new WorkerType Class
        {
            get { return (WorkerType)base.Class; }
        }

        public Int32Parameter EN
        {
            get { return (Int32Parameter)base[FieldKeys.EN]; }
        }

        public Int32Parameter WorkCount
        {
            get { return (Int32Parameter)base[FieldKeys.WorkCount]; }
        }

        public DoubleParameter TimeKoef
        {
            get { return (DoubleParameter)base[FieldKeys.TimeKoef]; }
        }

        public DoubleParameter PrepTime
        {
            get { return (DoubleParameter)base[FieldKeys.PrepTime]; }
        }

        public Int32Parameter Rank
        {
            get { return (Int32Parameter)base[FieldKeys.Rank]; }
        }

        public DoubleParameter AutoRange
        {
            get { return (DoubleParameter)base[FieldKeys.AutoRange]; }
        }

        public StringParameter WorkConds
        {
            get { return (StringParameter)base[FieldKeys.WorkConds]; }
        }

        public DoubleParameter PieceTime
        {
            get { return (DoubleParameter)base[FieldKeys.PieceTime]; }
        }

        /// <summary>
        /// This link is not part of the provider interface and is read and written only through
        /// this property.
        /// </summary>
        public ReferenceObject TPWorkerPieceTimeUnit
        {
            // GetObject and SetLinkedObject both address the link by the same relation key, so the
            // getter and setter always act on one relation.
            get { return GetObject(RelationKeys.TPWorkerPieceTimeUnit); }
            set { SetLinkedObject(RelationKeys.TPWorkerPieceTimeUnit, value); }
        }

        public ReferenceObject TPWorkerProfession
        {
            get { return GetObject(RelationKeys.TPWorkerProfession); }
            set { SetLinkedObject(RelationKeys.TPWorkerProfession, value); }
        }




    }
}
