/*
 * Exceptions that carry a Guid plus the object they concern: a work link, an array of resources,
 * or a work. No constructor passes a message to Exception, so Message is the framework default and
 * the details are available only through the typed properties.
 */
using System;

using SelroLia.DOCs.Model.Optimization.Model.Total;

namespace SelroLia.DOCs.Model.Optimization.Validation
{
    public class EngineException : Exception
    {
        public Guid Guid { get; }

        public EngineException(Guid guid)
        {
            Guid = guid;
        }
    }

    public class LinkEngineException : EngineException
    {
        public WorkLink WorkLink { get; }

        public LinkEngineException(WorkLink workLink, Guid guid)
            : base(guid)
        {
            WorkLink = workLink;
        }
    }

    public class ResourceUsageEngineException : EngineException
    {
        public Resource[] Resources { get; }

        public ResourceUsageEngineException(Resource[] resources, Guid guid)
            : base(guid)
        {
            Resources = resources;
        }
    }

    public class WorkStartEngineException : EngineException
    {
        public Work Work { get; }

        public WorkStartEngineException(Work work, Guid guid)
            : base(guid)
        {
            Work = work;
        }
    }
}
