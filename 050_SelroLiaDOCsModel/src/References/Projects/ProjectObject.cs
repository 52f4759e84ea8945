/*
 * Caches, per project object, which projects name a given project as their plan. On the first
 * GetPlanList call it searches all objects of the Project class or its descendants whose Plan link
 * is set. It then groups them by the plan's system id. GetPlanList reads this object's id from
 * that cache. SetPlan keeps the cache in step by removing this object from the previous plan's
 * list and adding it to the new plan's list. Calendar reads the single linked calendar object.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.References.Calendar;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Projects
{
    public class ProjectObject : BaseTaskObject
    {
        internal static class ProjectFields
        {
             /// <summary>
             /// Key of the one-to-one link that holds the project's calendar.
             /// </summary>
             public static readonly Guid Calendar = new Guid( "F2E925CE-3726-47FF-A1A8-7A96B184087B" );
        }

        /// <summary>
        /// Set only after a search completes; until then AddPlan and RemovePlan ignore every
        /// change.
        /// </summary>
        private bool _plansDictionaryInitialized;

        /// <summary>
        /// Maps a plan's system id to the projects whose Plan link points at that plan.
        /// </summary>
        private readonly Dictionary<int, List<ProjectObject>> _planDictionary = new Dictionary<int, List<ProjectObject>>();

        internal ProjectObject( ProjectReference reference )
            : base( reference )
        {
        }

        public CalendarReferenceObject Calendar
        {
            // Gives null when nothing is linked or the linked object is not a
            // CalendarReferenceObject.
            get => Links.ToOne[ProjectFields.Calendar].LinkedObject as CalendarReferenceObject;
        }

        private void InitialaizePlanDictionary()
        {
            var relation = Reference.ParameterGroup.OneToOneLinks.Find( Fields.Plan );

            Filter filter = new Filter( Reference.ParameterGroup );
            // The filter keeps objects whose class is Project or inherits from it.
            filter.Terms.AddTerm( Reference.ParameterGroup.ClassParameterInfo, ComparisonOperator.IsInheritFrom, Reference.Classes.Project );

            ReferenceObjectTerm term = new ReferenceObjectTerm( Reference.ParameterGroup );
            term.Path.AddGroup( relation );
            // Adds a second condition to that filter: the Plan link must not be empty.
            term.Operator = ComparisonOperator.IsNotNull;
            filter.Terms.Add( term );

            // Makes the search load the Plan relation with each object; the finally block takes it
            // out again even if the search throws.
            RelationLoadSettings settings = Reference.LoadSettings.AddRelation( relation );

            try
            {
                foreach ( ProjectObject planProject in Reference.Find( filter ) )
                {
                    if ( planProject != null && planProject.Plan != null  )
                    {
                        List<ProjectObject> plansForProject;

                        if ( _planDictionary.TryGetValue( planProject.Plan.SystemFields.Id, out plansForProject ) )
                        {
                            // The same object reached twice is listed once.
                            if ( !plansForProject.Contains( planProject ) )
                                plansForProject.Add( planProject );
                        }
                        else
                        {
                            plansForProject = new List<ProjectObject>() { planProject };
                            _planDictionary.Add( planProject.Plan.SystemFields.Id, plansForProject );
                        }
                    }
                }
            }   
            finally
            {
                Reference.LoadSettings.RemoveRelation( settings );
            }

            // If Find throws, the flag stays false and the next GetPlanList searches again.
            _plansDictionaryInitialized = true;
        }

        public List<ProjectObject> GetPlanList()
        {
            if ( !_plansDictionaryInitialized )
                InitialaizePlanDictionary();

            List<ProjectObject> plansForProject;
            _planDictionary.TryGetValue( SystemFields.Id, out plansForProject );
            // Returns the cached list itself, so callers that change it change the cache;
            // otherwise it returns a new empty list.
            return plansForProject ?? new List<ProjectObject>();
        }

        public void AddPlan( ProjectObject plan )
        {            
            // Before the cache is built nothing is recorded here, and unlike the search this path
            // does not skip duplicates.
            if ( !_plansDictionaryInitialized || plan == null )
                return; 

            List<ProjectObject> plansForProject;
            if ( _planDictionary.TryGetValue( SystemFields.Id, out plansForProject ) )
                plansForProject.Add( plan );
            else
            {
                plansForProject = new List<ProjectObject>() { plan };
                _planDictionary.Add( SystemFields.Id, plansForProject );
            }
        }

        private void RemovePlan( ProjectObject plan )
        {
            List<ProjectObject> plansForProject;
            if ( _plansDictionaryInitialized && _planDictionary.TryGetValue( SystemFields.Id, out plansForProject ) )
                plansForProject.Remove( plan );
        }

        internal override void SetPlan( BaseTaskObject planObject )
        {
            // Must run before base.SetPlan, since Plan still returns the previous plan only at
            // this point.
            ProjectObject previousPlanObject = Plan as ProjectObject;
            if ( previousPlanObject != null )
                previousPlanObject.RemovePlan( this );

            base.SetPlan( planObject );

            // Here the new plan receives this object in its list, as long as its cache has been
            // built.
            ProjectObject oldPlanObject = planObject as ProjectObject;
            if ( oldPlanObject != null )
                oldPlanObject.AddPlan( this );
        }
    }
}
