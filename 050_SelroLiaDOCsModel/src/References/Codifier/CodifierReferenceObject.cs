/*
 * Builds codes for records of another reference by joining the values of this object's ordered
 * number elements, and checks whether a code fits a regex built from those same elements.
 * GetNextNumber walks the elements in link order and passes the values computed so far to counter
 * elements. ResetCounter rewrites every linked counter record. RenumberAllObjects calls it first,
 * then finds matching records in the inner reference, sorts them by creation date and hands them
 * to a numbering strategy chosen from the reference's capabilities. The regex is cached in two
 * fields, keyed by record instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Codifier.CounterLogic;
using SelroLia.DOCs.Model.References.Codifier.NumberElements;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Codifier
{
	using Search = SelroLia.DOCs.Model.Search;
    public class CodifierReferenceObject : SpecialReferenceObject<CodifierReference>
    {
        #region Nested types

        #region Keys

        /// <summary>
        /// Guids of the parameters that the properties near the end of the class read through the
        /// indexer.
        /// </summary>
        public class FieldKeys
        {
            public static readonly Guid Name = new Guid("04bd3783-0353-4c8b-877f-f01418a681f3");
            public static readonly Guid NumberParameter = new Guid("3f37e26d-fdb8-4700-846c-78d8b68471f2");
            public static readonly Guid InnerReference = new Guid("b7d850c6-e892-43de-8125-6771dcf36010");
            public static readonly Guid ReferenceObjectClass = new Guid("defe8e3b-d5c0-44ee-b828-ed4d32981e14");
            public static readonly Guid Context = new Guid("a7994f8c-ebbc-40db-adbf-8fc1df4f6025");
            public static readonly Guid ForceIncrementCounter = new Guid("50a662ca-f0d5-480a-80f5-40742dde44e3");
        }
        /// <summary>
        /// Link identifiers behind NumberElements, ReferenceObjectTypes and
        /// CounterReferenceObjects.
        /// </summary>
        public class RelationKeys
        {
            public static readonly Guid NumberElements = new Guid("0885839c-9fce-48b8-8e6a-9b6c5ef5a809");
            public static readonly Guid ReferenceObjectTypes = new Guid("6853c84c-39aa-47c9-98d0-ed03a4e34820");
            public static readonly Guid CounterReferenceObjectsRelation = new Guid("8d20718c-6f9f-4a46-aebc-59e417a14795");
        }
        #endregion
        #endregion
        /// <summary>
        /// The code is the plain concatenation of each element's text value in link order, with no
        /// separators. For example, elements yielding "AB", "-" and "0007" give "AB-0007".
        /// </summary>
        public string GetNextNumber(ReferenceObject referenceObject)
        {
            Dictionary<string, string> calculatedParameters = new Dictionary<string, string>();
            StringBuilder sb = new StringBuilder();
            
            foreach (NumberElementsReferenceObject ne in NumberElements.OfType<NumberElementsReferenceObject>().ToArray())
            {
                CounterElementReferenceObject counterElement = ne as CounterElementReferenceObject;
                if (counterElement != null)
                {
                    // The dictionary holds only elements already visited, so a counter element
                    // sees the names and values of the elements before it, never those after it.
                    counterElement.SetComputatedElements(calculatedParameters);
                }

                string value = ne.GetTextValue(referenceObject);
                // When two elements share a name, the first value is kept for later counters, but
                // both values are still appended to the code.
                if (!calculatedParameters.ContainsKey(ne.Name))
                {
                    calculatedParameters.Add(ne.Name, value);
                }
                sb.Append(value);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Only parameter text elements consume an entry from the list, yet every element receives
        /// the entry at the current index. For example, with ["A","B"] and elements [counter, text,
        /// text], the counter gets "A", the first text element gets "A" and the second gets "B".
        /// </summary>
        public string GetTestNumber(IList<string> textParametersValues)
        {
            if (textParametersValues == null)
            {
                throw new ArgumentNullException(nameof(textParametersValues));
            }

            var sb = new StringBuilder();
            IEnumerable<NumberElementsReferenceObject> elements = NumberElements.OfType<NumberElementsReferenceObject>();
            int parameterIndex = 0;
            foreach (NumberElementsReferenceObject element in elements)
            {
                // Running out of supplied values yields an empty string rather than an exception.
                string parameterValue = textParametersValues.Count > parameterIndex
                    ? textParametersValues[parameterIndex]
                    : string.Empty;
                string value = element.GetTestValue(parameterValue);
                if (element is ParameterTextElementReferenceObject)
                {
                    parameterIndex++;
                }
                sb.Append(value);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Links registered here are the ones ResetCounter later rewrites.
        /// </summary>
        public void AddLinkedCounter(ReferenceObject counterRegistryReferenceObject)
        {
            AddLinkedObject(RelationKeys.CounterReferenceObjectsRelation, counterRegistryReferenceObject);
        }

        /// <summary>
        /// Returns true when there is nothing to reset, either because no counter element exists or
        /// because no counters are linked. It returns false as soon as one counter is locked or
        /// cannot be edited. Counters modified before that point stay modified.
        /// </summary>
        public bool ResetCounter()
        {
            // FirstOrDefault returns null for an empty list, and null fails the type test, so an
            // empty element list also returns true.
            if (!(NumberElements.FirstOrDefault(refObj => refObj is CounterElementReferenceObject) is CounterElementReferenceObject))
            {
                return true;
            }

            if (CounterReferenceObjects == null || CounterReferenceObjects.Count == 0)
            {
                return true;
            }

            bool unlocked = true;
            foreach (ReferenceObject counterRegistryReferenceObject in CounterReferenceObjects)
            {
                if (counterRegistryReferenceObject.LockState != ReferenceObjectLockState.None || !counterRegistryReferenceObject.CanEdit)
                {
                    unlocked = false;
                    break;
                }

                void modifyCounter(ReferenceObject refObject)
                {
                    // The counter value is set to -1, and the last-record and restart dates are
                    // both set to the current local time.
                    refObject[Counter.CounterValueParameterGuid].Value = -1;
                    refObject[Counter.DateOfLastRecordParameterGuid].Value = DateTime.Now;
                    refObject[Counter.RestartDateParameterGuid].Value = DateTime.Now;
                }

                counterRegistryReferenceObject.Modify(modifyCounter, true, true, true);
            }

            return unlocked;
        }

        /// <summary>
        /// The number parameter is only rewritten when every linked counter could be reset;
        /// otherwise the method returns without searching.
        /// </summary>
        public void RenumberAllObjects(
            ServerConnection connection,
            CancellationToken cancellationToken,
            IProgress<ProgressInformation> progress = null)
        {
            if (!ResetCounter())
            {
                return;
            }

            // InnerReference stores the guid of the reference whose records receive codes. If the
            // catalog does not know it, nothing happens.
            ReferenceInfo referenceInfo = connection.ReferenceCatalog.Find(InnerReference.GetGuid());
            if (referenceInfo == null)
            {
                return;
            }

            Reference referenceForSearch = referenceInfo.CreateReference();
            IGetNumberStrategy getNumberStrategy = new CommonReferencesNumberStrategy();
            RenumberStrategyBase renumberStrategy = new RenumberStrategyCommonReference(this);

            // NumberParameter stores a parameter path as text. CurrentItem is cast to
            // ParameterPathItem, so a path that does not end in a parameter throws
            // InvalidCastException.
            var refPath = Search.Path.ReferencePath.Parse(NumberParameter.GetString(), referenceForSearch.ParameterGroup);
            ParameterInfo nextNumberParameterInfo = ((Search.Path.ParameterPathItem)refPath.CurrentItem).Parameter;

            // Both terms are created in the filter's term collection. They select records whose
            // number is a non-empty string and whose class is among ReferenceObjectTypes.
            using (var filter = new Search.Filter(referenceInfo))
            using (var numberTerm = new Search.ReferenceObjectTerm(filter.Terms))
            using (var classTerm = new Search.ReferenceObjectTerm(filter.Terms))
            {
                numberTerm.Path.AddParameter(nextNumberParameterInfo);
                numberTerm.Operator = Search.ComparisonOperator.IsNotEmptyString;

                classTerm.Path.AddParameter(referenceForSearch.ParameterGroup[SystemParameterType.Class]);
                classTerm.Operator = Search.ComparisonOperator.IsOneOf;
                classTerm.Value = ReferenceObjectTypes;

                List<ReferenceObject> referenceObjects = referenceForSearch.Find(filter);
                // Sorting by creation date, oldest first, lets the strategy assign numbers in the
                // order the records were created.
                referenceObjects.Sort((left, right) => left.SystemFields.CreationDate.CompareTo(right.SystemFields.CreationDate));

                // The revision-aware strategy is used only when the reference supports revisions
                // and ForceIncrementCounter is false; otherwise the common strategy stays.
                if (referenceForSearch.ParameterGroup.SupportsRevisions && !(bool)ForceIncrementCounter)
                {
                    getNumberStrategy = new ReferencesWithRevisionSupportNumberStrategy();
                }

                // References with desktop support get the history-aware renumbering strategy in
                // place of the common one.
                if (referenceForSearch.ParameterGroup.SupportsDesktop)
                {
                    renumberStrategy = new RenumberStrategySupportHistoryReference(this);
                }

                renumberStrategy.Renumber(referenceObjects, getNumberStrategy, nextNumberParameterInfo, progress, cancellationToken);
            }
        }

        /// <summary>
        /// The pattern is built from the record passed in and cached until a different record is
        /// passed. Element changes made while the same record is passed are not reflected.
        /// </summary>
        private Regex GetCodeTemplate(ReferenceObject referenceObject)
        {
            // ReferenceEquals compares identity, so a different instance of the same record
            // rebuilds the pattern.
            if (_codePattern != null && ReferenceEquals(_codePatternObject, referenceObject))
            {
                return _codePattern;
            }

            var sb = new StringBuilder();
            NumberElementsReferenceObject[] numberElements = NumberElements.OfType<NumberElementsReferenceObject>().ToArray();

            // The ^ and $ anchors force the whole code to match. For example, element templates
            // "[A-Z]+" and "\d{4}" give ^[A-Z]+\d{4}$, which accepts "AB0007" but rejects
            // "AB0007x".
            sb.Append('^');
            foreach (NumberElementsReferenceObject element in numberElements)
            {
                string template = element.GetRegexTemplate(referenceObject);
                sb.Append(template);
            }

            sb.Append('$');
            _codePattern = new Regex(sb.ToString());
            _codePatternObject = referenceObject;

            return _codePattern;
        }

        public bool HasMatchWithCurrentCodeTemplate(ReferenceObject referenceObject, string code)
        {
            Regex codeTemplate = GetCodeTemplate(referenceObject);
            return HasMatchWithCurrentCodeTemplateInternal(codeTemplate, code);
        }

        /// <summary>
        /// A null regex gives false. A null value reaches Regex.IsMatch, which throws
        /// ArgumentNullException.
        /// </summary>
        internal static bool HasMatchWithCurrentCodeTemplateInternal(Regex regex, string value)
        {
            if (regex == null)
            {
                return false;
            }
            return regex.IsMatch(value);
        }

        /// <summary>
        /// Cache pair read and written only by GetCodeTemplate; both start null, so the first call
        /// always builds a pattern.
        /// </summary>
        private Regex _codePattern = null;
        private ReferenceObject _codePatternObject = null;

        internal CodifierReferenceObject(CodifierReference reference) : base(reference)
        {
        }
        
        /// <summary>
        /// Hides the base Class with a cast, which throws InvalidCastException if the class object
        /// is not a CodifierType.
        /// </summary>
        public new CodifierType Class
        {
            get { return (CodifierType)base.Class; }
        }

        public StringParameter Name
        {
            get { return (StringParameter)this[FieldKeys.Name]; }
        }

        public StringParameter NumberParameter
        {
            get { return (StringParameter)this[FieldKeys.NumberParameter]; }
        }

        public GuidParameter InnerReference
        {
            get { return (GuidParameter)this[FieldKeys.InnerReference]; }
        }

        public StringParameter Context
        {
            get { return (StringParameter)this[FieldKeys.Context]; }
        }

        public BooleanParameter ForceIncrementCounter
        {
            get { return (BooleanParameter)this[FieldKeys.ForceIncrementCounter]; }
        }

        /// <summary>
        /// ResetCounter treats a null or empty list here as nothing to reset.
        /// </summary>
        public List<ReferenceObject> CounterReferenceObjects
        {
            get { return GetObjects(RelationKeys.CounterReferenceObjectsRelation); }
        }

        public ReferenceObjectCollection ReferenceObjectTypes
        {
            get { return Links.ToMany[RelationKeys.ReferenceObjectTypes].Objects; }
        }

        public ReferenceObjectCollection NumberElements
        {
            get { return Links.ToMany[RelationKeys.NumberElements].Objects; }
        }

        /// <summary>
        /// Creates a list object of the class given by guid in the number elements link through
        /// CreateListObject.
        /// </summary>
        public ReferenceObject CreateNumberElements(Guid listObjectClass)
        {
            return CreateListObject(RelationKeys.NumberElements, listObjectClass);
        }

        /// <summary>
        /// Creates the object through the link's target reference using a ClassObject instead of
        /// going through CreateListObject.
        /// </summary>
        public ReferenceObject CreateNumberElements(ClassObject listObjectClass)
        {
            return Links.ToMany[RelationKeys.NumberElements].LinkReference.CreateReferenceObject(listObjectClass);
        }
    }
}
