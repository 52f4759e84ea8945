/*
 * Task element of project management; when a newly added task begins changes, its Autorun is set
 * to Inherited before the base class handles the change.
 */
using System;
using SelroLia.DOCs.Model.ProjectManagement;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Types;

namespace SelroLia.DOCs.References.ProjectManagement
{
    public class Task : ProjectElement
    {
        public static readonly Guid CommonDialogPageId = new Guid("b79caa72-44f8-496e-bd90-78d1005421f6");

        protected override void OnBeginChanges(bool isAdded)
        {
            if (isAdded)
            {
                Autorun = AutorunType.Inherited;
            }

            base.OnBeginChanges(isAdded);
        }

        internal Task(ProjectManagementReference reference)
            : base(reference)
        {
        }
    }
}
