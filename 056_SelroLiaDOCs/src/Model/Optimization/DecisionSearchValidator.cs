/*
 * Checks a scheduling model before optimization and again after works are placed.
 * ValidateOptimizationModelBeforePreparing reads the works, resources, resource usages and work
 * links of a TotalInfo and adds one formatted message per problem to a ValidationResult, so every
 * problem is reported rather than only the first. GetParallelLinks and GetHardGroupsForLinkSlaves
 * supply the link-group analysis for its last two checks. ValidatePlacedWorks checks a set of
 * already scheduled works for link timing, start calendars and, optionally, resource capacity, and
 * it throws on the first violation instead of collecting messages.
 */
using SelroLia.DOCs.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.DataStructures.Intervals;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Optimization.Model.State;
using SelroLia.DOCs.Model.Optimization.Model.Total;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.Optimization
{
   public static class DecisionSearchValidator
   {
      internal static ValidationResult ValidateOptimizationModelBeforePreparing( TotalInfo totalInfo, IList<Work> allWorks )
      {
         var result = new ValidationResult();
         // For each master of a parent-to-child link, collects the hard links reachable through
         // its flattened links; each collected link is itself a sequence of works, which the next
         // step flattens.
         var allWorkHardLinks = totalInfo.WorkLinks.Where( x => x.LinkType == WorkLinkType.ParentToChild )
            .Select( x => x.MasterWork ).ToArray().SelectMany( x => x.Get().Flat().Hard().Links() ).ToArray();
         if(allWorkHardLinks.Length > 0)
         {
            // Each distinct work (by Guid) found in those links gets one message listing every
            // hard link that contains it, joined with quote-comma-quote separators so the template
            // can wrap them in quotes.
            var problemFolders = allWorkHardLinks.SelectMany( x => x ).Distinct( x => x.Guid ).ToArray();
            foreach(var problemFolder in problemFolders)
               result.Add( Messages.WorkHasHardLinksWorks.FormatWith( problemFolder, allWorkHardLinks.Where( x => x.Contains( problemFolder ) ).Select( x => x.ToString() ).Join( "\", \"" ) ) );
         }

         foreach(var resourceUsage in totalInfo.ResourceUsages)
         {
            // Only usage strictly above MaxUsage is reported; usage equal to MaxUsage passes.
            if(resourceUsage.Usage > resourceUsage.Resource.MaxUsage)
               result.Add( Messages.ExceedingMaximumResourceUsage.FormatWith( resourceUsage.Work.Name.ToString(), resourceUsage.Resource.Name.ToString() ) );
         }

         foreach(var resource in totalInfo.Resources)
         {
            // Child and parent duplicates are found separately and then concatenated, so a
            // resource listed once as a child and once as a parent does not count as a duplicate.
            var duplicates = resource.Childs.Duplicates( x => x.Guid ).Concat( resource.Parents.Duplicates( x => x.Guid ) ).ToArray();
            if(duplicates.Length > 0)
               result.Add( Messages.ResourceHasDuplicateLinks.FormatWith( resource.Name.ToString(), duplicates.Select( x => x.Name.ToString() ).Join( "\", \"" ), resource.Name.ToString() ) );

            // Ring check: take the resource's Childs closure (unique by Guid), remove the resource
            // itself, and test whether any remaining member has it as a direct child. For example,
            // with A→B→C→A the closure minus A is {B, C}, and C's children contain A, so a ring is
            // reported.
            if(resource.FlattenManyUnique( x => x.Childs, x => x.Guid ).Except( resource ).SelectMany( x => x.Childs ).ToHashSet().Contains( resource ))
               result.Add( Messages.ResourceHasLinksRing.FormatWith( resource.ToString() ) );
         }

         foreach(var work in totalInfo.AllWorks)
         {
            // Same ring test as for resources, applied to child linked works.
            if(work.FlattenManyUnique( x => x.Get().Child().LinkedWorks(), x => x.Guid ).Except( work ).SelectMany( x => x.Get().Child().LinkedWorks() ).ToHashSet().Contains( work ))
               result.Add( Messages.WorkHasLinksRing.FormatWith( work.Name.ToString() ) );

            // A work that uses the same resource (by Guid) more than once produces a single
            // message naming every repeated resource.
            var duplResourceUsages = work.ResourceUsages.Duplicates( x => x.Resource.Guid ).ToArray();
            if(duplResourceUsages.Length > 0)
               result.Add( Messages.ResourceHasWorkToWorkDuplicate.FormatWith( duplResourceUsages.Select( x => x.Resource.Name.ToString() ).Join( "\", \"" ), work.Name.ToString() ) );

            // A work may have at most one hard end-to-start parent; two or more are reported
            // together with the offending links.
            if(work.GetHardEsParentCount() > 1)
               result.Add( Messages.WorkHasSeveralHardLinksEndToStart.FormatWith( work.Name.ToString(), work.GetHardEsParentLinks().Select( x => x.ToString() ).Join( "\", \"" ) ) );
         }

         // Groups links by master and keeps groups in which some slave occurs more than once,
         // meaning two links join the same pair of works.
         var parallelWorksDependences = totalInfo.WorkLinks.GroupBy( x => x.MasterWork ).Select(x => new {x, dupCount = x.Duplicates(y => y.SlaveWork).Count()})
            .Where(x => x.dupCount > 0).Select( x => x.x ).ToArray();
         if(parallelWorksDependences.Length > 0)
            result.Add( Messages.WorkHasTwoParallelWorkDependencies.FormatWith( parallelWorksDependences.Select( x => x.ToString() ).Join( "\", \"" ) ) );

         // Links with a delay must later hold exactly (see ValidateLinksForPlacedWorks); this same
         // set drives both loops below.
         var links = totalInfo.WorkLinks.Where( x => x.Delay.IsNotNull() ).ToArray();
         foreach(var myLink in links)
         {
            var parallelLinks = GetParallelLinks( myLink );
            if(parallelLinks.Length > 0)
            {
               // Only end-to-start links in the parallel set are reported; parallel start-to-start
               // links are allowed.
               var problemLinks = parallelLinks.Where( x => x.LinkType == WorkLinkType.EndToStart ).ToArray();
               if(problemLinks.Length > 0)
                  result.Add( Messages.HardLinkHasParallelLinksEndToStart.FormatWith( myLink.MasterWork.Name.ToString(), myLink.SlaveWork.Name.ToString(), problemLinks.Select( x => x.ToString() ).Join( "\", \"" ) ) );
            }
         }

         foreach(var link in links.Where(x => x.LinkType == WorkLinkType.EndToStart).ToArray())
         {
            Work[] masterGroup, slaveGroup;
            // Expands each end of the link into its hard-linked group without crossing the link
            // itself.
            GetHardGroupsForLinkSlaves( link.MasterWork, link.SlaveWork, out masterGroup, out slaveGroup );

            // A work that belongs to both groups means the two ends are also joined by some other
            // hard path.
            if(masterGroup.Intersect( slaveGroup ).ToArray().Length > 0)
               result.Add( Messages.HardLinkHasParallelHardLinks.FormatWith( link.MasterWork.Name.ToString(), link.SlaveWork.Name.ToString() ) );

            var slavesSet = slaveGroup.ToHashSet();
            // Any link other than this one that runs from the master group into the slave group is
            // reported by its link types.
            var anotherLinks = masterGroup
                                 .SelectMany( x => x.Get().Child().Flat().Links().Where( y => slavesSet.Contains( y.SlaveWork ) ) )
                                 .Except( link )
                                 .ToArray();
            if(anotherLinks.Length > 0)
               result.Add( Messages.TwoGroupsHaveAnotherLinks.FormatWith( anotherLinks.Select( x => x.LinkType.ToString() ).Join( "\", \"" ) ) );
         }

         return result;
      }

      /// <summary>
      /// Collects the ancestors of the master and the works above the slave's descendants. If the
      /// two share no work, no second route exists and an empty array is returned. Otherwise it
      /// builds the set of works between the master and those shared ancestors, extends it
      /// downward, and returns the links lying entirely inside that set, excluding the given link.
      /// </summary>
      internal static WorkLink[] GetParallelLinks( WorkLink link )
      {
         var masterHardParentsWithoutLastParent = link.MasterWork.FlattenManyUnique( x => x.Get().Parent().Flat().LinkedWorks(), x => x.Guid ).ToArray();
         var slaveHardChildsWithoutFirstChild = link.SlaveWork.FlattenManyUnique( x => x.Get().Child().Flat().LinkedWorks(), x => x.Guid ).ToArray();

         var childLinks = slaveHardChildsWithoutFirstChild.SelectMany( x => x.Get().Parent().Flat().Links() )
                                                          .FlattenManyUnique( x => x.MasterWork.Get().Parent().Flat().Links(), x => x.Guid )
                                                          .Select( x => x.MasterWork )
                                                          .Distinct()
                                                          .ToArray();

         // Works that are both ancestors of the master and masters above the slave's descendants
         // mark where a second route joins.
         var commonItems = masterHardParentsWithoutLastParent.Intersect( childLinks ).ToHashSet();
         if(commonItems.Count == 0)
            return new WorkLink[0];

         // Walks upward again from the master with a predicate that excludes the shared works,
         // then adds their parents and the master itself, so the set spans from the master up to
         // the nearest shared ancestors.
         commonItems = link.MasterWork.FlattenManyUnique( x => !commonItems.Contains( x ), x => x.Get().Parent().Flat().LinkedWorks(), x => x.Guid )
                                  .SelectMany( x => x.Get().Parent().Flat().LinkedWorks() )
                                  .Concat( link.MasterWork )
                                  .Distinct()
                                  .ToHashSet();

         var ringSoftSlaveParents = commonItems.ToHashSet();
         // Fixed-point loop: each pass adds candidates that have a parent link from a work already
         // in the set. It ends because added works are excluded from later passes and the
         // candidate pool is finite.
         while(true)
         {
            // The slave is excluded so that growth never passes through it.
            var newParents = childLinks.Concat( slaveHardChildsWithoutFirstChild ).Except( link.SlaveWork ).Except( ringSoftSlaveParents ).Where( x => x.Get().Parent().Flat().Links().Any( y => ringSoftSlaveParents.Contains( y.MasterWork ) ) ).ToArray();
            if(newParents.Length == 0)
               break;
            ringSoftSlaveParents.AddRange( newParents );
         }

         // The slave is added only after the loop so that links ending at it can still be
         // selected.
         ringSoftSlaveParents.Add( link.SlaveWork );

         return ringSoftSlaveParents.SelectMany( x => x.Get().Flat().Links() ).Where( x => ringSoftSlaveParents.Contains( x.SlaveWork ) && ringSoftSlaveParents.Contains( x.MasterWork ) ).Distinct().Except( link ).ToArray();
      }

      internal static void GetHardGroupsForLinkSlaves( Work masterWork, Work slaveWork, out Work[] masters, out Work[] slaves )
      {
         // Each Except keeps the expansion from crossing back to the other end, so the two groups
         // are computed as if the link did not exist.
         slaves = slaveWork.FlattenManyUnique( x => x.Get().Flat().Hard().LinkedWorks().Except( masterWork ), x => x.Guid ).ToArray();
         masters = masterWork.FlattenManyUnique( x => x.Get().Flat().Hard().LinkedWorks().Except( slaveWork ), x => x.Guid ).ToArray();
      }

      /// <summary>
      /// Throws on the first failed check; passing checkRu as false skips the resource capacity
      /// check.
      /// </summary>
      internal static void ValidatePlacedWorks( HashSet<Work> works, bool checkRu = true )
      {
         ValidateLinksForPlacedWorks( works );
         ValidateStartCalendarsForPlacedWorks( works );
         if(checkRu)
            ValidateResourceUsagesForPlacedWorks( works );
      }

      private static void ValidateResourceUsagesForPlacedWorks( HashSet<Work> works )
      {
         // Builds one interval set for each distinct resource used by any of the works.
         var resourcesUsageIntervals = works.SelectMany( x => x.ResourceUsages ).Select( x => x.Resource )
                                            .Distinct()
                                            .ToDictionary( x => x, x => new ResourceUsageIntervalSet( x ) );

         works.Iter( x =>
         {
            // Every usage adds its intervals to its resource's set; the Usage values in each set
            // are then compared with that resource's MaxUsage.
            x.ResourceUsages.Iter( y => resourcesUsageIntervals[y.Resource].AddRange( ResourceUsageInterval.CreateFromResourceUsage( y ).ToArray() ) );
         } );

         // As with the model check, only usage strictly above MaxUsage fails.
         if(resourcesUsageIntervals.Any( x => x.Value.Any( y => y.Usage > x.Key.MaxUsage ) ))
            throw new Exception();
      }

      private static void ValidateStartCalendarsForPlacedWorks( HashSet<Work> works )
      {
         foreach(var work in works)
         {
            // Searches for a working interval after and before the start time; either result may
            // be null.
            var sd = work.StartCalendar.FindWorkInterval( work.StartTime, TimeSpan.MaxValue, Calendar.SearchDirection.After, true );
            var ed = work.StartCalendar.FindWorkInterval( work.StartTime, TimeSpan.MaxValue, Calendar.SearchDirection.Before, true );

            var intervals = new[] {sd, ed}.SkipNulls().ToArray();
            // With no working interval in either direction, the start cannot be on the calendar.
            if(intervals.Length == 0)
               throw new Exception();

            if(!intervals.Any( x => x.Contains( work.StartTime, true ) ))
               throw new Exception();
         }
      }

      private static void ValidateLinksForPlacedWorks( HashSet<Work> works )
      {
         // Only links whose works all belong to the placed set are checked.
         var allMyWorks = works.SelectMany( x => x.Get().Flat().Links() ).Where( x => x.All( works.Contains ) ).ToArray();
         foreach(var link in allMyWorks)
         {
            DateTime endTime;
            // Start-to-start links measure from the master's start and end-to-start links from its
            // end; any other link type throws.
            switch(link.LinkType)
            {
               case WorkLinkType.StartToStart:
                  endTime = link.MasterWork.StartTime;
                  break;
               case WorkLinkType.EndToStart:
                  endTime = link.MasterWork.EndTime;
                  break;
               default:
                  throw new ArgumentOutOfRangeException();
            }
            // Without a delay, the slave may start at or after the reference time. With a delay,
            // it must start exactly at the reference time plus the delay: if the master ends at
            // 10:00 and the delay is 2h, a 12:00 start passes and a 12:30 start throws.
            if(link.Delay.IsNull())
            {
               if(link.SlaveWork.StartTime < endTime)
                  throw new Exception();
            }
            else
            {
               if(endTime + link.Delay.Value != link.SlaveWork.StartTime)
                  throw new Exception();
            }
         }
      }
   }
}
