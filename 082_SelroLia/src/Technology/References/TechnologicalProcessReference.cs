/*
 * Builds the reference holding technological processes and their structural elements, and chooses
 * which concrete TechnologicalReferenceObject subclass each of its classes produces. The public
 * constructors open it on a server connection, while the nested Factory creates it from a master
 * parameter group together with a TechnologyProcessTypeTree and lists parameters to load with the
 * objects. CreateReferenceObjectForClass maps a TechnologicalProcessType to an object by testing
 * its flags in a fixed order, and OnObjectOrderChanged lets a technology element update its order
 * before the base handling runs.
 */
namespace SelroLia.Technology.References
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SelroLia.DOCs.Model;
    using SelroLia.DOCs.Model.Classes;
    using SelroLia.DOCs.Model.Parameters;
    using SelroLia.DOCs.Model.References;
    using SelroLia.DOCs.Model.Structure;
    using SelroLia.Model.Technology.References.TechnologyElements;

    /// <summary>
    /// Справочник "Технологические процессы и Заготовки"
    /// </summary>
    public class TechnologicalProcessReference : SpecialReference<TechnologicalReferenceObject>
    {
        #region Конструкторы

        /// <summary>
        /// Создаёт экземпляр класса TechnologicalProcessReference
        /// </summary>
        public TechnologicalProcessReference() : this(ServerGateway.Connection)
        {
        }

        /// <summary>
        /// Создаёт экземпляр класса TechnologicalProcessReference
        /// </summary>
        public TechnologicalProcessReference(ServerConnection connection) : base(connection, TechnologyReferences.TechnologicalProcess)
        {
        }

        /// <summary>
        /// Создаёт экземпляр класса TechnologicalProcessReference.
        /// Конструктор нужен для расширения модели объектов
        /// </summary>
        private TechnologicalProcessReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        #endregion

        #region Инфраструктура

        /// <summary>
        /// Nested so it can reach the private masterGroup constructor; besides pairing the
        /// reference with a class tree over the same group, it fills load settings.
        /// </summary>
        internal class Factory : SpecialReferenceFactory<TechnologicalProcessReference, TechnologyProcessTypeTree>
        {
            public Factory()
            {
            }

            public override TechnologicalProcessReference CreateReference(ParameterGroup masterGroup)
            {
                return new TechnologicalProcessReference(masterGroup);
            }

            public override TechnologyProcessTypeTree CreateClassTree(ParameterGroup masterGroup)
            {
                return new TechnologyProcessTypeTree(masterGroup);
            }

            /// <summary>
            /// Registers five parameter keys to load with the objects: the object name, the process
            /// code, the structured operation code, the element order and the step text.
            /// </summary>
            public override void LoadRequiredParameters(LoadSettings settings, bool oneToOneLink)
            {
                settings.AddParameters(new Guid[] {
                    TechnologicalReferenceObject.TechnologicalReferenceObjectParameters.Name,
                    TechnologicalProcess.TechnologicalProcessParameters.TPCode,
                    SelroLia.Model.Technology.References.TechnologyElements.StructuredTechnologicalOperation.Fields.Code,
                    SelroLia.Model.Technology.References.TechnologyElements.TechnologyElement.FieldKeys.Order,
                    SelroLia.Model.Technology.References.TechnologyElements.StructuredTechnologicalStep.StepFieldKeys.StepTxt
                });
            }
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Дерево классов
        /// </summary>
        public new TechnologyProcessTypeTree Classes
        {
            // Gives null instead of throwing when the base tree is not a
            // TechnologyProcessTypeTree.
            get { return base.Classes as TechnologyProcessTypeTree; }
        }

        #endregion

        #region Методы

        /// <summary>
        /// Создает новый ReferenceObject для переданного класса
        /// </summary>
        /// <param name="classObject">Класс</param>
        /// <returns>Новый TechnologicalReferenceObject</returns>
        /// <exception cref="System.ArgumentException" />
        protected override TechnologicalReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            // A class of any other type is not an error here: the method returns null for it,
            // whereas an unmatched TechnologicalProcessType throws at the end.
            TechnologicalProcessType tpClass = classObject as TechnologicalProcessType;

            if (tpClass == null)
            {
                return null;
            }

            // Flags are tested top to bottom and the first true one decides, so order matters when
            // a class sets several; a class with both IsTypicalTechnologyProcess and IsTP set
            // becomes a TypicalTechnologyProcess, never a TechnologicalProcess.
            if (tpClass.IsTypicalTechnologyProcess)
            {
                return new TypicalTechnologyProcess(this);
            }
            if (tpClass.IsTP)
            {
                return new TechnologicalProcess(this);
            }
            if (tpClass.IsFolder)
            {
                return new TechnologicalFolder(this);
            }
            if (tpClass.IsTypicalProcess)
            {
                return new SelroLia.Model.Technology.References.TechnologyElements.TypicalProcess(this);
            }
            // Group and typical group variants come before IsStructuredTechProcess, so a class
            // with both IsGroupTechnologicalProcess and IsStructuredTechProcess becomes a
            // StructuredGroupTechnologicalProcess.
            if (tpClass.IsGroupTechnologicalProcess)
            {
                return new SelroLia.Model.Technology.References.TechnologyElements.StructuredGroupTechnologicalProcess(this);
            }
            if (tpClass.IsTypicalGroupTechnologicalProcess)
            {
                return new SelroLia.Model.Technology.References.TechnologyElements.StructuredTypicalGroupTechnologicalProcess(this);
            }
            if (tpClass.IsTypicalGroupOperation)
            {
                return new SelroLia.Model.Technology.References.TechnologyElements.StructuredTypicalGroupOperation(this);
            }
            if (tpClass.IsTypicalGroupTechnologicalStep)
            {
                return new SelroLia.Model.Technology.References.TechnologyElements.StructuredTypicalGroupTechnologicalStep(this);
            }
            if (tpClass.IsStructuredTechProcess)
            {
                return new SelroLia.Model.Technology.References.TechnologyElements.StructuredTechnologicalProcess(this);
            }
            // Operations follow the same rule: typical assembly, typical, assembly and group
            // operations are all tested before IsStructuredTechnologyOperation.
            if (tpClass.IsTypicalAssemblyOperation)
            {
                return new SelroLia.Model.Technology.References.TechnologyElements.TypicalAssemblyTechnologicalOperation(this);
            }
            if (tpClass.IsTypicalOperation)
            {
                return new SelroLia.Model.Technology.References.TechnologyElements.TypicalOperation(this);
            }
            if (tpClass.IsAssemblyTechnologicalOperation)
            {
                return new SelroLia.Model.Technology.References.TechnologyElements.AssemblyTechnologicalOperation(this);
            }
            if (tpClass.IsGroupTechnologicalOperation)
            {
                return new SelroLia.Model.Technology.References.TechnologyElements.StructuredGroupTechnologicalOperation(this);
            }
            if (tpClass.IsStructuredTechnologyOperation)
            {
                return new SelroLia.Model.Technology.References.TechnologyElements.StructuredTechnologicalOperation(this);
            }
            if (tpClass.IsStructuredTechnologyOperationGroup)
            {
                return new SelroLia.Model.Technology.References.TechnologyElements.StructuredTechnologicalOperationGroup(this);
            }
            // Likewise IsTypicalStep and IsGroupTechnologicalStep win over
            // IsStructuredTechnologyStep.
            if (tpClass.IsTypicalStep)
            {
                return new SelroLia.Model.Technology.References.TechnologyElements.TypicalStep(this);
            }
            if (tpClass.IsGroupTechnologicalStep)
            {
                return new SelroLia.Model.Technology.References.TechnologyElements.StructuredGroupTechnologicalStep(this);
            }
            if (tpClass.IsStructuredTechnologyStep)
            {
                return new SelroLia.Model.Technology.References.TechnologyElements.StructuredTechnologicalStep(this);
            }

            if (tpClass.IsTechnologicalRoute)
            {
                return new SelroLia.Model.Technology.References.TechnologyElements.TechnologicalRoute(this);
            }

            if (tpClass.IsTechRoute)
            {
                return new SelroLia.Model.Technology.References.TechnologyElements.TechRoute(this);
            }

            if (tpClass.IsPieceSelection)
            {
                return new SelroLia.Model.Technology.References.TechnologyElements.PieceSelectionObject(this);
            }

            if(tpClass.IsTechnologicalElement)
            {
                return new SelroLia.Model.Technology.References.TechnologyElements.StructureTechnologicalElement(this);
            }

            if (tpClass.IsGroupDSE)
            {
                return new SelroLia.Model.Technology.References.TechnologyElements.StructuredGroupDSE(this);
            }

            // The last test, so the generic TechnologyElement is created only when no more
            // specific flag above matched.
            if (tpClass.IsTechnologyElement)
            {
                return new SelroLia.Model.Technology.References.TechnologyElements.TechnologyElement(this);
            }

            // Reached only for a TechnologicalProcessType with none of the tested flags set; the
            // message is formatted from this reference's type name and the class, with classObject
            // as the parameter name.
            throw new ArgumentException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.ClassNotSupportedError, this.GetType().Name, classObject), "classObject");
        }

        /// <summary>
        /// Receives the reordered objects paired with int keys; only the values are read here.
        /// </summary>
        protected override void OnObjectOrderChanged(IEnumerable<KeyValuePair<int, ReferenceObject>> objectsWithOldOrders)
        {
            // Only the first TechnologyElement among the values gets UpdateOrder; further elements
            // are not touched here, and with none present the null-conditional call does nothing.
            objectsWithOldOrders.Select(o => o.Value).OfType<SelroLia.Model.Technology.References.TechnologyElements.TechnologyElement>().FirstOrDefault()?.UpdateOrder();
            // The base handler is invoked after the element has updated its order, not before.
            base.OnObjectOrderChanged(objectsWithOldOrders);
        }
        #endregion
    }
}
