/*
 * Collects the works, resource usages, resources and work links of a list of projects into flat
 * lists and two-way lookup maps. The constructor sets up the maps with their key selectors and
 * then calls Refresh, which rebuilds every list and map from Projects. Call Refresh again after
 * the projects change. Clone makes a deep copy of projects, resources, links and usages, joins the
 * copies to each other by Guid, and wraps them in a new TotalInfo. GetDebugGraph prints the work
 * dependency graph as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DataStructures;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers.TextTables;

namespace SelroLia.DOCs.Model.Optimization.Model.Total
{
    public sealed class TotalInfo
    {
        public readonly List<Project> Projects;
        public readonly List<WorkLink> WorkLinks = new List<WorkLink>();
        public readonly List<Resource> Resources = new List<Resource>();
        public readonly List<ResourceUsage> ResourceUsages = new List<ResourceUsage>();
        public readonly List<Work> AllWorks = new List<Work>();
        public readonly Dictionary<Guid, Work> GuidToWorkMap = new Dictionary<Guid, Work>();
        public readonly TwoDirectionLinkMap<Work, Work, WorkLink> WorkLinkMap;
        public readonly TwoDirectionLinkMap<Work, Resource, ResourceUsage> RuMap;
        public readonly TwoDirectionOneToManyMap<Project, Work> ProjectWorkMap;

        public TotalInfo(List<Project> projects)
        {
            Projects = projects;
            // Links are indexed by master and slave work, usages by work and resource, and works
            // by their owning project.
            WorkLinkMap = new TwoDirectionLinkMap<Work, Work, WorkLink>(x => x.MasterWork, x => x.SlaveWork);
            RuMap = new TwoDirectionLinkMap<Work, Resource, ResourceUsage>(x => x.Work, x => x.Resource);
            ProjectWorkMap = new TwoDirectionOneToManyMap<Project, Work>(x => x.Works);
            Refresh();
        }

        public void Refresh()
        {
            // Clearing first lets Refresh run repeatedly without duplicates; GuidToWorkMap.Add
            // throws if two works share a Guid.
            AllWorks.Clear();
            GuidToWorkMap.Clear();
            ResourceUsages.Clear();
            Resources.Clear();
            WorkLinks.Clear();
            WorkLinkMap.Clear();
            RuMap.Clear();
            ProjectWorkMap.Clear();

            AllWorks.AddRange(Projects.SelectMany(x => x.Works));
            AllWorks.ForEach(x => GuidToWorkMap.Add(x.Guid, x));
            ResourceUsages.AddRange(AllWorks.SelectMany(x => x.ResourceUsages));
            // Starting from the resources in use, Childs and Parents are followed, keyed by Guid.
            Resources.AddRange(ResourceUsages.Select(x => x.Resource).FlattenManyUnique(x => x.Childs.Concat(x.Parents), x => x.Guid));
            // A link reached from more than one work is kept once by Distinct.
            WorkLinks.AddRange(AllWorks.SelectMany(x => x.Childs.Concat(x.Parents)).Distinct());

            WorkLinks.ForEach(WorkLinkMap.Add);
            ResourceUsages.ForEach(x => RuMap.Add(x));
            Projects.ForEach(x => ProjectWorkMap.Add(x));
        }

        public TotalInfo Clone()
        {
            List<Project> projectsClone = Projects.Select(x => x.Clone()).ToList();
            // Resources are cloned first so that CopyLinksTo can point each copy's relations at
            // the other copies by Guid.
            Dictionary<Guid, Resource> resources = Resources.Select(x => x.Clone()).ToDictionary(x => x.Guid);
            Resources.ForEach(x => x.CopyLinksTo(resources));
            // Cloned works keyed by Guid let links and usages be pointed at the copies instead of
            // the originals.
            Dictionary<Guid, Work> worksMap = projectsClone.SelectMany(x => x.Works).ToDictionary(x => x.Guid);

            WorkLinks
                .Select(x => x.Clone(worksMap))
                .ToArray()
                .ForEach(x => x.AddToWorks());

            ResourceUsages
                .Select(x => x.Clone(worksMap, resources))
                .ToArray()
                .ForEach(x => x.Work.ResourceUsages.Add(x));

            return new TotalInfo(projectsClone);
        }

        public string GetDebugGraph()
        {
            // Edges run from each work along its child links to the slave work, labelled with link
            // type and min-max delay.
            return GraphToTextConversionHelper.GraphToText<Guid, Work>(
                x => x.Get().Child().Links().Select(y => (y.SlaveWork, GraphToTextConversionHelper.EdgeType.Forward, $"{y.LinkType} {y.MinDelay} - {y.MaxDelay}")),
                x => x.Name,
                x => x.Guid,
                AllWorks.ToArray());
        }
    }
}
