/*
 * Registers the project management plugin with the platform. It adds a borrow-object creator for
 * projects, a factory for each special reference, a special object type for project assignments,
 * an XML-serializable mail task data type, and three mail fields. All of this happens in
 * RegisterPlugin through static registration calls. A static IsRegistered flag turns every call
 * after the first into an immediate return. The interoperational time reference is registered only
 * when the server connection's reference catalog already contains that id. The two
 * visual-representation hooks have empty bodies, so this library adds nothing when representations
 * are created.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.ProjectManagement.Borrowing;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.Borrowing;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.Labels;
using SelroLia.DOCs.References.CalendarChanges;
using SelroLia.DOCs.References.Dependencies;
using SelroLia.DOCs.References.CommodityMaterialUnits;
using SelroLia.DOCs.References.OptionsUnits;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.References.PlanningCategories;
using SelroLia.DOCs.References.StyleSets;
using SelroLia.DOCs.References.Styles;
using SelroLia.DOCs.References.ProjectSynchronizationLog;
using SelroLia.DOCs.References.HighlightedDateTypes;
using SelroLia.DOCs.References.HighlightedDates;
using SelroLia.DOCs.References.ProjectManagementAccess;
using SelroLia.DOCs.References.Orders;
using SelroLia.DOCs.References.OrderItems;
using SelroLia.DOCs.References.ManufactureOrders;
using SelroLia.DOCs.References.InclusionRules;
using SelroLia.DOCs.References.ManufacturePositions;
using SelroLia.DOCs.References.ManufactureRoute;
using SelroLia.DOCs.References.InteroperationalTime;

namespace SelroLia.DOCs.ProjectManagement
{
    #region Plugin

    /// <summary>
    /// Implements IPluginLibrary; the only code with effects is RegisterPlugin.
    /// </summary>
    public class PluginLibrary : IPluginLibrary
    {
        /// <summary>
        /// Refrence library registration for server.
        /// </summary>
        public static bool IsRegistered { get; private set; }

        /// <summary>
        /// Can be called any number of times; only the first call that gets past the check performs
        /// the registrations below.
        /// </summary>
        public void RegisterPlugin()
        {
            // This early return relies on a static property, so it applies to every instance of
            // PluginLibrary, not just the one being called.
            if (IsRegistered)
            {
                return;
            }

            // The flag is set before any registration runs. If a registration below throws, later
            // calls still return at once, and the steps after the failing one are not attempted
            // again.
            IsRegistered = true;

            // Registers a creator delegate, not an instance: each time the delegate is invoked for
            // the project management reference id, it builds a new BorrowProjectManager.
            BorrowObjectManager.RegisterCreator(ProjectManagementReference.ReferenceId,
                () => new BorrowProjectManager());
            // Each call of this kind binds one ReferenceId to a newly created Factory nested in
            // the matching reference class. The mapping is one to one, with no shared factory
            // between references.
            ReferenceCatalog.RegisterSpecialReference(ProjectManagementReference.ReferenceId, new ProjectManagementReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(LabelsReference.ReferenceId, new LabelsReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(CalendarChangesReference.ReferenceId, new CalendarChangesReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(ProjectManagementAccessReference.ReferenceId, new ProjectManagementAccessReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(DependenciesReference.ReferenceId, new DependenciesReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(CommodityMaterialUnitsReference.ReferenceId, new CommodityMaterialUnitsReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(OptionsUnitsReference.ReferenceId, new OptionsUnitsReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(ProjectResourcesReference.ReferenceId, new ProjectResourcesReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(ResourcesUsedReference.ReferenceId, new ResourcesUsedReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(PlanningCategoriesReference.ReferenceId, new PlanningCategoriesReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(StyleSetsReference.ReferenceId, new StyleSetsReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(StylesReference.ReferenceId, new StylesReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(ProjectSynchronizationLogReference.ReferenceId, new ProjectSynchronizationLogReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(HighlightedDateTypesReference.ReferenceId, new HighlightedDateTypesReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(HighlightedDatesReference.ReferenceId, new HighlightedDatesReference.Factory());
            // Unlike the calls around it, this registers a concrete object type,
            // ProjectAssignmentReferenceObject, for one assignment kind within the assignment
            // reference, rather than a factory for a whole reference.
            ReferenceCatalog.RegisterSpecialReferenceObject(AssignmentReference.ReferenceId, AssignmentTypes.Keys.ProjectAssignment,
                typeof(ProjectAssignmentReferenceObject));
            // Adds ProjectManagementMailTaskData to the types known to XmlSerializerManager.
            XmlSerializerManager.RegisterType(typeof(ProjectManagementMailTaskData));
            ReferenceCatalog.RegisterSpecialReference(OrdersReference.ReferenceId, new OrdersReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(OrderItemsReference.ReferenceId, new OrderItemsReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(ManufactureOrdersReference.ReferenceId, new ManufactureOrdersReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(InclusionRulesReference.ReferenceId, new InclusionRulesReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(ManufacturePositionsReference.ReferenceId, new ManufacturePositionsReference.Factory());
            ReferenceCatalog.RegisterSpecialReference(ManufactureRouteReference.ReferenceId, new ManufactureRouteReference.Factory());

            // Reads ServerGateway.Connection, so a connection must be available by the time
            // RegisterPlugin reaches this line. If Find returns null for this id, the factory is
            // skipped and the rest of the method still runs.
            if (ServerGateway.Connection.ReferenceCatalog.Find(InteroperationalTimeReference.ReferenceId) != null)
            {
                ReferenceCatalog.RegisterSpecialReference(InteroperationalTimeReference.ReferenceId, new InteroperationalTimeReference.Factory());
            }

            // The same connection is read again. Its mail service then receives three fields, for
            // the project element, the responsible and copy-to, after all reference registrations.
            var connection = ServerGateway.Connection;
            connection.Mail.RegisterMailField(ProjectManagementMailTaskFields.ProjectElement);
            connection.Mail.RegisterMailField(ProjectManagementMailTaskFields.Responsible);
            connection.Mail.RegisterMailField(ProjectManagementMailTaskFields.CopyTo);
        }

        /// <summary>
        /// Empty; the visual representation passed in is not used.
        /// </summary>
        public void OnCreatingVisualRepresentation(IModelVisualRepresentation VisualRepresentation)
        {
            
        }

        /// <summary>
        /// Empty as well; neither the reference nor its visual representation is used.
        /// </summary>
        public void OnCreatingReferenceVisualRepresentation(Reference reference,
            IModelVisualRepresentation VisualRepresentation)
        {
            
        }
    }

    #endregion
}
