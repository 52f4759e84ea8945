using System;
using System.IO;
using System.Security;
using SelroLia.DOCs.Common;
using SelroLia.Model.Technology.Exceptions;
using SelroLia.Reporting;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.AccessControl;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.MakingChanges;
using SelroLia.DOCs.Model.Macros.Files;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.ObjectProcessingKinds;
using SelroLia.DOCs.Model.References.Personnel;
using SelroLia.DOCs.Model.References.StepTemplates;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using SelroLia.Model.Technology.Manufacturing.InterfaceType;
using SelroLia.DOCs.Model.References.Plans;
using SelroLia.DOCs.Model.View;
using SelroLia.Model.Technology.TechnologicalObjectReferenceParameters;
using SelroLia.Technology;
using DirectoryInfo = System.IO.DirectoryInfo;
using SelroLia.DOCs.Model.References.ChangeMethods;
using SelroLia.Model.Technology.Manufacturing.ProcessClassifier;
using Point = System.Drawing.Point;
using SelroLia.DOCs.Model.Users;
using System.Data;
using SelroLia.Model.Technology.MachineHelpers;
using SelroLia.DOCs.Model.Numeration;
using SelroLia.Model.Technology.YearPlanHelpers;
using DataTable = System.Data.DataTable;
using SelroLia.DOCs.Model.References.Loads;
using SelroLia.DOCs.Model.References.Work;
using SelroLia.DOCs.Model.References.Inspections;
using System.Drawing;
using SelroLia.DOCs.Model.References.Requests;
using SelroLia.DOCs.Model.References.Laboratory;
using SelroLia.DOCs.Model.References.Projects;
using SelroLia.DOCs.Model.References.Programs;
using SelroLia.DOCs.Model.References.Documents;
using SelroLia.Model.Technology.WorkResourceIssue;
using SelroLia.Technology.BinaryMatrixHelpers;
using SelroLia.DOCs.Model.References.Declarations;
using SelroLia.DOCs.Model.References.AccessGroups;
using SelroLia.DOCs.Model.References.Attachments;
using SelroLia.DOCs.Model.References.Tables;
using SelroLia.Model.Technology.BillOfMaterials;
using Unit = SelroLia.DOCs.Model.References.Units.Unit;

namespace SelroLia.Technology.References
{
    using Common;
    using SelroLia.Model.Technology;

    /// <summary>
    /// Этот класс представляет формат со скрытием нулевых значений.
    /// </summary>
    public class NumericZeroHideFormat : System.ICustomFormatter, System.IFormatProvider
    {
        #region Implementation of ICustomFormatter

        /// <summary>
        /// The formatter hands back itself only when a custom formatter is requested; for any other
        /// format type it returns null, so number and date culture settings are not supplied by
        /// this class.
        /// </summary>
        public object GetFormat(System.Type argType)
        {
            if (argType == typeof(System.ICustomFormatter))
                return this;

            return null;
        }

        /// <summary>
        /// The result for a zero value is an empty string and not a formatted "0", so a table
        /// column built with this formatter shows blank cells wherever the quantity is zero.
        /// </summary>
        public string Format(string formatString, object argToBeFormatted, System.IFormatProvider provider)
        {
            // Only a boxed double or int equal to zero is blanked; a zero of any other numeric
            // type, such as decimal, float or long, falls through and prints as "0". A double of
            // -0.0 also compares equal to 0.0 here, so it prints blank too.
            if (argToBeFormatted is double && (double)argToBeFormatted == 0.0
                || argToBeFormatted is int && (int)argToBeFormatted == 0)
            {
                return ""; // Скрываем если равно нулю.
            }

            // Values that support format strings keep the caller's format string and provider, so
            // a pattern such as "F2" still applies to non-zero numbers, for example 2.5 prints as
            // "2.50".
            if (argToBeFormatted is IFormattable)
            {
                return ((System.IFormattable)argToBeFormatted).ToString(formatString, provider);
            }
            // A null argument reaches this line, because neither type test above matches null, and
            // calling ToString on it throws.
            return argToBeFormatted.ToString();
        }
        #endregion
    }

    /// <summary>
    /// Этот класс определяет Guid'ы параметров видов обработки.
    /// </summary>
    public static class ProcessingKindsParameters
    {
        public static readonly Guid Name = new Guid("F36634C9-C5E0-4821-9B26-1F170B1B9B7F");
        public static readonly Guid Code = new Guid("652770AC-D934-4AB1-BF1B-D9D106929CE3");
        public static readonly Guid InterfaceType = new Guid("D7ABF8DF-6C69-4E98-8330-246A66B1A771");
    }

    /// <summary>
    /// Этот класс определяет Guid'ы параметров шаблона технологических действий.
    /// </summary>
    public static class StepTemplateParameters
    {
        public static readonly Guid TemplateText = new Guid("D885CBEE-A6E5-4709-8B42-4928B8C5853A");
    }

    /// <summary>
    /// Этот класс определяет Guid'ы групп один-ко-многим объектов операций над оборудованием.
    /// </summary>
    public static class OperationEquipmentOneToManyGroups
    {
        public static readonly Guid TPOperEquipLinksWorkers = new Guid("6A0CFFEF-11B2-4336-BE84-6E4498EAC367");
    }

    /// <summary>
    /// Этот класс определяет Guid'ы макросов.
    /// </summary>
    public static class MacrosParameters
    {
        public static readonly Guid MacroName = new Guid("8334853D-8B04-4716-B3E2-19BC0A360384");
        public static readonly Guid ProgrammCode = new Guid("3D654359-8567-49B3-8060-516F5F2F2AD2");
    }

    /// <summary>
    /// Представляет объект операции контроля.
    /// </summary>
    public class OperationControl : TechnologicalOperation
    {
        /// <summary>
        /// The constructor is internal so that only code in this assembly, such as the reference
        /// factory, can create these operation objects.
        /// </summary>
        internal OperationControl(TechnologicalOperationReference reference)
            : base(reference)
        {
        }

        #region Параметры

        /// <summary>
        /// Возвращает параметр "Количество деталей на контроль".
        /// </summary>
        public Int32Parameter ControlNumber
        {
            // The direct cast throws if the value stored under this identifier is not an
            // Int32Parameter, so the identifier and the parameter type must match.
            get { return (Int32Parameter)ParameterValues[OperationControlParameters.ControlNumber]; }
        }
        /// <summary>
        /// Возвращает параметр "Процент контроля".
        /// </summary>
        public DoubleParameter ControlProcent
        {
            get { return (DoubleParameter)ParameterValues[OperationControlParameters.ControlProcent]; }
        }
        /// <summary>
        /// Возвращает параметр "Периодичность".
        /// </summary>
        public StringParameter ControlPeriod
        {
            get { return (StringParameter)ParameterValues[OperationControlParameters.ControlPeriod]; }
        }

        #endregion

        #region OperationControlParameters

        /// <summary>
        /// Этот класс определяет Guid'ы параметров объекта операции контроля.
        /// </summary>
        internal static class OperationControlParameters
        {
            public static readonly Guid ControlNumber = new Guid("2CC747B6-B166-4D2F-B5C8-62D1E66E75DC");     // Количество деталей на контроль
            public static readonly Guid ControlProcent = new Guid("60967545-7B50-4524-9226-7FF38535DA05");     // Процент контроля
            public static readonly Guid ControlPeriod = new Guid("B9E9C299-F02B-43BD-B605-274BEE136028");     // Периодичность
        }

        #endregion
    }

    /// <summary>
    /// Представляет объект операции гальванопокрытия.
    /// </summary>
    public class OperationGalvanic : TechnologicalOperation
    {
        internal OperationGalvanic(TechnologicalOperationReference reference)
            : base(reference)
        {
        }

        #region Параметры

        /// <summary>
        /// Возвращает параметр "Температура раствора".
        /// </summary>
        public DoubleParameter MortarTemp
        {
            // The direct cast requires the parameter stored under this identifier to be a
            // DoubleParameter.
            get { return (DoubleParameter)ParameterValues[OperationGalvanicParameters.MortarTemp]; }
        }
        /// <summary>
        /// Возвращает параметр "Плотность тока раствора".
        /// </summary>
        public DoubleParameter CurrentDensity
        {
            get { return (DoubleParameter)ParameterValues[OperationGalvanicParameters.CurrentDensity]; }
        }

        #endregion

        #region OperationGalvanicParameters

        /// <summary>
        /// Определяет Guid'ы параметров объекта операции гальванопокрытия.
        /// </summary>
        internal static class OperationGalvanicParameters
        {
            public static readonly Guid MortarTemp = new Guid("42CC1525-D816-4320-BC4A-A2A123B972D1");          // температура раствора
            /// <summary>
            /// Current density is kept in amperes per square decimetre, so values must be entered
            /// in that unit.
            /// </summary>
            public static readonly Guid CurrentDensity = new Guid("0CB55901-DA17-4EAF-A0F3-75F03CA02FEB");      // плотность тока, А/дм2
        }

        #endregion
    }

    /// <summary>
    /// Представляет объект операции термической обработки.
    /// </summary>
    public class OperationTermo : TechnologicalOperation
    {
        internal OperationTermo(TechnologicalOperationReference reference)
            : base(reference)
        {
        }

        #region Параметры

        /// <summary>
        /// Возвращает параметр "Нагрев, C min".
        /// </summary>
        public DoubleParameter HeatMin
        {
            // Minimum and maximum heating temperatures are kept as two separate parameters;
            // nothing in this class checks that the minimum does not exceed the maximum.
            get { return (DoubleParameter)ParameterValues[OperationTermoParameters.HeatMin]; }
        }
        /// <summary>
        /// Возвращает параметр "Нагрев, C max".
        /// </summary>
        public DoubleParameter HeatMax
        {
            get { return (DoubleParameter)ParameterValues[OperationTermoParameters.HeatMax]; }
        }
        /// <summary>
        /// Возвращает параметр "Твердость HRc".
        /// </summary>
        public StringParameter Hardness
        {
            // Hardness is stored as a string, so a range such as a lower and upper value written
            // together can be stored without conversion.
            get { return (StringParameter)ParameterValues[OperationTermoParameters.Hardness]; }
        }

        #endregion

        #region OperationTermoParameters

        /// <summary>
        /// Определяет Guid'ы параметров объекта операции термообработки.
        /// </summary>
        internal static class OperationTermoParameters
        {
            public static readonly Guid HeatMin = new Guid("B11CAD00-E7EB-4EB9-BD83-44FC42A19F48");        // Нагрев, C min
            public static readonly Guid HeatMax = new Guid("D6229F3A-2EAF-414C-901A-CC9DAE73E3B5");        // Нагрев, C max
            public static readonly Guid Hardness = new Guid("6C0B431D-AE55-48D0-96AF-12E08CDC48D1");       // Твердость HRc
        }

        #endregion
    }

    /// <summary>
    /// Представляет дополнительные параметры для ГТП.
    /// </summary>
    public class TechnologicalProcessAdditionalParameter :
        SpecialReferenceObject<TechnologicalProcessAdditionalParameterReference>
    {
        internal TechnologicalProcessAdditionalParameter(TechnologicalProcessAdditionalParameterReference reference) :
            base(reference)
        {
        }

        #region Ссылки

        public OneToOneLink TPLinksAddPar
        {
            get
            {
                // The one-to-one group is first looked up with Find, so a class that lacks this
                // link group yields null instead of failing on the indexer.
                return Links.ToOne.LinkGroups.Find(OneToOneGroups.TPLinksAddPar) == null ?
                       null :
                       Links.ToOne[OneToOneGroups.TPLinksAddPar];
            }
        }
        /// <summary>
        /// Возвращает/устанавливает объект, на которого указывает параметр "Дополнительный параметр".
        /// </summary>
        public ReferenceObject AdditionalParameter
        {
            get
            {
                // Both the getter and the setter go through the link property, so on a class
                // without the link the getter returns null and the setter does nothing without
                // reporting it.
                return TPLinksAddPar == null ?
                       null :
                       TPLinksAddPar.LinkedObject;
            }
            set
            {
                if (TPLinksAddPar != null)
                    TPLinksAddPar.SetLinkedObject(value);
            }
        }

        #endregion

        #region Параметры

        /// <summary>
        /// Возвращает параметр "Значение".
        /// </summary>
        public StringParameter ParValue
        {
            get { return (StringParameter)ParameterValues[AdditionalParameters.ParValue]; }
        }
        /// <summary>
        /// возвращает значение параметра "Имя" доп.параметра.
        /// </summary>
        public StringParameter ParName
        {
            get
            {
                // Name and caption are read from the linked parameter definition object and not
                // from this record; with no linked object the property returns null, so callers
                // must check for null before reading a value.
                return AdditionalParameter != null ? (StringParameter)AdditionalParameter.ParameterValues[TechnologicalAddParameters.ParName] : null;
            }
        }
        /// <summary>
        /// возвращает значение параметра "Обозначение" доп.параметра.
        /// </summary>
        public StringParameter ParCaption
        {
            get
            {
                return AdditionalParameter != null ? (StringParameter)AdditionalParameter.ParameterValues[TechnologicalAddParameters.ParCaption] : null;
            }
        }
        /// <summary>
        /// Возвращает параметр "Формула".
        /// </summary>
        public StringParameter ParFormula
        {
            get { return (StringParameter)ParameterValues[AdditionalParameters.ParFormula]; }
        }

        #endregion

        #region Связи

        /// <summary>
        /// Возвращает связь "Один-к-одному" между объектами доп. параметра и ДСЕ (если ссылается не на ДСЕ, то связи не будет).
        /// </summary>
        public OneToOneLink TPAddParLinksDSE
        {
            get
            {
                // The link to a part or assembly only exists on classes that refer to one; on
                // other classes the group is absent and this returns null.
                return Links.ToOne.LinkGroups.Find(OneToOneGroups.TPAddParLinksDSE) == null ?
                    null :
                    Links.ToOne[OneToOneGroups.TPAddParLinksDSE];
            }
        }
        /// <summary>
        /// Возвращает/устанавливает связанный объект ДСЕ.
        /// </summary>
        public ReferenceObject LinkedDSE
        {
            get
            {
                // The null-conditional calls make both read and write quietly do nothing when the
                // link group is absent.
                return TPAddParLinksDSE?.LinkedObject;
            }
            set
            {
                TPAddParLinksDSE?.SetLinkedObject(value);
            }
        }

        #endregion

        #region Переопределённые методы

        /// <summary>
        /// The owning object is told about the change after the base delete has run, so it re-reads
        /// its parameters in their state after the deletion.
        /// </summary>
        protected override void OnDelete()
        {
            base.OnDelete();
            MasterObject.OnParameterChanged(null);
        }

        /// <summary>
        /// The owning object is notified after the base save in both cases, a new record and an
        /// edited one, so it always sees the stored values.
        /// </summary>
        protected override void OnSave(bool isAdded)
        {
            base.OnSave(isAdded);
            MasterObject.OnParameterChanged(null);
        }

        #endregion

        #region Доступные свойства

        /// <summary>
        /// Возвращает True, если объект является объетом доп. параметра ГТП.
        /// </summary>
        public bool IsGTPAdditationalParameter => Class.IsInherit(AddParClasses.AddParGTP);

        /// <summary>
        /// Возвращает True, если объект является объетом доп. параметра ДСЕ.
        /// </summary>
        public bool IsDSEAdditationalParameter => !IsGTPAdditationalParameter;

        #endregion

        #region Внутренние классы и структуры
        /// <summary>
        /// Этот класс определяет Guid'ы параметров дополнительных параметров .
        /// </summary>
        static class AdditionalParameters
        {
            public static readonly Guid ParValue = new Guid("19DE7AFE-3990-4077-BDF4-31099593B34B");    // Значение
            public static readonly Guid ParFormula = new Guid("436BD6F3-9473-41A9-B3BC-47264EE1A0D9");    // Формула
        }

        /// <summary>
        /// Этот класс определяет Guid'ы групп связей один-к-одному.
        /// </summary>
        public static class OneToOneGroups
        {
            public static readonly Guid TPLinksAddPar = new Guid("7E6C8E4E-B864-4D65-9574-C2D68F18C185");            // Ссылка на доп. параметры
            public static readonly Guid TPAddParLinksDSE = new Guid("13302AD7-4968-488C-9735-8E7667E3CBB9");         // Ссылка на ДСЕ
        }

        /// <summary>
        /// Этот класс определяет Guid'ы классов доп.параметров.
        /// </summary>
        public static class AddParClasses
        {
            public static readonly Guid AddParGTP = new Guid("89A072A2-88B1-474D-8FE3-AD02BC674FA0");
        }
        #endregion

    }

    /// <summary>
    /// Представляет дополнительные параметры для операции.
    /// </summary>
    public class TechnologicalOperationAdditionalParameter :
        SpecialReferenceObject<TechnologicalOperationAdditionalParameterReference>
    {
        internal TechnologicalOperationAdditionalParameter(TechnologicalOperationAdditionalParameterReference reference) :
            base(reference)
        {
        }

        #region Ссылки

        public OneToOneLink TPOperLinksAddPar
        {
            get
            {
                // The link group is checked with Find before indexing, so a class without this
                // group gives null instead of throwing.
                return Links.ToOne.LinkGroups.Find(OneToOneGroups.TPOperLinksAddPar) == null ?
                       null :
                       Links.ToOne[OneToOneGroups.TPOperLinksAddPar];
            }
        }
        /// <summary>
        /// Возвращает объект, на которого указывает параметр "Дополнительный параметр".
        /// </summary>
        public ReferenceObject AdditionalParameter
        {
            get
            {
                // This property only reads; unlike the process parameter class, this class offers
                // no setter for the linked definition.
                return TPOperLinksAddPar == null ?
                       null :
                       TPOperLinksAddPar.LinkedObject;
            }
        }

        #endregion

        #region Параметры

        /// <summary>
        /// Возвращает параметр "Значение".
        /// </summary>
        public StringParameter ParValue
        {
            get { return (StringParameter)ParameterValues[AdditionalParameters.ParValue]; }
        }
        /// <summary>
        /// возвращает значение параметра "Имя" доп.параметра.
        /// </summary>
        public StringParameter ParName
        {
            get
            {
                // Name and caption come from the linked definition and are null when nothing is
                // linked.
                return AdditionalParameter != null ? (StringParameter)AdditionalParameter.ParameterValues[TechnologicalAddParameters.ParName] : null;
            }
        }
        /// <summary>
        /// возвращает значение параметра "Обозначение" доп.параметра.
        /// </summary>
        public StringParameter ParCaption
        {
            get
            {
                return AdditionalParameter!=null? (StringParameter)AdditionalParameter.ParameterValues[TechnologicalAddParameters.ParCaption]: null;
            }
        }

        #endregion

        #region Переопределённые методы

        /// <summary>
        /// After the base delete, the owning operation is notified so that it refreshes its
        /// dependent parameter values.
        /// </summary>
        protected override void OnDelete()
        {
            base.OnDelete();
            MasterObject.OnParameterChanged(null);
        }

        /// <summary>
        /// The owning operation is notified after every save, whether the record is new or edited.
        /// </summary>
        protected override void OnSave(bool isAdded)
        {
            base.OnSave(isAdded);
            MasterObject.OnParameterChanged(null);
        }

        #endregion

        #region Внутренние классы и структуры
        /// <summary>
        /// Этот класс определяет Guid'ы параметров дополнительных параметров .
        /// </summary>
        static class AdditionalParameters
        {
            public static readonly Guid ParValue = new Guid("7F03A63E-E195-4705-887F-791307DBCF6F");    // Значение
        }

        /// <summary>
        /// Этот класс определяет Guid'ы групп связей один-к-одному.
        /// </summary>
        static class OneToOneGroups
        {
            public static readonly Guid TPOperLinksAddPar = new Guid("78F8A3EA-4E99-4F20-BC99-3C0083E894F3");            // Ссылка на доп. параметры
        }

        #endregion
    }

    /// <summary>
    /// Представляет дополнительные параметры для шага.
    /// </summary>
    public class TechnologicalStepAdditionalParameter :
        SpecialReferenceObject<TechnologicalStepAdditionalParameterReference>
    {
        internal TechnologicalStepAdditionalParameter(TechnologicalStepAdditionalParameterReference reference) :
            base(reference)
        {
        }

        #region Ссылки

        public OneToOneLink TPStepLinksAddPar
        {
            get
            {
                // The link group is checked before indexing, so a step parameter whose class lacks
                // the link returns null.
                return Links.ToOne.LinkGroups.Find(OneToOneGroups.TPStepLinksAddPar) == null ?
                       null :
                       Links.ToOne[OneToOneGroups.TPStepLinksAddPar];
            }
        }
        /// <summary>
        /// Возвращает объект, на которого указывает параметр "Дополнительный параметр".
        /// </summary>
        public ReferenceObject AdditionalParameter
        {
            get
            {
                return TPStepLinksAddPar == null ?
                       null :
                       TPStepLinksAddPar.LinkedObject;
            }
        }

        #endregion

        #region Параметры

        /// <summary>
        /// Возвращает параметр "Значение".
        /// </summary>
        public StringParameter ParValue
        {
            get { return (StringParameter)ParameterValues[AdditionalParameters.ParValue]; }
        }
        /// <summary>
        /// возвращает значение параметра "Имя" доп.параметра.
        /// </summary>
        public StringParameter ParName
        {
            get
            {
                // Name and caption depend on the linked definition and are null when nothing is
                // linked.
                return AdditionalParameter != null ? (StringParameter)AdditionalParameter.ParameterValues[TechnologicalAddParameters.ParName] : null;
            }
        }
        /// <summary>
        /// возвращает значение параметра "Обозначение" доп.параметра.
        /// </summary>
        public StringParameter ParCaption
        {
            get
            {
                return AdditionalParameter != null ? (StringParameter)AdditionalParameter.ParameterValues[TechnologicalAddParameters.ParCaption] : null;
            }
        }

        #endregion

        #region Переопределённые методы

        /// <summary>
        /// After the base delete, the owning step is notified of the change.
        /// </summary>
        protected override void OnDelete()
        {
            base.OnDelete();
            MasterObject.OnParameterChanged(null);
        }

        /// <summary>
        /// The owning step is notified after each save, for a new record and for an edited one.
        /// </summary>
        protected override void OnSave(bool isAdded)
        {
            base.OnSave(isAdded);
            MasterObject.OnParameterChanged(null);
        }

        #endregion

        #region Внутренние классы и структуры
        /// <summary>
        /// Этот класс определяет Guid'ы параметров дополнительных параметров .
        /// </summary>
        static class AdditionalParameters
        {
            public static readonly Guid ParValue = new Guid("9F4F0CFF-6FB3-48BE-870F-5E1F99F47E9D");    // Значение
        }

        /// <summary>
        /// Этот класс определяет Guid'ы групп связей один-к-одному.
        /// </summary>
        static class OneToOneGroups
        {
            public static readonly Guid TPStepLinksAddPar = new Guid("4D73EEA9-6424-4F3C-8F2E-A4288485A9BB");            // Ссылка на доп. параметры
        }

        #endregion
    }

    /// <summary>
    /// Представляет ссылку на справочник для объектов справочника "Доп. параметры ГТП".
    /// </summary>
    public class TechnologicalProcessAdditionalParameterReference : SpecialReference<TechnologicalProcessAdditionalParameter>
    {
        private TechnologicalProcessAdditionalParameterReference(ParameterGroup masterGroup) : base(masterGroup)
        {
        }

        /// <summary>
        /// Возвращает дерево классов справочника, если в классе поиска был указан справочник.
        /// </summary>
        public TechnologicalProcessAdditionalParameterTypeTree Classes
        {
            // The "as" cast returns null when the base class tree is of another type, so callers
            // must check the result for null.
            get { return base.Classes as TechnologicalProcessAdditionalParameterTypeTree; }
        }

        #region Переопределённые методы

        /// <summary>
        /// The same object type is returned for every class in this reference, so the class object
        /// passed in does not affect which type is created.
        /// </summary>
        protected override TechnologicalProcessAdditionalParameter CreateReferenceObjectForClass(ClassObject classObject)
        {
            return new TechnologicalProcessAdditionalParameter(this);
        }

        #endregion

        /// <summary>
        /// Этот класс используется для создания ссылок и дерева классов.
        /// </summary>
        internal class Factory : SpecialReferenceFactory<TechnologicalProcessAdditionalParameterReference, TechnologicalProcessAdditionalParameterTypeTree>
        {
            #region Переопределённые методы

            /// <summary>
            /// The factory builds the reference and its class tree from the same master parameter
            /// group, which keeps the two bound to one group.
            /// </summary>
            public override TechnologicalProcessAdditionalParameterReference CreateReference(ParameterGroup masterGroup)
            {
                return new TechnologicalProcessAdditionalParameterReference(masterGroup);
            }

            public override TechnologicalProcessAdditionalParameterTypeTree CreateClassTree(ParameterGroup masterGroup)
            {
                return new TechnologicalProcessAdditionalParameterTypeTree(masterGroup);
            }
            #endregion
        }
    }

    /// <summary>
    /// Представляет ссылку на справочник для объектов справочника "Доп. параметры операций".
    /// </summary>
    public class TechnologicalOperationAdditionalParameterReference : SpecialReference<TechnologicalOperationAdditionalParameter>
    {
        private TechnologicalOperationAdditionalParameterReference(ParameterGroup masterGroup) : base(masterGroup)
        {
        }

        /// <summary>
        /// Возвращает дерево классов справочника, если в классе поиска был указан справочник.
        /// </summary>
        public TechnologicalOperationAdditionalParameterTypeTree Classes
        {
            get { return base.Classes as TechnologicalOperationAdditionalParameterTypeTree; }
        }

        #region Переопределённые методы

        /// <summary>
        /// The same object type is returned for every class in this reference, whatever class
        /// object is passed in.
        /// </summary>
        protected override TechnologicalOperationAdditionalParameter CreateReferenceObjectForClass(ClassObject classObject)
        {
            return new TechnologicalOperationAdditionalParameter(this);
        }

        #endregion

        /// <summary>
        /// Этот класс используется для создания ссылок и дерева классов.
        /// </summary>
        internal class Factory : SpecialReferenceFactory<TechnologicalOperationAdditionalParameterReference, TechnologicalOperationAdditionalParameterTypeTree>
        {
            #region Переопределённые методы

            public override TechnologicalOperationAdditionalParameterReference CreateReference(ParameterGroup masterGroup)
            {
                return new TechnologicalOperationAdditionalParameterReference(masterGroup);
            }

            public override TechnologicalOperationAdditionalParameterTypeTree CreateClassTree(ParameterGroup masterGroup)
            {
                return new TechnologicalOperationAdditionalParameterTypeTree(masterGroup);
            }
            #endregion
        }
    }

    /// <summary>
    /// Представляет ссылку на справочник для объектов справочника "Доп. параметры шагов".
    /// </summary>
    public class TechnologicalStepAdditionalParameterReference : SpecialReference<TechnologicalStepAdditionalParameter>
    {
        private TechnologicalStepAdditionalParameterReference(ParameterGroup masterGroup) : base(masterGroup)
        {
        }

        /// <summary>
        /// Возвращает дерево классов справочника, если в классе поиска был указан справочник.
        /// </summary>
        public TechnologicalStepAdditionalParameterTypeTree Classes
        {
            get { return base.Classes as TechnologicalStepAdditionalParameterTypeTree; }
        }

        #region Переопределённые методы

        /// <summary>
        /// The same object type is returned for every class in this reference, whatever class
        /// object is passed in.
        /// </summary>
        protected override TechnologicalStepAdditionalParameter CreateReferenceObjectForClass(ClassObject classObject)
        {
            return new TechnologicalStepAdditionalParameter(this);
        }

        #endregion

        /// <summary>
        /// Этот класс используется для создания ссылок и дерева классов.
        /// </summary>
        internal class Factory : SpecialReferenceFactory<TechnologicalStepAdditionalParameterReference, TechnologicalStepAdditionalParameterTypeTree>
        {
            #region Переопределённые методы

            public override TechnologicalStepAdditionalParameterReference CreateReference(ParameterGroup masterGroup)
            {
                return new TechnologicalStepAdditionalParameterReference(masterGroup);
            }

            public override TechnologicalStepAdditionalParameterTypeTree CreateClassTree(ParameterGroup masterGroup)
            {
                return new TechnologicalStepAdditionalParameterTypeTree(masterGroup);
            }
            #endregion
        }
    }

    /// <summary>
    /// Представляет вариант кодирования ТП.
    /// </summary>
    public class TechnologicalProcessCondition :
        SpecialReferenceObject<TechnologicalProcessConditionReference>
    {
        internal TechnologicalProcessCondition(TechnologicalProcessConditionReference reference) :
            base(reference)
        {
        }

        #region Ссылки

        public OneToOneLink TPConditionLinksText
        {
            get
            {
                // The link group is checked with Find before indexing, so a class without the rule
                // link returns null.
                return Links.ToOne.LinkGroups.Find(ConditionParameters.TPConditionLinksText) == null ?
                       null :
                       Links.ToOne[ConditionParameters.TPConditionLinksText];
            }
        }
        /// <summary>
        /// Возвращает объект, на которого указывает параметр "Ссылка на правило кодирования".
        /// </summary>
        public ReferenceObject LinkedCondition
        {
            get
            {
                return TPConditionLinksText == null ?
                       null :
                       TPConditionLinksText.LinkedObject;
            }
        }

        #endregion

        #region Параметры

        /// <summary>
        /// Возвращает параметр "Краткое описание условия".
        /// </summary>
        public StringParameter CondTxt
        {
            get { return (StringParameter) ParameterValues[ConditionParameters.CondTxt];}
        }

        #endregion

        #region Переопределённые методы

        /// <summary>
        /// The owning process is notified after the base delete so that it picks up the removed
        /// condition.
        /// </summary>
        protected override void OnDelete()
        {
            base.OnDelete();
            MasterObject.OnParameterChanged(null);
        }

        /// <summary>
        /// The owning process is notified after each save of a condition, whether it was added or
        /// edited.
        /// </summary>
        protected override void OnSave(bool isAdded)
        {
            base.OnSave(isAdded);
            MasterObject.OnParameterChanged(null);
        }

        #endregion

        #region Внутренние классы и структуры
        /// <summary>
        /// Этот класс определяет Guid'ы параметров объекта варианта кодирования.
        /// </summary>
        static class ConditionParameters
        {
            public static readonly Guid CondTxt = new Guid("E05E8CF3-79C8-4054-B5C6-4B638D99EE7F");                // Краткое описание условия
            public static readonly Guid TPConditionLinksText = new Guid("F137F0FD-A098-46D4-BE1D-B8F25115F941");    // Ссылка на правило кодирования
        }
        #endregion
    }

    /// <summary>
    /// Представляет ссылку на справочник для объектов справочника "Варианты кодирования ТП".
    /// </summary>
    public class TechnologicalProcessConditionReference : SpecialReference<TechnologicalProcessCondition>
    {
        private TechnologicalProcessConditionReference(ParameterGroup masterGroup) : base(masterGroup)
        {
        }

        /// <summary>
        /// Возвращает дерево классов справочника, если в классе поиска был указан справочник.
        /// </summary>
        public TechnologyProcessConditionTypeTree Classes
        {
            get { return base.Classes as TechnologyProcessConditionTypeTree; }
        }

        #region Переопределённые методы

        /// <summary>
        /// Every class of this reference is mapped to the single condition type.
        /// </summary>
        protected override TechnologicalProcessCondition CreateReferenceObjectForClass(ClassObject classObject)
        {
            return new TechnologicalProcessCondition(this);
        }

        #endregion

        /// <summary>
        /// Этот класс используется для создания ссылок и дерева классов.
        /// </summary>
        internal class Factory : SpecialReferenceFactory<TechnologicalProcessConditionReference, TechnologyProcessConditionTypeTree>
        {
            #region Переопределённые методы

            public override TechnologicalProcessConditionReference CreateReference(ParameterGroup masterGroup)
            {
                return new TechnologicalProcessConditionReference(masterGroup);
            }

            public override TechnologyProcessConditionTypeTree CreateClassTree(ParameterGroup masterGroup)
            {
                return new TechnologyProcessConditionTypeTree(masterGroup);
            }
            #endregion
        }
    }

    /// <summary>
    /// Представляет покрытие ТП.
    /// </summary>
    public class TechnologicalProcessCover :
        SpecialReferenceObject<TechnologicalProcessCoverReference>
    {
        internal TechnologicalProcessCover(TechnologicalProcessCoverReference reference) :
            base(reference)
        {
        }

        #region Ссылки

        public OneToOneLink TPLinksCover
        {
            get
            {
                // The link group is checked with Find before indexing, so a class without the
                // coating link returns null.
                return Links.ToOne.LinkGroups.Find(CoverParameters.TPLinksCover) == null ?
                       null :
                       Links.ToOne[CoverParameters.TPLinksCover];
            }
        }
        /// <summary>
        /// Возвращает объект, на которого указывает параметр "Покрытие".
        /// </summary>
        public ReferenceObject LinkedCover
        {
            get
            {
                return TPLinksCover == null ?
                       null :
                       TPLinksCover.LinkedObject;
            }
        }

        #endregion

        #region Параметры

        /// <summary>
        /// Возвращает параметр "Название покрытия".
        /// </summary>
        public StringParameter Name
        {
            get { return (StringParameter)ParameterValues[CoverParameters.Name]; }
        }
        /// <summary>
        /// Возвращает параметр "Толщина покрытия".
        /// </summary>
        public DoubleParameter Thickness
        {
            get { return (DoubleParameter)ParameterValues[CoverParameters.Thickness]; }
        }

        /// <summary>
        /// Возвращает связь "Один-к-одному" покрытия с объектом "Единица измерения".
        /// </summary>
        public OneToOneLink TPCoverThicknessLinksUnit
        {
            get
            {
                return Links.ToOne.LinkGroups.Find(CoverParameters.TPCoverThicknessLinksUnit) == null ?
                       null :
                       Links.ToOne[CoverParameters.TPCoverThicknessLinksUnit];
            }
        }
        /// <summary>
        /// Возвращает/устанавливает единицу измерения толщины покрытия.
        /// </summary>
        public Unit TPCoverThicknessUnit
        {
            get
            {
                // The linked object is cast directly to Unit, so an object of any other type
                // linked through this group makes the getter throw.
                return TPCoverThicknessLinksUnit == null ?
                       null :
                       (Unit)TPCoverThicknessLinksUnit.LinkedObject;
            }
            // The setter is private, so code outside this class cannot change the thickness unit
            // through this property; on a class without the link it does nothing.
            private set
            {
                if (TPCoverThicknessLinksUnit != null)
                    TPCoverThicknessLinksUnit.SetLinkedObject(value);
            }
        }

        #endregion

        #region Переопределённые методы

        /// <summary>
        /// The owning process is notified after the base delete of a coating.
        /// </summary>
        protected override void OnDelete()
        {
            base.OnDelete();
            MasterObject.OnParameterChanged(null);
        }

        /// <summary>
        /// The owning process is notified after each save of a coating, whether it was added or
        /// edited.
        /// </summary>
        protected override void OnSave(bool isAdded)
        {
            base.OnSave(isAdded);
            MasterObject.OnParameterChanged(null);
        }

        #endregion

        #region Внутренние классы и структуры
        /// <summary>
        /// Этот класс определяет Guid'ы параметров объекта покрытия.
        /// </summary>
        static class CoverParameters
        {
            public static readonly Guid Name = new Guid("2A5E17E6-A1E7-4B00-97C8-E23941D6DB14");                   // Название покрытия
            public static readonly Guid Thickness = new Guid("9CE62A95-6284-481C-B49C-BC93641E59B2");               // Толщина покрытия
            public static readonly Guid TPLinksCover = new Guid("896C2959-F268-4A66-914C-321948A91AFE");            // Покрытие
            public static readonly Guid TPCoverThicknessLinksUnit = new Guid("2B9F66BF-925A-492B-820A-A7671997D51E");   // Связь с единицами измерения
        }
        #endregion
    }

    /// <summary>
    /// Представляет ссылку на справочник для объектов справочника "Покрытия ТП".
    /// </summary>
    public class TechnologicalProcessCoverReference : SpecialReference<TechnologicalProcessCover>
    {
        private TechnologicalProcessCoverReference(ParameterGroup masterGroup) : base(masterGroup)
        {
        }

        /// <summary>
        /// Возвращает дерево классов справочника, если в классе поиска был указан справочник.
        /// </summary>
        public TechnologyProcessCoverTypeTree Classes
        {
            get { return base.Classes as TechnologyProcessCoverTypeTree; }
        }

        #region Переопределённые методы

        /// <summary>
        /// Every class of this reference is mapped to the single coating type.
        /// </summary>
        protected override TechnologicalProcessCover CreateReferenceObjectForClass(ClassObject classObject)
        {
            return new TechnologicalProcessCover(this);
        }

        #endregion

        /// <summary>
        /// Этот класс используется для создания ссылок и дерева классов.
        /// </summary>
        internal class Factory : SpecialReferenceFactory<TechnologicalProcessCoverReference, TechnologyProcessCoverTypeTree>
        {
            #region Переопределённые методы

            public override TechnologicalProcessCoverReference CreateReference(ParameterGroup masterGroup)
            {
                return new TechnologicalProcessCoverReference(masterGroup);
            }

            public override TechnologyProcessCoverTypeTree CreateClassTree(ParameterGroup masterGroup)
            {
                return new TechnologyProcessCoverTypeTree(masterGroup);
            }
            #endregion
        }
    }


    ///<summary>
    /// Этот объект представляет папку.
    ///</summary>
    public class TechnologicalFolder : TechnologicalReferenceObject
    {
        /// <summary>
        /// A folder is created on the process reference itself and holds no parameters or links of
        /// its own.
        /// </summary>
        public TechnologicalFolder(TechnologicalProcessReference reference) : base(reference)
        {
        }

        /// <summary>
        /// A visitor walking the technology tree gets no callback for a folder, so folders add
        /// nothing to what the visitor collects.
        /// </summary>
        public override void Accept(SelroLia.Model.Technology.Common.Interfaces.ITechnologicalObjectsVisitor visitor)
        {
        }
    }
}
