using System;
using System.Collections;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.InclusionRules
{
    /// <summary>
    /// Правило включения справочного объекта в состав технического маршрута
    /// и по формированию технической операции/настройки/перехода.
    /// </summary>
    public class InclusionRuleObject : InclusionRuleObjectBase
    {
        #region Конструкторы

        internal InclusionRuleObject(InclusionRulesReference reference)
            : base(reference)
        {
        }

        #endregion //Конструкторы

        #region Свойства

        /// <summary>
        /// Класс объекта справочника.
        /// </summary>
        public new InclusionRulesType Class
        {
            get { return (InclusionRulesType)base.Class; }
        }

        #region Параметры объекта

        /// <summary>
        /// Ссылка на справочник - источник объектов.
        /// </summary>
        public GuidParameter SourceReference
        {
            get { return (GuidParameter)this[FieldKeys.SourceReference]; }
        }

        /// <summary>
        /// Тип объектов, к которым применяется правило включения.
        /// </summary>
        public GuidParameter SourceType
        {
            get { return (GuidParameter)this[FieldKeys.SourceType]; }
        }

        /// <summary>
        /// Признак того, что отбираются объекты указанного типа 
        /// и всех его производных типов.
        /// </summary>
        public BooleanParameter UseInheritTypes
        {
            get { return (BooleanParameter)this[FieldKeys.UseInheritTypes]; }
        }

        /// <summary>
        /// Упрощенное условие поиска объектов справочника. 
        /// Используется в тех случаях, когда вычислить объекты нужно в контексте другого справочного объекта.
        /// </summary>
        public StringParameter ApplicabilityCondition
        {
            get { return (StringParameter)this[FieldKeys.ApplicabilityCondition]; }
        }

        /// <summary>
        /// XML-строка с сериализованными данными элементов привязки.
        /// </summary>
        public StringParameter RuleElements
        {
            get { return (StringParameter)this[FieldKeys.RuleElements]; }
        }

        /// <summary>
        /// Приоритет правила при вычислении.
        /// </summary>
        public Int32Parameter Priotity
        {
            get { return (Int32Parameter)this[FieldKeys.Priotity]; }
        }

        /// <summary>
        /// Список связанных параметров, участвующих в создании технического маршрута справочной операции.
        /// </summary>
        public StringParameter AssociatedParameters
        {
            get { return (StringParameter)this[FieldKeys.AssociatedParameters]; }
        }

        /// <summary>
        /// Признак того, что правило включения используется.
        /// </summary>
        public BooleanParameter IsActive
        {
            get { return (BooleanParameter)this[FieldKeys.IsActive]; }
        }

        /// <summary>
        /// Путь к составу исходных справочников, в котором будет осуществляться поиск.
        /// </summary>
        public StringParameter ObjectsList
        {
            get { return (StringParameter)this[FieldKeys.ObjectsList]; }
        }

        #endregion //Параметры объекта

        #endregion //Свойства

        #region Методы

        private ClassObject _classForRule;
        public ClassObject ClassForRule
        {
            get
            {
                // Cached after the first successful lookup; an empty type GUID means no class
                // restriction.
                if (_classForRule == null && SourceType.Value != Guid.Empty)
                    _classForRule = ReferenceForRule?.Classes.Find(SourceType.Value);

                return _classForRule;
            }
        }

        private ParameterGroup _referenceForRule;
        public ParameterGroup ReferenceForRule
        {
            get
            {
                // With no objects list the whole reference description is used; otherwise the
                // group comes from parsing the list as a path, and a failed parse leaves it null.
                if (_referenceForRule == null && SourceReference.Value != Guid.Empty)
                {
                    ReferenceInfo referenceInfo = Reference.Connection.ReferenceCatalog.Find(SourceReference.Value);
                    if (referenceInfo != null)
                    {
                        if (string.IsNullOrEmpty(ObjectsList))
                            _referenceForRule = referenceInfo.Description;
                        else
                        {
                            ReferencePath path;
                            if (ReferencePath.TryParse(ObjectsList.Value, Reference.Connection, out path))
                                _referenceForRule = InclusionRuleElement.GetParameterGroup(path);
                        }
                    }
                }
                return _referenceForRule;
            }
        }

        /// <summary>
        /// Проверяет, соответствует ли объект типу справочника данного правила.
        /// </summary>
        /// <param name="referenceObject">Объект, который проверяется в правиле.</param>
        /// <returns>true, объект соответствует указанному типу и прочим условиям, определенным в правиле,
        /// в противном случае - false.</returns>
        public bool Match(ReferenceObject referenceObject)
        {
            if (referenceObject == null)
                throw new ArgumentNullException(nameof(referenceObject));

            // Objects from any other reference never match, and nothing matches while
            // ReferenceForRule does not resolve.
            if (ReferenceForRule == null || referenceObject.Reference.Id != ReferenceForRule.Id)
                return false;

            return MatchInternal(referenceObject);
        }

        private Filter _filter;
        /// <summary>
        /// Проверяет, соответствует ли объект типу справочника данного правила.
        /// </summary>
        /// <param name="referenceObject">Объект, который проверяется в правиле.</param>
        /// <returns>true, объект соответствует указанному типу и прочим условиям, определенным в правиле,
        /// в противном случае - false.</returns>
        protected virtual bool MatchInternal(ReferenceObject referenceObject)
        {
            if (ClassForRule != null)
            {
                // With inherited types allowed the object's class may derive from the rule class;
                // otherwise the ids must be equal.
                if (UseInheritTypes.Value && !referenceObject.Class.IsInherit(ClassForRule) ||
                    !UseInheritTypes.Value && ClassForRule.Id != referenceObject.Class.Id)
                    return false;
            }

            if (string.IsNullOrEmpty(ApplicabilityCondition))
                return true;

            // The condition is deserialized once and cached until the condition or the source
            // changes.
            if(_filter == null)
                _filter = Filter.Deserialize(ApplicabilityCondition, Reference.Connection);

            // An unreadable condition lets every object through rather than rejecting all.
            if (_filter == null)
                return true;

            return _filter.Match(referenceObject, null);
        }

        protected override void OnParameterChanged(Parameter p, object oldValue)
        {
            base.OnParameterChanged(p, oldValue);

            // Setting an unchanged value must not drop the caches or raise change hooks.
            if (Comparer.Default.Compare(p.Value, oldValue) == 0)
                return;

            if (p.ParameterInfo.Guid == FieldKeys.SourceReference || p.ParameterInfo.Guid == FieldKeys.ObjectsList)
            {
                // A new source or objects list invalidates the group, the class found in it and
                // the filter.
                _referenceForRule = null;
                _classForRule = null;
                _filter = null;
                OnSourceReferenceChanged();
            }
            else if(p.ParameterInfo.Guid == FieldKeys.SourceType)
            {
                _classForRule = null;
                // The old type GUID is passed so derived rules can react to the previous value.
                OnSourceTypeChanged((Guid)oldValue);
            }
            else if (p.ParameterInfo.Guid == FieldKeys.ApplicabilityCondition)
            {
                _filter = null;
            }
        }

        protected virtual void OnSourceReferenceChanged()
        {
        }

        protected virtual void OnSourceTypeChanged(Guid oldValue)
        {
        }

        protected void RaiseEventHandler(EventHandler handler, object sender, EventArgs e)
        {
            // Copied to a local so the delegate cannot change between the null check and the call.
            EventHandler local = handler;
            if (local != null)
                local(sender, e);
        }

        #endregion //Методы
    }
}
