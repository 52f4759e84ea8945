/*
 * Holds the operation settings of an inclusion rule: paths inside the operation reference to the
 * producing department, the per-piece time and the preparation time, plus where each time unit
 * comes from and a fallback unit for each. The department path and each unit path are paired with
 * a ValueSource. Changing a source drops its path, and a path setter accepts a path only if, for
 * link sources, it resolves to a group in the expected reference: users for the department, units
 * for the time units. ReadXml rebuilds the settings from XML attributes, WriteXml stores them back
 * as attributes, and IsRuleValid checks that enough is set.
 */
using System;
using System.Xml;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Links;

namespace SelroLia.DOCs.References.InclusionRules
{
    /// <summary>
    /// Элемент, содержащий параметры операций.
    /// </summary>
    class OperationParametersInclusionRuleElement : InclusionRuleElement
    {
        /// <summary>
        /// Конструктор объекта.
        /// </summary>
        /// <param name="owner">Коллекция, содержащая текущий объект.</param>
        public OperationParametersInclusionRuleElement(InclusionRuleElementsCollection owner) :
            base(owner)
        {
        }

        /// <summary>
        /// Cached operation reference; the getter fills it lazily and the setter can replace it.
        /// </summary>
        private ParameterGroup _operationReference;

        /// <summary>
        /// Справочник операций.
        /// </summary>
        public ParameterGroup OperationReference
        {
            // Because of the ??, a null from GetSourceGroup is not cached, so it is looked up
            // again on the next read.
            get { return _operationReference ?? (_operationReference = GetSourceGroup()); }
            set { _operationReference = value; }
        }

        /// <summary>
        /// The rule needs the operation reference, the department path, both time paths, and for
        /// each time either a unit path or a default unit. For example, a rule with
        /// PieceTimeUnitPath null but PieceTimeDefaultUnit set still passes.
        /// </summary>
        public bool IsRuleValid()
        {
            if (OperationReference == null)
                return false;

            if (DepartmentPath == null || PieceTimePath == null || PrepTimePath == null || 
                (PieceTimeUnitPath == null && PieceTimeDefaultUnit == null) || 
                (PrepTimeUnitPath == null && PrepTimeDefaultUnit == null))
                return false;

            return true;
        }

        /// <summary>
        /// Cached unit found in the Units reference by a fixed Guid; it stays null while the Units
        /// reference or the unit is missing, and the lookup is retried on each read.
        /// </summary>
        private Unit _hourUnit;
        private Unit HourUnit
        {
            get
            {
                if (_hourUnit == null)
                {
                    var units = Owner.Connection.References.Units;
                    if(units != null)
                        _hourUnit = units.Find(new Guid("61b6b39c-5248-44c7-bfc4-c189c6708009")); //Час
                }
                return _hourUnit;
            }
        }

        /// <summary>
        /// Zero means not loaded yet. An id that really is 0 would be read again on every access.
        /// </summary>
        private int _userReferenceId;
        private int UserReferenceId
        {
            get
            {
                if (_userReferenceId == 0)
                    _userReferenceId = Owner.Connection.References.Users.Id;
                return _userReferenceId;
            }
        }

        /// <summary>
        /// Stays 0 while the Units reference is unavailable. Path checks against units then compare
        /// group ids with 0.
        /// </summary>
        private int _unitReferenceId;
        private int UnitReferenceId
        {
            get
            {
                if (_unitReferenceId == 0)
                {
                    var units = Owner.Connection.References.Units;
                    if (units != null)
                        _unitReferenceId = units.Id;
                }
                return _unitReferenceId;
            }
        }

        private ValueSource _departmentSource;
        /// <summary>
        /// Источник значения подразделения-производителя операции.
        /// </summary>
        public ValueSource DepartmentSource
        {
            get { return _departmentSource; }
            set
            {
                // Setting the same source again keeps the current path. Any real change discards
                // it, because a path that was valid for the old source may not be valid for the
                // new one.
                if (_departmentSource == value)
                    return;

                _departmentSource = value;
                DepartmentPath = null;
            }
        }

        private ReferencePath _departmentPath;
        /// <summary>
        /// Путь подразделения-производителя операции.
        /// </summary>
        public ReferencePath DepartmentPath
        {
            get { return _departmentPath; }
            set
            {
                if (_departmentPath == value)
                    return;

                // A path that fails validation is ignored without error, and the previous path
                // stays in place.
                if (IsValidParameterGroup(value, DepartmentSource, UserReferenceId))
                    _departmentPath = value;
            }
        }

        private bool _departmentParentSearch;
        /// <summary>
        /// Признак того, что при поиске технического маршрута следует рассматривать подразделения, 
        /// содержащие в своем составе то подразделение, которое указано в поле 'Подразделение-производитель'.
        /// </summary>
        public bool DepartmentParentSearch
        {
            // The stored flag takes effect only when the operation reference has the Simple
            // hierarchy type. Otherwise the getter reports false even after true was assigned.
            get { return _departmentParentSearch && OperationReference.HierarchyType == ReferenceHierarchyType.Simple; }
            set { _departmentParentSearch = value; }
        }

        /// <summary>
        /// Путь времени выполнения операции на 1 деталь.
        /// </summary>
        public ReferencePath PieceTimePath { get; set; }

        private ValueSource _pieceTimeUnitSource;
        /// <summary>
        /// Источник значения единицы измерения времени выполнения операции.
        /// </summary>
        public ValueSource PieceTimeUnitSource
        {
            get { return _pieceTimeUnitSource; }
            set
            {
                if(_pieceTimeUnitSource == value)
                    return;

                _pieceTimeUnitSource = value;
                // The unit path depends on the source in the same way as the department path, so
                // it is reset when the source changes.
                PieceTimeUnitPath = null;
            }
        }

        private ReferencePath _pieceTimeUnitPath;
        /// <summary>
        /// Путь единицы измерения времени выполнения операции.
        /// </summary>
        public ReferencePath PieceTimeUnitPath
        {
            get { return _pieceTimeUnitPath; }
            set
            {
                if (_pieceTimeUnitPath == value)
                    return;

                // Validated against the Units reference, so with a link source only a path that
                // resolves there is stored.
                if (IsValidParameterGroup(value, PieceTimeUnitSource, UnitReferenceId))
                    _pieceTimeUnitPath = value;
            }
        }

        /// <summary>
        /// Единица измерения времени выполнения операции по умолчанию.
        /// </summary>
        public Unit PieceTimeDefaultUnit { get; set; }

        /// <summary>
        /// Путь времени подготовки к выполнению операции.
        /// </summary>
        public ReferencePath PrepTimePath { get; set; }

        private ValueSource _prepTimeUnitSource;
        /// <summary>
        /// Источник значения единицы измерения времени подготовки к выполнению операции.
        /// </summary>
        public ValueSource PrepTimeUnitSource
        {
            get { return _prepTimeUnitSource; }
            set
            {
                if (_prepTimeUnitSource == value)
                    return;

                _prepTimeUnitSource = value;
                // The preparation-time unit pairs its source and path the same way as the
                // piece-time unit.
                PrepTimeUnitPath = null;
            }
        }

        private ReferencePath _prepTimeUnitPath;
        /// <summary>
        /// Путь единицы измерения времени подготовки к выполнению операции.
        /// </summary>
        public ReferencePath PrepTimeUnitPath
        {
            get { return _prepTimeUnitPath; }
            set
            {
                if (_prepTimeUnitPath == value)
                    return;

                // Checked against the Units reference, as for the piece-time unit path.
                if (IsValidParameterGroup(value, PrepTimeUnitSource, UnitReferenceId))
                    _prepTimeUnitPath = value;
            }
        }

        /// <summary>
        /// Единица измерения времени подготовки к выполнению операции.
        /// </summary>
        public Unit PrepTimeDefaultUnit { get; set; }

        protected override void ReadXml(XmlReader reader)
        {
            // Clears the paths first, so attributes missing from this reader do not leave paths
            // from earlier data.
            Clear();

            SetDefaultValueSource();

            // Each source is read before its path because the source setter resets the path and
            // the path setter validates against the current source. Reversing the order would wipe
            // or wrongly reject the path.
            DepartmentSource = ReadValueSource(reader, "DepartmentSource");
            DepartmentPath = ReadReferencePath(reader, "DepartmentPath", OperationReference);
            // Only the exact text True.ToString() produces, "True", turns the flag on. A missing
            // attribute or any other text gives false.
            DepartmentParentSearch = reader.GetAttribute("DepartmentParentSearch") == true.ToString();

            PieceTimePath = ReadReferencePath(reader, "PieceTimePath", OperationReference);
            PieceTimeUnitSource = ReadValueSource(reader, "PieceTimeUnitSource");
            PieceTimeUnitPath = ReadReferencePath(reader, "PieceTimeUnitPath", OperationReference);
            // ReadUnit returns null for a missing attribute, so this assignment replaces any
            // default unit set just before.
            PieceTimeDefaultUnit = ReadUnit(reader, "PieceTimeDefaultUnit");

            PrepTimePath = ReadReferencePath(reader, "PrepTimePath", OperationReference);
            PrepTimeUnitSource = ReadValueSource(reader, "PrepTimeUnitSource");
            PrepTimeUnitPath = ReadReferencePath(reader, "PrepTimeUnitPath", OperationReference);
            PrepTimeDefaultUnit = ReadUnit(reader, "PrepTimeDefaultUnit");
        }

        protected override void WriteXml(XmlWriter writer)
        {
            // Without an operation reference no attributes are written at all.
            if (OperationReference == null)
                return;

            // A source/path pair is written only when its source is set. On reading, the missing
            // attribute then gives ValueSource.None.
            if (DepartmentSource != ValueSource.None)
            {
                WriteValueSource(writer, "DepartmentSource", DepartmentSource);
                WriteReferencePath(writer, "DepartmentPath", DepartmentPath);
                if (DepartmentParentSearch && OperationReference.HasHierarchy)
                    writer.WriteAttributeString("DepartmentParentSearch", true.ToString());
            }

            WriteReferencePath(writer, "PieceTimePath", PieceTimePath);
            if (PieceTimeUnitSource != ValueSource.None)
            {
                WriteValueSource(writer, "PieceTimeUnitSource", PieceTimeUnitSource);
                WriteReferencePath(writer, "PieceTimeUnitPath", PieceTimeUnitPath);
            }
            WriteUnit(writer, "PieceTimeDefaultUnit", PieceTimeDefaultUnit);

            WriteReferencePath(writer, "PrepTimePath", PrepTimePath);
            if (PrepTimeUnitSource != ValueSource.None)
            {
                WriteValueSource(writer, "PrepTimeUnitSource", PrepTimeUnitSource);
                WriteReferencePath(writer, "PrepTimeUnitPath", PrepTimeUnitPath);
            }
            WriteUnit(writer, "PrepTimeDefaultUnit", PrepTimeDefaultUnit);
        }

        private void WriteValueSource(XmlWriter writer, string attributeName, ValueSource value)
        {
            // The enum is stored as its integer value, which ReadValueSource parses back.
            writer.WriteAttributeString(attributeName, ((int)value).ToString());
        }

        private void WriteUnit(XmlWriter writer, string attributeName, Unit value)
        {
            // The unit is stored by its system Guid in invariant form, and ReadUnit looks it up
            // again by that Guid.
            if (value != null)
                writer.WriteAttributeString(attributeName, Convert.ToString(value.SystemFields.Guid, System.Globalization.CultureInfo.InvariantCulture));
        }

        private ValueSource ReadValueSource(XmlReader reader, string attributeName)
        {
            string attribute = reader.GetAttribute(attributeName);
            int value;

            // Accepts only an integer that is a defined ValueSource member. For example, "1" is
            // accepted if 1 is defined, while "abc" or an undefined number falls back to None.
            if (!string.IsNullOrEmpty(attribute) && int.TryParse(attribute, out value) && Enum.IsDefined(typeof(ValueSource), value))
                return (ValueSource)value;

            return ValueSource.None;
        }

        private Unit ReadUnit(XmlReader reader, string attributeName)
        {
            string attribute = reader.GetAttribute(attributeName);
            Guid guid;

            // A malformed Guid or a missing Units reference gives null rather than an exception.
            if (!string.IsNullOrEmpty(attribute) && Guid.TryParse(attribute, out guid))
            {
                var units = Owner.Connection.References.Units;
                if (units != null)
                    return units.Find(guid);
            }

            return null;
        }

        /// <summary>
        /// Очищает свойства, содержащие имена путей. 
        /// </summary>
        public void Clear()
        {
            // Assigning null always passes IsValidParameterGroup, so each path really is cleared.
            // Sources and default units are left unchanged.
            DepartmentPath = null;
            DepartmentParentSearch = false;
            PieceTimePath = null;
            PieceTimeUnitPath = null;
            PrepTimePath = null;
            PrepTimeUnitPath = null;
        }

        /// <summary>
        /// Устанавливает значения по умолчанию для свойств, описывающих источники значений.
        /// </summary>
        public void SetDefaultValueSource()
        {
            // Fills only sources still at None; sources already chosen are kept.
            if (DepartmentSource == ValueSource.None)
                DepartmentSource = ValueSource.LinkToOne;

            if (PieceTimeUnitSource == ValueSource.None)
                PieceTimeUnitSource = ValueSource.LinkToOne;

            if (PrepTimeUnitSource == ValueSource.None)
                PrepTimeUnitSource = ValueSource.LinkToOne;

            // Both default units fall back to the unit from HourUnit, which may itself be null.
            if(PieceTimeDefaultUnit == null)
                PieceTimeDefaultUnit = HourUnit;

            if (PrepTimeDefaultUnit == null)
                PrepTimeDefaultUnit = HourUnit;
        }

        private bool IsValidParameterGroup(ReferencePath path, ValueSource valueSource, int referenceId)
        {
            // Null paths, and paths with the Parameter or None source, need no check. Only link
            // sources must point into the given reference.
            if (path != null && valueSource != ValueSource.Parameter && valueSource != ValueSource.None)
            {
                var group = GetParameterGroup(path);
                // For example, a department path whose group belongs to the Users reference
                // passes, while one resolving to a group in any other reference, or to none, is
                // rejected.
                if (group == null || group.ReferenceInfo.Id != referenceId)
                    return false;
            }

            return true;
        }
    }
}
