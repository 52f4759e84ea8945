/*
 * Models a group element that refers to another object by a GUID parameter and carries an include
 * flag, placed under a structured process, operation or step. Flipping the include flag drives the
 * main logic in OnParameterChanged. Clearing it clears the flag on matching elements (same linked
 * GUID) one level down. Setting it is undone unless the parent-level counterpart is included, and
 * otherwise creates missing counterparts in the children. On first save directly under a process,
 * the element fills its parameter collection from the process's available parameters. Explicit
 * interface members expose the same navigation and parameters to parameter-provider consumers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.GOST;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.References.TechnologyElements
{
    public class StructuredGroupDSE : TechnologyElement, ITechnologicalGroupDSEParametersProvider
    {
        public static class Fields
        {
            /// <summary>
            /// Keys into ParameterValues; the typed properties below cast the stored values to
            /// GuidParameter and BooleanParameter.
            /// </summary>
            public static readonly Guid LinkedDSEGuid = new Guid("08a0c076-6818-4f83-aff5-880d6ec0a59e");
            public static readonly Guid IsInclude = new Guid("32d7f89c-b23b-45c3-b997-92c4416f9acd");
        }

        public StructuredGroupDSE(TechnologicalProcessReference reference)
            : base(reference)
        {
        }

        public GuidParameter LinkedDSEGuid
        {
            get { return (GuidParameter)ParameterValues[Fields.LinkedDSEGuid]; }
        }

        public BooleanParameter IsInclude
        {
            get { return (BooleanParameter)ParameterValues[Fields.IsInclude]; }
        }

        public StructuredGroupTechnologicalProcess Process
        {
            get
            {
                // Walks up through all ancestors, not just the direct parent, and stops at the
                // first structured process; it returns null if there is none.
                ReferenceObject parent = Parent;
                while (parent != null)
                {
                    if (parent is StructuredGroupTechnologicalProcess)
                    {
                        // When that process is under stand-alone changing and has copies, the
                        // first copy is returned instead; the `as` cast yields null if that copy
                        // is not a structured process.
                        if (parent.StandAloneChanging && parent.StandAloneCopies.Any())
                        {
                            return parent.StandAloneCopies.FirstOrDefault() as StructuredGroupTechnologicalProcess;
                        }
                        else
                        {
                            return parent as StructuredGroupTechnologicalProcess;
                        }
                    }
                    parent = parent.Parent;
                }
                return null;
            }
        }
        /// <summary>
        /// Показывает, доступна ли схема для родительской позиции
        /// </summary>
        public Boolean IsIncludeInParent
        {
            // Under a process the answer is always true. Under an operation it looks up the
            // element with the same linked GUID in the owning process. Under a step it looks in
            // the owning operation. It returns that element's flag, and false when no counterpart
            // is found.
            get
            {
                if (Parent == null)
                {
                    return false;
                }

                if(ParentGroupTP != null)
                {
                    return true;
                }

                if (ParentGroupOperation != null)
                {
                    StructuredGroupDSE groupDSEInTp = ParentGroupOperation.Process.GetStructuredGroupDSECollection(true)
                        .FirstOrDefault(dse => dse.LinkedDSEGuid.Value == this.LinkedDSEGuid.Value);

                    if (groupDSEInTp != null)
                    {
                        return groupDSEInTp.IsInclude;
                    }
                }

                if (ParentGroupStep != null)
                {
                    StructuredGroupDSE groupDSEInOperation = ParentGroupStep.Operation.GetStructuredGroupDSECollection(true)
                        .FirstOrDefault(dse => dse.LinkedDSEGuid.Value == this.LinkedDSEGuid.Value);

                    if (groupDSEInOperation != null)
                    {
                        return groupDSEInOperation.IsInclude;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// These three check only the direct parent, unlike Process, which searches every ancestor.
        /// </summary>
        public StructuredGroupTechnologicalProcess ParentGroupTP
        {
            get { return this.Parent as StructuredGroupTechnologicalProcess; }
        }

        public StructuredGroupTechnologicalOperation ParentGroupOperation
        {
            get { return this.Parent as StructuredGroupTechnologicalOperation; }
        }

        public StructuredGroupTechnologicalStep ParentGroupStep
        {
            get { return this.Parent as StructuredGroupTechnologicalStep; }
        }

        IEnumerable<ITechnologicalParameterParametersProvider> IParametersOwnerParametersProvider.Parameters
        {
            get
            {
                // Only parameter objects of type GroupBaseParameter are exposed; any other objects
                // in Parameters are filtered out.
                return this.Parameters.Objects.OfType<GroupBaseParameter>();
            }
        }

        ITechnologicalParameterParametersProvider IParametersOwnerParametersProvider.CreateParameter(ITechnologicalParameterParametersProvider parameter)
        {
            // A null prototype is allowed and yields a fresh object from Parameters. A
            // GroupBaseParameter prototype is copied into the parameters group. Any other type
            // throws.
            if (parameter != null && !(parameter is GroupBaseParameter))
            {
                throw new InvalidOperationException("Incorrect prototype type.");
            }

            var prototype = parameter as GroupBaseParameter;
            if (prototype != null)
            {
                return (ITechnologicalParameterParametersProvider)prototype.CreateCopy(TechnologicalParametersGroup as SelroLia.DOCs.Model.References.Links.OneToManyTable);
            }
            return (ITechnologicalParameterParametersProvider)Parameters.CreateReferenceObject();
        }

        public override bool CanCopy(ParameterInfo parameter)
        {
            // The include flag is excluded from copying, so a copy keeps its default instead of
            // the source's value; all other parameters defer to the base rule.
            if (parameter.Guid == Fields.IsInclude)
            {
                return false;
            }

            return base.CanCopy(parameter);
        }

        protected override void OnParameterChanged(Parameter p, object oldValue)
        {
            if (p.ParameterInfo.Guid == Fields.IsInclude)
            {
                // Clearing the flag under a process visits every child operation, and under an
                // operation every child step. Each matching element that is still included is set
                // to false inside its own edit.
                if ((bool)p.Value == false)
                {
                    if(ParentGroupTP != null)
                    {
                        foreach (var operationRef in ParentGroupTP.Children.OfType<StructuredGroupTechnologicalOperation>())
                        {
                            bool operationBegun = false;
                            foreach (var groupDSEToRemoveRef in operationRef.GetStructuredGroupDSECollection(true).Where(groupDSE => groupDSE.LinkedDSEGuid.Value == this.LinkedDSEGuid.Value))
                            {
                                if (groupDSEToRemoveRef.IsInclude == true)
                                {
                                    // The container is opened only if it is not already changing,
                                    // and operationBegun records that so only an edit opened here
                                    // is ended. This leaves a caller's open edit intact.
                                    if (!operationRef.Changing)
                                    {
                                        operationRef.BeginChanges();
                                        operationBegun = true;
                                    }

                                    groupDSEToRemoveRef.BeginChanges();
                                    // Clearing the flag here runs this same handler on the
                                    // matching element. For example, a process-level clear reaches
                                    // two operations, and each of them then clears its matching
                                    // elements in their steps.
                                    groupDSEToRemoveRef.IsInclude.Value = false;
                                    groupDSEToRemoveRef.EndChanges();
                                }
                            }
                            if (operationBegun)
                            {
                                operationRef.EndChanges();
                            }
                        }
                    }
                    else if (ParentGroupOperation != null)
                    {
                        foreach(var stepRef in ParentGroupOperation.Children.OfType<StructuredGroupTechnologicalStep>())
                        {
                            bool stepBegun = false;
                            // Same cascade one level down: this element sits under an operation,
                            // so the matching elements live in its child steps.
                            foreach (var groupDSEToRemoveRef in stepRef.GetStructuredGroupDSECollection(true).Where(groupDSE => groupDSE.LinkedDSEGuid.Value == this.LinkedDSEGuid.Value))
                            {
                                if (groupDSEToRemoveRef.IsInclude == true)
                                {
                                    if (!stepRef.Changing)
                                    {
                                        stepRef.BeginChanges();
                                        stepBegun = true;
                                    }

                                    groupDSEToRemoveRef.BeginChanges();
                                    groupDSEToRemoveRef.IsInclude.Value = false;
                                    groupDSEToRemoveRef.EndChanges();
                                }
                            }
                            if (stepBegun)
                            {
                                stepRef.EndChanges();
                            }
                        }
                    }
                }
                else if ((bool)p.Value == true)
                {
                    // A true value is kept only if the parent-level counterpart allows it.
                    // Otherwise the value is reset to false and no children are created.
                    if (!IsIncludeInParent)
                    {
                        p.Value = false;
                    }
                    else if(ParentGroupTP != null)
                    {
                        foreach(var operationRef in ParentGroupTP.Children.OfType<StructuredGroupTechnologicalOperation>())
                        {
                            // A counterpart is created only in children that lack an element with
                            // the same linked GUID. This keeps repeated toggles from adding
                            // duplicates.
                            if (operationRef.GetStructuredGroupDSECollection(true).FirstOrDefault(groupDSE => groupDSE.LinkedDSEGuid.Value == this.LinkedDSEGuid.Value) == null)
                            {
                                // The created element is returned still in edit, so EndChanges
                                // commits it.
                                operationRef.CreateGroupDSEInOperation(this).EndChanges();
                            }
                        }
                    }
                    else if(ParentGroupOperation != null)
                    {
                        foreach (var stepRef in ParentGroupOperation.Children.OfType<StructuredGroupTechnologicalStep>())
                        {
                            // Under a step parent neither branch applies; only process and
                            // operation parents create counterparts.
                            if (stepRef.GetStructuredGroupDSECollection(true).FirstOrDefault(groupDSE => groupDSE.LinkedDSEGuid.Value == this.LinkedDSEGuid.Value) == null)
                            {
                                stepRef.CreateGroupDSEInStep(this).EndChanges();
                            }
                        }
                    }
                }
            }
            
            // Runs after the cascade for every parameter, including those other than the include
            // flag.
            base.OnParameterChanged(p, oldValue);
        }

        protected override void OnSave(bool isAdded)
        {
            // Only the first save of an element placed directly under a process builds the
            // parameter collection. Elements under operations or steps do not get one here.
            if (isAdded && ParentGroupTP != null)
            {
                CreateGroupDSEParameterCollection();
            }

            base.OnSave(isAdded);
        }

        /// <summary>
        /// Создает коллекцию технологических параметров для ГСЕ схемы на основе
        /// доступных параметров схемы
        /// </summary>
        public void CreateGroupDSEParameterCollection()
        {
            // Reads the available parameters of Process, which may be the stand-alone copy rather
            // than the stored process.
            foreach (var availableParameter in Process.AvailableParameters.Objects)
            {
                // Entries with an empty parameter type are skipped.
                if(availableParameter.ParameterType != Guid.Empty)
                {
                    // An existing parameter matches when its class inherits the available type and
                    // its name is equal. Calling this again therefore creates nothing for
                    // parameters already present.
                    var technologicalParam = Parameters.Objects.OfType<GroupBaseParameter>()
                       .FirstOrDefault(parameter => parameter.Class.IsInherit(availableParameter.ParameterType) && parameter.Name.Value == availableParameter.Name);

                    if (technologicalParam == null)
                    {
                        try
                        {
                            // The class is resolved in the parameters class tree. A type not found
                            // there is skipped without creating anything.
                            var paramType = ((TechnologicalParametersClassTree)Parameters.Classes).Find(availableParameter.ParameterType);
                            if(paramType != null)
                            {
                                // Only value, material and equipment kinds are created. Any other
                                // kind leaves technologicalParam null, so nothing is committed.
                                if (paramType.IsGroupValueParameter)
                                {
                                    technologicalParam = Parameters.CreateReferenceObject(paramType) as GroupValueParameter;
                                    technologicalParam.Name.Value = availableParameter.Name;
                                }
                                else if (paramType.IsGroupMaterialParameter) {                            
                                    technologicalParam = Parameters.CreateReferenceObject(paramType) as GroupMaterialParameter;
                                    technologicalParam.Name.Value = availableParameter.Name;
                                }
                                else if (paramType.IsGroupEquipmentParameter) {
                                    technologicalParam = Parameters.CreateReferenceObject(paramType) as GroupEquipmentParameter;
                                    technologicalParam.Name.Value = availableParameter.Name;
                                }

                                // A newly created parameter is still in edit, and EndChanges
                                // commits it together with the name set above.
                                if (technologicalParam != null && technologicalParam.Changing)
                                {
                                    technologicalParam.EndChanges();
                                }
                            }
                        }
                        catch
                        {
                            // On any failure the pending parameter is cancelled before the
                            // exception is rethrown, so it is not left open.
                            if (technologicalParam != null && technologicalParam.Changing)
                            {
                                technologicalParam.CancelChanges();
                            }
                            throw;
                        }
                    }
                }
            }
        }

        ITechnologicalProcessParametersProvider ITechnologicalGroupDSEParametersProvider.TechnologicalProcess
        {
            // The interface gets the same object as Process, including the stand-alone copy
            // substitution.
            get { return Process; }
        }

        ITechnologicalProcessParametersProvider ITechnologicalGroupDSEParametersProvider.ParentGroupTP { get { return ParentGroupTP; } }

        ITechnologicalOperationParametersProvider ITechnologicalGroupDSEParametersProvider.ParentGroupOperation { get { return ParentGroupOperation; } }

        ITechnologicalStepParametersProvider ITechnologicalGroupDSEParametersProvider.ParentGroupStep { get { return ParentGroupStep; } }

        public override void Accept(ITechnologicalObjectsVisitor visitor)
        {
            // Double dispatch: the visitor's overload for this concrete type is chosen.
            visitor.Visit(this);
        }
    }
}
