/*
 * Reports that a task's data differs from its linked object. It holds the differing object
 * parameters and the associated-parameter differences given at construction. Text picks one of
 * four message forms by how many parameters differ, and GetSolutions offers copying the linked
 * parameters and then the property dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.ProjectManagement.AssociatedParameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.ProjectManagement.Collisions
{
    /// <summary>
    /// Описывает коллизию, возникающую из-за различия фактических данных задачи и связанного с ней объекта.
    /// </summary>
    internal class LinkParametersCollision : LinkCollision
    {
        #region Properties

        /// <summary>
        /// Массив проблемных сопоставленных атрибутов.
        /// </summary>
        public AssociatedParameterInfo[] DifferenceInAssociatedParameters { get; }

        /// <summary>
        /// Массив проблемных параметров объекта.
        /// </summary>
        public ParameterInfo[] Parameters { get; }


        public override string Text
        {
            get
            {
                // Count() runs over the array snapshot taken in the constructor, so the value
                // stays fixed for the object's lifetime.
                int parametersCount = Parameters.Count();

                if (parametersCount == 1)
                {
                    // One parameter: the ParameterInfo object itself is passed to the format, not
                    // its Name.
                    return string.Format(Texts.TaskAndLinkedObjectHaveDifferentParameter, Master, Parameters.FirstOrDefault());
                }
                else if (parametersCount < 5)
                {
                    // Covers 0, 2, 3 and 4; with 0 the joined name list is empty.
                    return string.Format(Texts.TaskAndLinkedObjectHaveDifferentParameters, Master, parametersCount, string.Join(", ", Parameters.Select(p => p.Name)));
                }
                else if (parametersCount > 20 && parametersCount % 10 == 1)
                {
                    // Counts above 20 ending in 1 get their own wording, e.g. 21, 31 or 101; 11
                    // does not.
                    return string.Format(Texts.TaskAndLinkedObjectHaveManyDifferentParameters1, Master, parametersCount);
                }
                else
                {
                    // Everything else, e.g. 5, 11, 20 or 22, uses the general many-parameters
                    // message with only the count.
                    return string.Format(Texts.TaskAndLinkedObjectHaveManyDifferentParameters, Master, parametersCount);
                }
            }
        }

        public override string CollisionType => Texts.ParametersFailure;

        #endregion Properties


        #region Constructors

        /// <summary>
        /// The task becomes Master and the slave argument passed to the base is null; the
        /// associated-parameter array is stored as given, without copying.
        /// </summary>
        public LinkParametersCollision(ProjectElement task, IEnumerable<ParameterInfo> parameters, AssociatedParameterInfo[] differenceInAssociatedParameters) : base(task, null)
        {
            DifferenceInAssociatedParameters = differenceInAssociatedParameters;
            // ToArray copies the sequence once so later enumeration is not repeated; a null
            // parameters argument throws ArgumentNullException here.
            Parameters = parameters.ToArray();
        }

        #endregion Constructors


        #region Methods

        public override IEnumerable<SolutionType> GetSolutions()
        {
            // Copying the linked parameters comes first, then editing the task in its property
            // dialog.
            yield return SolutionType.CopyLinkedParameters;
            yield return SolutionType.EditTaskInPropertyDialog;
        }

        #endregion Methods
    }
}
