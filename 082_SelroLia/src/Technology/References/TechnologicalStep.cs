/*
 * Wraps a reference object that stands for one step inside a technological operation, and exposes
 * its parameters and linked references as typed properties. Each link accessor looks up a link
 * group by Guid and returns null when this object's reference has no such group. The step's text
 * is produced by a StepTextEvaluator from either the custom template or the linked template, and
 * only while the object is being edited. Order and serial numbering are coordinated across sibling
 * steps: a change to Order or NumerationType recomputes this step's serial number and then every
 * sibling's, opening and closing edits on siblings as needed. The same data is also exposed
 * through several provider and control interfaces, mostly as thin forwards to the typed
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.Model.Technology;
using SelroLia.Model.Technology.Types;
using static SelroLia.Model.Technology.References.NumerationTypes;
using SelroLia.Model.Technology.TextTokenizer;
using SelroLia.Model.Technology.References;
using ParametersProvider = SelroLia.Model.Technology.References.ParametersProvider;

namespace SelroLia.Technology.References
{
    /// <summary>
    /// Represents a technological step object.
    /// </summary>
    public class TechnologicalStep : TemplateChangesAnnouncerReferenceObject<TechnologicalStep, TechnologicalStepReference>, ITechnologicalObjectWithSketch, ParametersProvider.ITechnologicalStepParametersProvider, ParametersProvider.ITechnologicalObjectParametersProvider, ParametersProvider.ITechnologicalObjectSketchProvider, ParametersProvider.IParametersOwnerParametersProvider, ISupportStepPropertiesControl, IStepTextTokenizer
    {
        /// <summary>
        /// Internal, so only code in the same assembly can construct steps; the base class receives
        /// the reference the object belongs to.
        /// </summary>
        internal TechnologicalStep(TechnologicalStepReference reference)
            : base(reference)
        {
            // The evaluator is created once and held in a readonly field, so every RefreshText and
            // RefreshTextParameters call on this step works with the same evaluator instance.
            this._textEvaluator = new StepTextEvaluator(this);
        }

        #region Properties
        /// <summary>
        /// Type of the technological step.
        /// </summary>
        public TechnologicalStepType Class
        {
            // The base Class is cast rather than checked, so an object whose class is not a
            // TechnologicalStepType throws InvalidCastException here.
            get { return (TechnologicalStepType)base.Class; }
        }

        /// <summary>
        /// Created on first access and then reused for the step's lifetime.
        /// </summary>
        public CADValuesReceiver SketchValuesReceiver
        {
            get
            {
                // The lambda reads LinkedSketch each time it is invoked, not when the receiver is
                // built, so relinking the sketch file later is seen without recreating the
                // receiver.
                if (this.sketchValuesReceiver == null)
                    this.sketchValuesReceiver = new CADValuesReceiver(() => this.LinkedSketch);

                return this.sketchValuesReceiver;
            }
        }

        /// <summary>
        /// Same lazy pattern as SketchValuesReceiver, with its own field; the misspelled name is
        /// part of the public surface.
        /// </summary>
        public CADObjectReceiver CADObjectReciever
        {
            get
            {
                if (this._cadObjectReciever == null)
                    this._cadObjectReciever = new CADObjectReceiver(() => this.LinkedSketch);

                return this._cadObjectReciever;
            }
        }

        /// <summary>
        /// Null when the file link group is absent or nothing is linked; a linked object that is
        /// not a FileObject makes the cast throw.
        /// </summary>
        public FileObject LinkedSketch
        {
            get { return this.TPStepLinksFile == null ? null : (FileObject)this.TPStepLinksFile.LinkedObject; }
        }

        /// <summary>
        /// Provides access to the One-to-one link to the file.
        /// </summary>
        public OneToOneLink TPStepLinksFile
        {
            get
            {
                // Checks that the group exists in this object's link set before indexing, and
                // returns null otherwise; every link accessor in this class follows the same
                // pattern, so callers must handle null for reference types without the group.
                return base.Links.ToOne.LinkGroups.Find(OneToOneGroups.TPStepLinksFile) != null ? base.Links.ToOne[OneToOneGroups.TPStepLinksFile] : null;
            }
        }

        /// <summary>
        /// Provides access to the One-to-one link to TechProcess Template.
        /// </summary>
        public OneToOneLink TPStepLinksTemplate
        {
            get
            {
                return base.Links.ToOne.LinkGroups.Find(OneToOneGroups.TPStepLinksTemplate) != null ? base.Links.ToOne[OneToOneGroups.TPStepLinksTemplate] : null;
            }
        }

        /// <summary>
        /// Provides access to the One-to-many link to the TechnologicalStep additional parameters.
        /// </summary>
        public OneToManyRelation TPStepAddParameters
        {
            get
            {
                return base.Links.ToMany.LinkGroups.Find(OneToManyGroups.TPStepAddParameters) != null ? base.Links.ToMany[OneToManyGroups.TPStepAddParameters] : null;
            }
        }

        /// <summary>
        /// Provides access the TechnologicalStep equipment link.
        /// </summary>
        public OneToManyRelation TPStepEquipment
        {
            get
            {
                return base.Links.ToMany.LinkGroups.Find(OneToManyGroups.TPStepEquipment) != null ? base.Links.ToMany[OneToManyGroups.TPStepEquipment] : null;
            }
        }

        /// <summary>
        /// Provides access to the One-to-many link to Technological Step Document links.
        /// </summary>
        public OneToManyRelation TPStepLinksDocumentation
        {
            get
            {
                return base.Links.ToMany.LinkGroups.Find(OneToManyGroups.TPStepLinksDocumentation) != null ? base.Links.ToMany[OneToManyGroups.TPStepLinksDocumentation] : null;
            }
        }

        /// <summary>
        /// Provides access to the One-to-many link to the TechnologicalStep instructions.
        /// </summary>
        public OneToManyRelation TPStepManuals
        {
            get
            {
                return base.Links.ToMany.LinkGroups.Find(OneToManyGroups.TPStepManuals) != null ? base.Links.ToMany[OneToManyGroups.TPStepManuals] : null;
            }
        }

        /// <summary>
        /// Provides access to the One-to-many link to the TechnologicalStep materials.
        /// </summary>
        public OneToManyRelation TPStepMaterials
        {
            get
            {
                return base.Links.ToMany.LinkGroups.Find(OneToManyGroups.TPStepMaterials) != null ? base.Links.ToMany[OneToManyGroups.TPStepMaterials] : null;
            }
        }

        /// <summary>
        /// Provides access to the One-to-many link to the TechnologicalStep technological modes.
        /// </summary>
        public OneToManyRelation TPStepProcessingModes
        {
            get
            {
                return base.Links.ToMany.LinkGroups.Find(OneToManyGroups.TPStepProcessingModes) != null ? base.Links.ToMany[OneToManyGroups.TPStepProcessingModes] : null;
            }
        }

        /// <summary>
        /// Provides access to the One-to-many link to the TechnologicalStep processed surface.
        /// </summary>
        public OneToManyRelation TPStepSurfaces
        {
            get
            {
                return base.Links.ToMany.LinkGroups.Find(OneToManyGroups.TPStepSurfaces) != null ? base.Links.ToMany[OneToManyGroups.TPStepSurfaces] : null;
            }
        }

        /// <summary>
        /// Provides access to the One-to-many link to the TechnologicalStep parameters.
        /// </summary>
        public OneToManyRelation TPStepParameters
        {
            get
            {
                return base.Links.ToMany.LinkGroups.Find(OneToManyGroups.TPStepParameters) != null ? base.Links.ToMany[OneToManyGroups.TPStepParameters] : null;
            }
        }

        /// <summary>
        /// Provides access to the One-to-many link to the excluded DSE of the TechnologicalStep.
        /// </summary>
        public OneToManyLink TPStepExcludeDSE
        {
            get
            {
                // The as-cast also yields null when the group exists but its link is not a
                // OneToManyLink, so null here has two possible causes.
                return base.Links.ToMany.LinkGroups.Find(OneToManyGroups.TPStepExcludeDSE) != null ? base.Links.ToMany[OneToManyGroups.TPStepExcludeDSE] as OneToManyLink : null;
            }
        }

        public OneToOneLink TPStepBaseTimeLinksUnit
        {
            get
            {
                return base.Links.ToOne.LinkGroups.Find(OneToOneGroups.TPStepBaseTimeLinksUnit) != null ? base.Links.ToOne[OneToOneGroups.TPStepBaseTimeLinksUnit] : null;
            }
        }

        /// <summary>
        /// Reads the unit linked for base time; null when the link group is absent or holds
        /// nothing.
        /// </summary>
        public Unit TPStepBaseTimeUnit
        {
            get
            {
                return TPStepBaseTimeLinksUnit == null ? null : (Unit)TPStepBaseTimeLinksUnit.LinkedObject;
            }
            // Private and only assigned when a new step begins its first edit; when the link group
            // is missing the assignment does nothing and no error is raised.
            private set
            {
                if (this.TPStepBaseTimeLinksUnit != null)
                    this.TPStepBaseTimeLinksUnit.SetLinkedObject(value);
            }
        }

        public OneToOneLink TPStepAddTimeLinksUnit
        {
            get
            {
                return base.Links.ToOne.LinkGroups.Find(OneToOneGroups.TPStepAddTimeLinksUnit) != null ? base.Links.ToOne[OneToOneGroups.TPStepAddTimeLinksUnit] : null;
            }
        }

        /// <summary>
        /// Mirror of TPStepBaseTimeUnit for the additional-time unit, with the same silent no-op
        /// setter when the link group is missing.
        /// </summary>
        public Unit TPStepAddTimeUnit
        {
            get
            {
                return TPStepAddTimeLinksUnit == null ? null : (Unit)TPStepAddTimeLinksUnit.LinkedObject;
            }
            private set
            {
                if (this.TPStepAddTimeLinksUnit != null)
                    this.TPStepAddTimeLinksUnit.SetLinkedObject(value);
            }
        }

        //обозначение документа
        public Reference StepDocumentationReferenceInstance
        {
            // The reference reached through the documentation relation, or null when that relation
            // is absent.
            get { return this.TPStepLinksDocumentation == null ? null : this.TPStepLinksDocumentation.LinkReference; }
        }

        /// <summary>
        /// Builds a new list on every read, holding each non-empty DocCode once in the order the
        /// objects are listed; for codes "A", "", "A", "B" the result is ["A", "B"].
        /// </summary>
        public List<string> DocumentationCodes
        {
            get
            {
                List<string> res = new List<string>();

                if (StepDocumentationReferenceInstance.Objects != null)
                {
                    foreach (ReferenceObject refObject in StepDocumentationReferenceInstance.Objects)
                    {
                        // The parameter value is cast to StringParameter and then converted to
                        // string through that type's conversion.
                        string docCode = (string)(StringParameter)refObject.ParameterValues[TechnologicalStepParameters.DocCode];
                        if (!string.IsNullOrEmpty(docCode))
                        {
                            // List.Contains is a linear scan, which keeps the first occurrence and
                            // its position.
                            if (!res.Contains(docCode))
                                res.Add(docCode);
                        }
                    }
                }

                return res;
            }
        }


        //оборудование
        public TechnologicalStepEquipmentReference StepEquipmentReferenceInstance
        {
            get { return this.TPStepEquipment == null ? null : (TechnologicalStepEquipmentReference)this.TPStepEquipment.LinkReference; }
        }

        //ссылка на справочник РТИ
        public TechnologicalStepInstructionReference StepInstructionReferenceInstance
        {
            get { return this.TPStepManuals == null ? null : (TechnologicalStepInstructionReference)this.TPStepManuals.LinkReference; }
        }

        // Материалы и заготовки
        public TechnologicalStepMaterialReference StepMaterialReferenceInstance
        {
            get { return this.TPStepMaterials == null ? null : (TechnologicalStepMaterialReference)this.TPStepMaterials.LinkReference; }
        }

        // режимы обработки
        public TechnologicalStepProcessingModeReference StepProccessingModesReferenceInstance
        {
            get { return this.TPStepProcessingModes == null ? null : (TechnologicalStepProcessingModeReference)this.TPStepProcessingModes.LinkReference; }
        }

        public TechnologicalStepSurfaceReference StepSurfaceReferenceInstance
        {
            get { return this.TPStepSurfaces == null ? null : (TechnologicalStepSurfaceReference)this.TPStepSurfaces.LinkReference; }
        }

        public TechnologicalStepAdditionalParameterReference StepAdditionalParameterReferenceInstance
        {
            get { return this.TPStepAddParameters == null ? null : (TechnologicalStepAdditionalParameterReference)this.TPStepAddParameters.LinkReference; }
        }

        // Справочник параметров шага
        public TechnologicalStepParameterReference StepParameterReferenceInstance
        {
            get { return this.TPStepParameters == null ? null : (TechnologicalStepParameterReference)this.TPStepParameters.LinkReference; }
        }

        // Линк на шаблон
        public ReferenceObject LinkedStepTemplate
        {
            get { return TPStepLinksTemplate == null ? null : (ReferenceObject)TPStepLinksTemplate.LinkedObject; }
        }

        /// <summary>
        /// Backed by the system Order field rather than by a custom parameter.
        /// </summary>
        public Int32? Order
        {
            get
            {
                return base.SystemFields.Order;
            }
            set
            {
                // Validation and assignment happen only when the value actually changes, so
                // reassigning the current order does not fail the duplicate check against this
                // step's own number.
                if (base.SystemFields.Order != value)
                {
                    // Validates before writing, so a rejected value throws and leaves
                    // SystemFields.Order as it was.
                    this.ValidateOrder(value);
                    base.SystemFields.Order = value;
                }
            }
        }
        /// <summary>
        /// Null or negative orders throw "invalid step number"; a non-negative order throws "step
        /// with number N already exists" when another object in the same reference already holds
        /// it, so 0 is accepted when free.
        /// </summary>
        private void ValidateOrder(Int32? order)
        {
            if (order.HasValue && order.Value >= 0)
            {
                if (SelroLia.Model.Technology.TechnologyOrderManagementUtilities.IsOrderNumberExists(base.Reference, order.Value))
                    throw new InvalidOperationException(string.Format("Переход с номером {0} уже существует", order.Value));
            }
            else
                throw new InvalidOperationException("Неверный номер перехода");
        }

        /// <summary>
        /// Serial number shown for the step; it is separate from Order and is maintained by the
        /// ResetSerialNumber methods according to NumerationType.
        /// </summary>
        public Int32Parameter SerialNumber
        {
            get { return (Int32Parameter)this.ParameterValues[TechnologicalStepParameters.SerialNumber]; }
        }

        public NumerationType NumerationType
        {
            // Parsed from the stored string on every read, so a change to that parameter is
            // reflected at once.
            get { return NumerationTypes.ParseValue((string)(StringParameter)this.ParameterValues[TechnologicalStepParameters.NumerationType]); }
        }

        public StringParameter Index
        {
            get { return (StringParameter)this.ParameterValues[TechnologicalStepParameters.Index]; }
        }

        public StringParameter StepTxt
        {
            get { return (StringParameter)this.ParameterValues[TechnologicalStepParameters.StepTxt]; }
        }

        public StringParameter CustomTextTemplate
        {
            get { return (StringParameter)this.ParameterValues[TechnologicalStepParameters.CustomTextTemplate]; }
        }

        /// <summary>
        /// Priority: a non-empty custom template wins, otherwise the linked template's
        /// TemplateText, otherwise an empty string; unlike RefreshText, a whitespace-only linked
        /// template is returned as it is here.
        /// </summary>
        public string CurrentTextTemplate
        {
            get
            {
                if (UseCustomTextTemplate)
                    return CustomTextTemplate.Value;
                else if (this.LinkedStepTemplate != null)
                    //Технологический процесс - шаблон - мультитекст
                    return this.LinkedStepTemplate.ParameterValues[StepTemplateParameters.TemplateText].ToString();
                else
                    return string.Empty;
            }
        }

        public bool UseCustomTextTemplate
        {
            // A missing or empty custom template means the step follows the linked template.
            get { return this.CustomTextTemplate != null && !this.CustomTextTemplate.IsEmpty; }
        }

        /// <summary>
        /// Read from the evaluator, so the names reflect whatever the evaluator last determined.
        /// </summary>
        public IEnumerable<string> UnknownParametersInTemplate
        {
            get { return this._textEvaluator.UnknownParameters; }
        }

        public bool HasUnknownParametersInTemplate
        {
            get { return this._textEvaluator.HasUnknownParameters; }
        }

        /// <summary>
        /// Base time value; its default unit is copied into TPStepBaseTimeUnit when a new step
        /// begins editing.
        /// </summary>
        public DoubleParameter BaseTime
        {
            get { return (DoubleParameter)this.ParameterValues[TechnologicalStepParameters.BaseTime]; }
        }

        /// <summary>
        /// Additional time value; its default unit is copied into TPStepAddTimeUnit when a new step
        /// begins editing.
        /// </summary>
        public DoubleParameter AddTime
        {
            get { return (DoubleParameter)this.ParameterValues[TechnologicalStepParameters.AddTime]; }
        }

        public BooleanParameter PutInRep
        {
            get { return (BooleanParameter)this.ParameterValues[TechnologicalStepParameters.PutInRep]; }
        }

        public BooleanParameter NumInRep
        {
            get { return (BooleanParameter)this.ParameterValues[TechnologicalStepParameters.NumInRep]; }
        }

        public Int32Parameter JoinToPrevStep
        {
            get { return (Int32Parameter)this.ParameterValues[TechnologicalStepParameters.JoinToPrevStep]; }
        }

        public StringParameter PosOnDraft
        {
            get { return (StringParameter)this.ParameterValues[TechnologicalStepParameters.PosOnDraft]; }
        }

        public BooleanParameter SkipStepText
        {
            get { return (BooleanParameter)this.ParameterValues[TechnologicalStepParameters.SkipStepText];}
        }

        public OneToManyRelation TPStepDSE
        {
            get { return this.Links.ToMany.LinkGroups.Find(OneToManyGroups.TPStepDSE) != null ? this.Links.ToMany[OneToManyGroups.TPStepDSE] : null; }
        }

        public TechnologicalStepDSEReference StepDSEReferenceInstance
        {
            get { return this.TPStepDSE != null ? this.TPStepDSE.LinkReference as TechnologicalStepDSEReference : null; }
        }

        public TechnologicalProcess MasterTechnologyProcess
        {
            // Goes two levels up, from step to its master and then to that master's master; the
            // as-cast gives null when that object is not a TechnologicalProcess.
            get { return base.MasterObject.MasterObject as TechnologicalProcess; }
        }

        public TechnologicalOperation MasterTechnologyOperation
        {
            // Null when the master is not a TechnologicalOperation; the serial-numbering code
            // reaches sibling steps through this property.
            get { return base.MasterObject as TechnologicalOperation; }
        }

        #endregion

        /// <summary>
        /// Runs when an edit begins, and only for a newly added step: it receives an order, a
        /// serial number and default time units.
        /// </summary>
        protected override void OnBeginChanges(bool isAdded)
        {
            base.OnBeginChanges(isAdded);

            if (this.IsAdded)
            {
                // Assigned through the Order setter, so the generated number goes through the same
                // validation as a manually entered one.
                this.Order = TechnologyOrderManagementUtilities.GenerateNewOrderNumber(this.Reference);
                
                // Must follow the order assignment, because Auto numbering compares sibling orders
                // against this step's Order.
                this.ResetSerialNumber();

                // Copies the parameter's declared unit into the unit link; with no link group this
                // has no effect.
                this.TPStepBaseTimeUnit = this.BaseTime.ParameterInfo.Unit;
                this.TPStepAddTimeUnit = this.AddTime.ParameterInfo.Unit;
            }
        }

        protected override bool OnApplyingChanges(bool endChanges)
        {
            // Macro parameters are cleared before the base class applies the changes;
            // OnCancelChanges does the same, so both commit and cancel remove them.
            this.StepParameterReferenceInstance.ClearMacroParameters();

            return base.OnApplyingChanges(endChanges);
        }

        protected override void OnCancelChanges(bool isAdded, ReferenceObject prototype)
        {
            // Cleared before the base cancel runs, matching the commit path.
            this.StepParameterReferenceInstance.ClearMacroParameters();
          
            base.OnCancelChanges(isAdded, prototype);
        }


        protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
        {
            if (link != null)
            {
                // Relinking the template regenerates the step text; other link changes only reach
                // the base handler.
                if (link.LinkGroup.Guid == OneToOneGroups.TPStepLinksTemplate)
                    this.RefreshText();
            }

            base.OnLinkChanged(link, addedObject, removedObject);
        }
        
        /// <summary>
        /// Keeps the custom template and generated text consistent and drives renumbering; the base
        /// handler always runs last.
        /// </summary>
        protected override void OnParameterChanged(Parameter parameter, object oldValue)
        {
            // The clearing flag makes the nested change raised by emptying the custom template
            // skip this branch, which would otherwise re-enter it.
            if (parameter != null && !this.customTextTemplateClearing)
            {
                if (parameter.ParameterInfo.Guid == TechnologicalStepParameters.CustomTextTemplate)
                {
                    // If the custom template is set to exactly the linked template's text
                    // (case-sensitive compare), it is emptied so the step goes back to following
                    // the template; for example typing the template's own text into the custom
                    // field leaves UseCustomTextTemplate false.
                    if (this.ParameterValues[TechnologicalStepParameters.CustomTextTemplate] != null &&
                        this.LinkedStepTemplate != null &&
                        string.Compare(this.LinkedStepTemplate.ParameterValues[StepTemplateParameters.TemplateText].ToString(), (string)(StringParameter)this.ParameterValues[TechnologicalStepParameters.CustomTextTemplate], false) == 0)
                    {
                        try
                        {
                            // The flag is reset in finally, so an exception from the assignment
                            // does not leave template handling switched off.
                            this.customTextTemplateClearing = true;
                            ((StringParameter)this.ParameterValues[TechnologicalStepParameters.CustomTextTemplate]).Value = string.Empty;
                        }
                        finally
                        {
                            this.customTextTemplateClearing = false;
                        }
                    }

                    // Runs after every custom-template change, whether or not it was just emptied,
                    // so StepTxt tracks the template now in effect.
                    this.RefreshText();
                }
            }

            // Called for every parameter change, including the nested one from clearing;
            // OnOrderChanged returns early unless the parameter is the system Order or
            // NumerationType.
            this.OnOrderChanged(parameter);
            
            base.OnParameterChanged(parameter, oldValue);
        }

        private readonly SelroLia.Model.Technology.TextTokenizer.StepTextEvaluator _textEvaluator;

        /// <summary>
        /// Acts only while the object is being edited; outside an edit it does nothing and StepTxt
        /// keeps its old value.
        /// </summary>
        public void RefreshText()
        {
            if (this.Changing)
            {
                // A whitespace-only linked template is treated as empty here, so the evaluator
                // receives an empty string rather than blank text.
                if (this.UseCustomTextTemplate)
                    this._textEvaluator.Template = ((StringParameter)this.CustomTextTemplate).Value;
                else
                    this._textEvaluator.Template = LinkedStepTemplate != null &&
                        !string.IsNullOrWhiteSpace(this.LinkedStepTemplate.ParameterValues[StepTemplateParameters.TemplateText].ToString()) ?
                            this.LinkedStepTemplate.ParameterValues[StepTemplateParameters.TemplateText].ToString() : string.Empty;

                this._textEvaluator.RefreshParameters();


                // Writing StepTxt raises OnParameterChanged, but StepTxt is neither the custom
                // template nor an ordering parameter, so it does not trigger another refresh.
                this.StepTxt.Value = this._textEvaluator.Text;
            }
        }

        /// <summary>
        /// Refreshes the evaluator's parameters without rewriting StepTxt, and only while the
        /// object is being edited.
        /// </summary>
        public void RefreshTextParameters()
        {
            if (this.Changing)
                this._textEvaluator.RefreshParameters();
        }

        /// <summary>
        /// Manually keeps whatever serial is stored, Disabled clears it, and any other numeration
        /// type, including Auto, is recomputed from the current Order; the position of default in
        /// the switch does not affect which case matches.
        /// </summary>
        public void ResetSerialNumber()
        {
            switch (NumerationType)
            {
                case NumerationType.Manually:
                    return;
                default:
                    ResetSerialNumber(this.Order);
                    break;
                case NumerationType.Disabled:
                    SerialNumber.SetNull();
                    break;
            }
        }

        /// <summary>
        /// The new serial is the largest serial among other Auto-numbered steps of the same
        /// operation with a smaller order, plus StepInterval; with earlier serials 5 and 15 it
        /// becomes 15 + StepInterval, and with none it is 0 + StepInterval.
        /// </summary>
        private void ResetSerialNumber(Int32? order)
        {
            // This step is excluded by Guid, and Manual or Disabled steps are ignored, so
            // numbering continues from the last Auto step before it.
            var previousSteps = MasterTechnologyOperation.TPSteps.Objects.OfType<TechnologicalStep>()
                .Where(step => step.SystemFields.Guid != this.SystemFields.Guid && step.Order.Value < order.Value && 
                               step.NumerationType == NumerationType.Auto).Select(st => st.SerialNumber.GetInt32()).ToList();

            SerialNumber.Value = (previousSteps.Count > 0 ? previousSteps.Max() : 0) + TechnologyOrderManagementUtilities.StepInterval;
        }

        /// <summary>
        /// Handles the two parameters that affect numbering; any other parameter passes through
        /// unchanged.
        /// </summary>
        private void OnOrderChanged(Parameter p)
        {
            if (p == null)
                return;

            // The Order trigger only renumbers when this step uses Auto numbering.
            if (p.ParameterInfo.IsSystem && p.ParameterInfo.SystemType == SystemParameterType.Order)
            {
                if (NumerationType == NumerationType.Auto)
                {
                    // Uses the order carried by the changed parameter as the comparison point,
                    // then renumbers every sibling, since their predecessors may now differ.
                    ResetSerialNumber(p.Value as Int32?);
                    UpdateSerialNumbers();
                }
            }

            if (p.ParameterInfo.Guid == TechnologicalStepParameters.NumerationType)
            {
                // Any type other than Auto clears the serial, including Manually, so a step
                // switched to manual numbering starts with no serial number.
                if (NumerationTypes.ParseValue(((StringParameter)p).Value) == NumerationType.Auto)
                    ResetSerialNumber(this.Order);
                else
                    this.SerialNumber.SetNull();

                // The index is reset to its empty value whenever the numeration type changes.
                this.Index.Value = this.Index.EmptyValue;

                // Siblings are renumbered because this step joining or leaving Auto changes the
                // maximum their serials are computed from.
                UpdateSerialNumbers();
            }
        }

        /// <summary>
        /// Recomputes the serial of every step in the master operation, this one included, under
        /// each step's own ResetSerialNumber rules.
        /// </summary>
        private void UpdateSerialNumbers()
        {
            foreach (TechnologicalStep step in this.MasterTechnologyOperation.TPSteps.Objects.OfType<TechnologicalStep>())
            {
                bool isChanged = false;
                // Steps already being edited are reset inside their open edit and left open;
                // others get a short edit that is ended right after the reset.
                if (!step.Changing)
                {
                    step.BeginChanges(true);
                    isChanged = true;
                }

                // Each step reads its predecessors' serials as they stand at that point in the
                // loop.
                step.ResetSerialNumber();

                if (isChanged)
                    step.EndChanges();
            }
        }


        protected override string ToStringBase()
        {
            // Shows the serial number, a dash and the step text.
            return string.Format("{0} - {1}", this.SerialNumber.Value, this.StepTxt);
        }

        #region ParametersProvider.ITechnologicalStepParametersProvider

        string ParametersProvider.ITechnologicalStepParametersProvider.Order
        {
            // Serial number padded to at least three digits: 5 gives "005" and 1234 stays "1234".
            get { return this.SerialNumber.GetString().PadLeft(3, '0'); }
            // Writes the serial number directly, bypassing Order and its validation; non-numeric
            // input makes int.Parse throw FormatException.
            set { this.SerialNumber.Value = int.Parse(value); }
        }

        string ParametersProvider.ITechnologicalStepParametersProvider.Text
        {
            // The getter converts StepTxt to string; the setter leaves it unchanged, since StepTxt
            // is produced by RefreshText.
            get { return this.StepTxt; }
            set
            {
            }
        }

        string ParametersProvider.ITechnologicalStepParametersProvider.TextTemplate
        {
            get { return this.CustomTextTemplate; }
            // Goes through OnParameterChanged, so a value equal to the linked template's text is
            // emptied again and the text is refreshed.
            set { this.CustomTextTemplate.Value = value; }
        }

        double ParametersProvider.ITechnologicalStepParametersProvider.BaseTime
        {
            get { return this.BaseTime; }
            set { this.BaseTime.Value = value; }
        }

        double ParametersProvider.ITechnologicalStepParametersProvider.AdditionalTime
        {
            get { return this.AddTime; }
            set { this.AddTime.Value = value; }
        }

        string ParametersProvider.ITechnologicalStepParametersProvider.Index
        {
            get { return this.Index; }
            set { this.Index.Value = value; }
        }

        string ParametersProvider.ITechnologicalStepParametersProvider.Version
        {
            // Always empty; assigned values are discarded.
            get { return string.Empty; }
            set { }
        }

        /// <summary>
        /// The three sketch provider members forward to the lazily created receivers and the linked
        /// sketch file.
        /// </summary>
        CADObjectReceiver ParametersProvider.ITechnologicalObjectSketchProvider.CADObjectReceiver { get { return this.CADObjectReciever; } }

        CADValuesReceiver ParametersProvider.ITechnologicalObjectSketchProvider.CADValuesReceiver { get { return this.SketchValuesReceiver; } }

        FileObject ParametersProvider.ITechnologicalObjectSketchProvider.Sketch { get { return this.LinkedSketch; } }

        /// <summary>
        /// Adding or removing handlers has no effect, so this class never raises SketchChanged to
        /// subscribers.
        /// </summary>
        event EventHandler ParametersProvider.ITechnologicalObjectSketchProvider.SketchChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        ParametersProvider.ITechnologicalOperationParametersProvider ParametersProvider.ITechnologicalStepParametersProvider.Operation
        {
            // Null when the step's master is not an operation.
            get { return this.MasterTechnologyOperation; }
        }

        IEnumerable<ParametersProvider.ITechnologicalEquipmentParametersProvider> ParametersProvider.ITechnologicalStepParametersProvider.Equipments
        {
            // Each collection member here returns the Objects of the corresponding linked
            // reference, read at the time of the call.
            get { return this.StepEquipmentReferenceInstance.Objects; }
        }

        IEnumerable<ParametersProvider.ITechnologicalMaterialParametersProvider> ParametersProvider.ITechnologicalStepParametersProvider.Materials
        {
            get { return this.StepMaterialReferenceInstance.Objects; }
        }

        IEnumerable<ParametersProvider.ITechnologicalParameterParametersProvider> ParametersProvider.IParametersOwnerParametersProvider.Parameters
        {
            get { return this.StepParameterReferenceInstance.Objects; }
        }

        IEnumerable<ParametersProvider.IProcessingModeParametersProvider> ParametersProvider.ITechnologicalStepParametersProvider.ProcessingModes
        {
            get { return this.StepProccessingModesReferenceInstance.Objects; }
        }

        IEnumerable<ParametersProvider.ITechnologicalInstructionParametersProvider> ParametersProvider.ITechnologicalStepParametersProvider.Instructions
        {
            get { return this.StepInstructionReferenceInstance.Objects; }
        }

        ParametersProvider.ITechnologicalElementParametersProvider ParametersProvider.ITechnologicalStepParametersProvider.TechnologicalElement
        {
            // Always null for a step.
            get { return null; }
        }

        ParametersProvider.IProcessingModeParametersProvider ParametersProvider.ITechnologicalStepParametersProvider.
            CreateProcessingMode(string processingModeName)
        {
            // A null or empty name returns null without touching the reference catalog.
            if (string.IsNullOrEmpty(processingModeName))
                return null;

            ReferenceInfo refinfo = this.Reference.Connection.ReferenceCatalog.Find(TechnologyReferences.ProcessingModesParameters);
            // The processing-mode parameter reference must exist and have Normal activity status;
            // otherwise null is returned.
            if (refinfo != null &&
                refinfo.ActivityStatus == GroupActivityStatus.Normal)
            {
                // Looks up one record whose ParName parameter equals the given name; with no
                // match, no object is created.
                ReferenceObject parent = refinfo.CreateReference().FindOne(refinfo.Description.OneToOneParameters.Find(ProcessingModesParameters.ParName), processingModeName); // Ищем в справочнике параметров режимов обработки объект с таким именем
                if (parent != null)
                {
                    // Each successful call creates a new processing mode for this step, even if
                    // one for the same record already exists.
                    TechnologicalStepProcessingMode tsp = this.StepProccessingModesReferenceInstance.CreateReferenceObject();
                    if (tsp != null)
                    {
                        // The new mode is linked to the record that was found and returned.
                        tsp.TPStepProcLinksMode.SetLinkedObject(parent);
                        return tsp;
                    }
                }
            }

            return null;
        }

        ParametersProvider.ITechnologicalEquipmentParametersProvider ParametersProvider.ITechnologicalStepParametersProvider.CreateEquipment(string searchFilter)
        {
            // Equipment cannot be created through this interface; all three CreateEquipment
            // overloads throw NotSupportedException.
            throw new NotSupportedException();
        }

        ParametersProvider.ITechnologicalEquipmentParametersProvider ParametersProvider.ITechnologicalStepParametersProvider.CreateEquipment(Filter searchFilter)
        {
            throw new NotSupportedException();
        }

        ParametersProvider.ITechnologicalEquipmentParametersProvider ParametersProvider.ITechnologicalStepParametersProvider.
            CreateEquipment(ReferenceObject stoEquipment)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Null creates an empty parameter in this step's parameter reference; a
        /// TechnologicalStepParameter is copied into this step's parameter table; any other type
        /// throws InvalidOperationException.
        /// </summary>
        ParametersProvider.ITechnologicalParameterParametersProvider ParametersProvider.IParametersOwnerParametersProvider.CreateParameter(
            ParametersProvider.ITechnologicalParameterParametersProvider parameter)
        {
            // Если prototype не null и не равен объекту параметра шага то генерируем исключение 
            if (parameter != null && !(parameter is TechnologicalStepParameter))
                throw new InvalidOperationException("Incorrect prototype type.");

            TechnologicalStepParameter stepprototype = parameter as TechnologicalStepParameter;
            if (stepprototype != null)
                // prototype не Null - создаем объект на основе prototype - если prototype равен объекту параметра шага то создаем копию prototype
                return (ParametersProvider.ITechnologicalParameterParametersProvider)stepprototype.CreateCopy(this.TPStepParameters as SelroLia.DOCs.Model.References.Links.OneToManyTable);
            else
            {
                // создаем пустой объект
                return this.StepParameterReferenceInstance.CreateReferenceObject();
            }
        }

        #endregion

        /// <summary>
        /// Guids under which each step parameter is read from ParameterValues.
        /// </summary>
        public static class TechnologicalStepParameters
        {
            public static readonly Guid StepTxt = new Guid("96BA3751-0EF6-4AAC-BED7-B8D07754C165");
            public static readonly Guid BaseTime = new Guid("F02F4F92-7A65-4718-B111-7D62436A056F");
            public static readonly Guid AddTime = new Guid("CC24B4C1-CC8B-4FDA-AF75-B5FF474175A0");
            public static readonly Guid PosOnDraft = new Guid("A046E6AB-2074-4C19-A38F-95B6B52A4B4D");
            public static readonly Guid Kvalitet = new Guid("10BF84BF-E1B9-47FE-A109-47FE53308643");
            public static readonly Guid PutInRep = new Guid("8B3DF295-E816-459F-9D86-9D605614FCF2");
            public static readonly Guid NumInRep = new Guid("92292B7C-865D-4A8E-BC3C-2FE43601E8FA");
            public static readonly Guid JoinToPrevStep = new Guid("5332F051-1A41-4555-84B9-E086E24099E3");
            public static readonly Guid SkipStepText = new Guid("F420257D-40A2-4D24-84C5-F40285393F9E");
            public static readonly Guid DocCode = new Guid("554BE10F-261A-4739-B4CE-E2EE5F7BA57C");
            public static readonly Guid CustomTextTemplate = new Guid("852d8879-d7b6-4711-9791-4d562e3caf95");
            public static readonly Guid SerialNumber = new Guid("abc643b2-df26-4c11-a94a-d2d2a268ccf3");
            public static readonly Guid NumerationType = new Guid("8e413c08-abc5-4418-a756-9d8cd4510d70");
            public static readonly Guid Index = new Guid("e2d7763d-8609-4b5e-b48e-734bd04f5eae");
        }

        /// <summary>
        /// Guids of the one-to-one link groups looked up by the link accessors.
        /// </summary>
        public static class OneToOneGroups
        {
            public static readonly Guid TPStepLinksFile = new Guid("D74D7C87-38DE-4C96-A5EC-DC438B31E892");
            public static readonly Guid TPStepLinksTemplate = new Guid("AE4FE715-8331-4115-A4D0-3AFE1AE3EC17");
            public static readonly Guid TPStepBaseTimeLinksUnit = new Guid("6E65F10C-883D-4F3C-8687-C1F1FB1D31C1");
            public static readonly Guid TPStepAddTimeLinksUnit = new Guid("9A051579-D829-4A73-A969-1717D1E75995");
        }

        /// <summary>
        /// Guids of the one-to-many link groups looked up by the link accessors.
        /// </summary>
        public static class OneToManyGroups
        {
            public static readonly Guid TPStepEquipment = new Guid("B5547096-EF3D-4C33-B065-297047077CC6");
            public static readonly Guid TPStepSurfaces = new Guid("BC82DF3E-CB0C-47A3-8A8B-661296419B73");
            public static readonly Guid TPStepManuals = new Guid("14EFAEFD-BA62-4F5C-999C-FF1FD260E454");
            public static readonly Guid TPStepProcessingModes = new Guid("228E191B-8B65-491A-B9CD-26B8D079F873");
            public static readonly Guid TPStepMaterials = new Guid("816E3197-6C97-4E6C-8E53-6A650AB522EF");
            public static readonly Guid TPStepLinksDocumentation = new Guid("D9B11601-8912-482E-839A-EA88EBEDF467");
            public static readonly Guid TPStepAddParameters = new Guid("C46CA5F1-70A9-46B8-B375-65010CE8BD99");
            public static readonly Guid TPStepExcludeDSE = new Guid("76E30992-6C29-4413-9747-4CE3FF3C6066");
            public static readonly Guid TPStepParameters = new Guid("30ECCBD0-1039-48AF-AC61-93ADE8A4A9F8");
            public static readonly Guid TPStepDSE = new Guid("CB7EAF61-CE53-46DB-8FFC-6A02AA149354");
        }

        // --------- ISupportStepPropertiesControl ----------
        System.Collections.ObjectModel.ReadOnlyCollection<String> ISupportStepPropertiesControl.UnknownParametersInTemplate
        {
            // Builds a new read-only snapshot on each read, so later evaluator changes do not
            // alter a collection already returned.
            get { return new System.Collections.ObjectModel.ReadOnlyCollection<String>(this.UnknownParametersInTemplate.ToList()); }
        }

        /// <summary>
        /// Does nothing; ContainsDuplicateParametersInTemplate always reports false.
        /// </summary>
        void ISupportStepPropertiesControl.RenameDuplicateParametersInTemplate()
        {
        }

        bool ISupportStepPropertiesControl.ContainsDuplicateParametersInTemplate
        {
            get { return false; }
        }

        String ISupportStepPropertiesControl.CustomTextTemplate
        {
            get { return this.CustomTextTemplate; }
            // Same path as the provider TextTemplate setter, including the automatic emptying when
            // it matches the linked template.
            set { this.CustomTextTemplate.Value = value; }
        }

        OneToOneLink ISupportStepPropertiesControl.LinkToStepTemplate
        {
            get { return this.TPStepLinksTemplate; }
        }

        bool ISupportStepPropertiesControl.Changing
        {
            get { return this.Changing; }
        }

        void ISupportStepPropertiesControl.RefreshText()
        {
            // Subject to the same rule as the public method: it only acts while the object is
            // being edited.
            this.RefreshText();
        }

        /// <summary>
        /// Subscriptions are forwarded to the step parameter reference's ObjectChanged event; a
        /// handler must be removed while the same reference instance is returned, or removal
        /// targets a different object.
        /// </summary>
        event EventHandler<ObjectChangedEventArgs> ISupportStepPropertiesControl.ParameterChanged
        {
            add
            {
                // The lock serializes add and remove calls made through this step.
                lock (_eventLock)
                    this.StepParameterReferenceInstance.ObjectChanged += value;
            }
            remove
            {
                lock (_eventLock)
                    this.StepParameterReferenceInstance.ObjectChanged -= value;
            }
        }

        /// <summary>
        /// Same forwarding and locking as ParameterChanged, but to ObjectAdded.
        /// </summary>
        event EventHandler<ObjectAddedEventArgs> ISupportStepPropertiesControl.ParameterAdded
        {
            add
            {
                lock (_eventLock)
                    this.StepParameterReferenceInstance.ObjectAdded += value;
            }
            remove
            {
                lock (_eventLock)
                    this.StepParameterReferenceInstance.ObjectAdded -= value;
            }
        }

        /// <summary>
        /// Handlers are accepted and discarded, so this event is never raised to them.
        /// </summary>
        event EventHandler ISupportStepPropertiesControl.ParameterDeleted
        {
            add { }
            remove { }
        }

        #region IStepTextTokenizer Members

        public ParametersProvider.ITechnologicalParameterParametersProvider GetStepParameterFromString(string str)
        {
            // Delegates to the evaluator that produces the step text.
            return this._textEvaluator.GetStepParameterFromString(str);
        }

        #endregion

        /// <summary>
        /// Used only by the ParameterChanged and ParameterAdded accessors.
        /// </summary>
        private readonly Object _eventLock = new Object();

        /// <summary>
        /// Backing field for SketchValuesReceiver, null until first access.
        /// </summary>
        private CADValuesReceiver sketchValuesReceiver;
        private CADObjectReceiver _cadObjectReciever;
        /// <summary>
        /// True only while OnParameterChanged is emptying the custom template, so the nested change
        /// skips the template-matching branch.
        /// </summary>
        private bool customTextTemplateClearing = false;
    }
}
