namespace SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions
{
    using System;
    using SelroLia.DOCs.Model;
    using SelroLia.DOCs.Model.Macros;
    using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
    using SelroLia.DOCs.Model.References;
    using SelroLia.Model.Technology.References.ParametersProvider;
    using SelroLia.DOCs.Model.References.UserDialogs;

    /// <summary>
    /// Содержит методы-расширения для типа <see cref="SelroLia.DOCs.Model.Macros.MacroContext"/>.
    /// </summary>
    public static class TechnologyMacroContextExtensions
    {
        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.Types.PieceSelectionAccessor CreatePieceSelection(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            // Only a null context throws. A null or unsuitable reference object just yields null
            // below.
            if (context == null)
                throw new ArgumentNullException("context");

            // "as" also maps a null referenceObject to null, so the Changing check below is never
            // reached with null.
            var typedReferenceObject = referenceObject as IPieceSelectionParametersProvider;
            if (typedReferenceObject == null)
                return null;

            var culture = AccessorManager.Culture;
            SelroLia.Model.Technology.Macros.ObjectModel.Types.PieceSelectionAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.Types.ВыборЗаготовки.CreateInstance(typedReferenceObject, context);
            // OnCreated is raised only for objects that are being edited. Wrapping an unchanged
            // stored object does not count as a creation.
            if (referenceObject.Changing)
                accessor.OnCreated();

            return accessor;
        }

        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.Types.ProcessingModeAccessor CreateProcessingMode(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            var typedReferenceObject = referenceObject as IProcessingModeParametersProvider;
            if (typedReferenceObject == null)
                return null;

            var culture = AccessorManager.Culture;
            SelroLia.Model.Technology.Macros.ObjectModel.Types.ProcessingModeAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.Types.Режим.CreateInstance(typedReferenceObject, context);
            if (referenceObject.Changing)
                accessor.OnCreated();

            return accessor;
        }

        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.Types.TechnologicalEquipmentAccessor CreateTechnologicalEquipment(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            var typedReferenceObject = referenceObject as ITechnologicalEquipmentParametersProvider;
            if (typedReferenceObject == null)
                return null;

            var culture = AccessorManager.Culture;
            SelroLia.Model.Technology.Macros.ObjectModel.Types.TechnologicalEquipmentAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.Types.Оснащение.CreateInstance(typedReferenceObject, context);
            if (referenceObject.Changing)
                accessor.OnCreated();

            return accessor;
        }

        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.Types.TechnologicalInstructionAccessor CreateTechnologicalInstruction(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            var typedReferenceObject = referenceObject as ITechnologicalInstructionParametersProvider;
            if (typedReferenceObject == null)
                return null;

            var culture = AccessorManager.Culture;
            SelroLia.Model.Technology.Macros.ObjectModel.Types.TechnologicalInstructionAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.Types.Инструкция.CreateInstance(typedReferenceObject, context);
            if (referenceObject.Changing)
                accessor.OnCreated();

            return accessor;
        }

        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.Types.TechnologicalMaterialAccessor CreateTechnologicalMaterial(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            var typedReferenceObject = referenceObject as ITechnologicalMaterialParametersProvider;
            if (typedReferenceObject == null)
                return null;

            var culture = AccessorManager.Culture;
            SelroLia.Model.Technology.Macros.ObjectModel.Types.TechnologicalMaterialAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.Types.Материал.CreateInstance(typedReferenceObject, context);
            if (referenceObject.Changing)
                accessor.OnCreated();

            return accessor;
        }

        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.Types.TechnologicalOperationAccessor CreateTechnologicalOperation(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            var typedReferenceObject = referenceObject as ITechnologicalOperationParametersProvider;
            if (typedReferenceObject == null)
                return null;

            var culture = AccessorManager.Culture;
            SelroLia.Model.Technology.Macros.ObjectModel.Types.TechnologicalOperationAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.Types.Операция.CreateInstance(typedReferenceObject, context);
            if (referenceObject.Changing)
                accessor.OnCreated();

            return accessor;
        }

        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.Types.TechnologicalParameterAccessor CreateTechnologicalParameter(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            var typedReferenceObject = referenceObject as ITechnologicalParameterParametersProvider;
            if (typedReferenceObject == null)
                return null;

            var culture = AccessorManager.Culture;
            SelroLia.Model.Technology.Macros.ObjectModel.Types.TechnologicalParameterAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.Types.Параметр.CreateInstance(typedReferenceObject, context);
            if (referenceObject.Changing)
                accessor.OnCreated();

            return accessor;
        }

        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.Types.TechnologicalProcessAccessor CreateTechnologicalProcess(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            var typedReferenceObject = referenceObject as ITechnologicalProcessParametersProvider;
            if (typedReferenceObject == null)
                return null;

            var culture = AccessorManager.Culture;
            SelroLia.Model.Technology.Macros.ObjectModel.Types.TechnologicalProcessAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.Types.ТехнологическийПроцесс.CreateInstance(typedReferenceObject, context);
            if (referenceObject.Changing)
                accessor.OnCreated();

            return accessor;
        }

        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.Types.TechnologicalStepAccessor CreateTechnologicalStep(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            var typedReferenceObject = referenceObject as ITechnologicalStepParametersProvider;
            if (typedReferenceObject == null)
                return null;

            var culture = AccessorManager.Culture;
            SelroLia.Model.Technology.Macros.ObjectModel.Types.TechnologicalStepAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.Types.Переход.CreateInstance(typedReferenceObject, context);
            if (referenceObject.Changing)
                accessor.OnCreated();

            return accessor;
        }

        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.Types.TechnologicalWorkerAccessor CreateTechnologicalWorker(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            var typedReferenceObject = referenceObject as ITechnologicalWorkerParametersProvider;
            if (typedReferenceObject == null)
                return null;

            var culture = AccessorManager.Culture;
            SelroLia.Model.Technology.Macros.ObjectModel.Types.TechnologicalWorkerAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.Types.Исполнитель.CreateInstance(typedReferenceObject, context);
            if (referenceObject.Changing)
                accessor.OnCreated();

            return accessor;
        }

        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.Types.TechnologicalElementAccessor CreateTechnologicalElement(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // The element interface is fully qualified here, unlike the other methods, which use
            // the imported namespace.
            var typedReferenceObject = referenceObject as SelroLia.Model.Technology.References.ParametersProvider.ITechnologicalElementParametersProvider;
            if (typedReferenceObject == null)
                return null;

            var culture = AccessorManager.Culture;
            SelroLia.Model.Technology.Macros.ObjectModel.Types.TechnologicalElementAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.Types.ТехнологическийЭлемент.CreateInstance(typedReferenceObject, context);
            if (referenceObject.Changing)
                accessor.OnCreated();

            return accessor;
        }

        /// <summary>
        /// Создаёт объект-аксессор на базе переданного справочного объекта.
        /// </summary>
        /// <param name="referenceObject">Справочный объект.</param>
        /// <returns>Аксессор нужного типа.</returns>
        public static SelroLia.Model.Technology.Macros.ObjectModel.Types.TechnologyInputDialogAccessor CreateTechnologyInputDialog(this SelroLia.DOCs.Model.Macros.MacroContext context, SelroLia.DOCs.Model.References.ReferenceObject referenceObject)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // Dialogs are recognised by the UserDialogObject class, not by a parameters-provider
            // interface as the other wrappers are.
            var typedReferenceObject = referenceObject as UserDialogObject;
            if (typedReferenceObject == null)
                return null;

            var culture = AccessorManager.Culture;
            SelroLia.Model.Technology.Macros.ObjectModel.Types.TechnologyInputDialogAccessor accessor = SelroLia.Model.Technology.Macros.ObjectModel.Types.ДиалогВводаТехнологии.CreateInstance(typedReferenceObject, context);
            // Same rule as the other wrappers: OnCreated runs only when the dialog object is being
            // edited.
            if (referenceObject.Changing)
                accessor.OnCreated();

            return accessor;
        }
    }
}
