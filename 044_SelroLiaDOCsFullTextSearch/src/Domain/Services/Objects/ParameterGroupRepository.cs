/*
 * Resolves parameter groups through ParameterGroupsGateway, either for a class or by group id.
 * GetByClassId first asks a ClassesGateway for the class's group ids inside a DatabaseSession,
 * then loads those groups. GetById throws ParameterGroupNotFoundException, with a formatted
 * message, when the gateway returns null.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Objects
{
    using System;
    using System.Collections.Generic;
    using DatabaseObjects.Gateways;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.ServerResources.Strings;
    using SelroLia.DOCs.Database;

    public class ParameterGroupRepository : IParameterGroupRepository
    {
        private readonly ParameterGroupsGateway _parameterGroupsGateway;
        private readonly Lazy<ClassesGateway> _classesGateway;

        /// <summary>
        /// Unlike ObjectRepository, a null gateway is not rejected here.
        /// </summary>
        public ParameterGroupRepository(ParameterGroupsGateway parameterGroupsGateway)
        {
            _parameterGroupsGateway = parameterGroupsGateway;
            // The Lazy wrapper builds the ClassesGateway, over the same parameter groups gateway,
            // only when GetByClassId first needs it, and builds it once.
            _classesGateway = new Lazy<ClassesGateway>(
                () => new ClassesGateway(_parameterGroupsGateway));
        }

        public ICollection<ParameterGroup> GetByClassId(int classId)
        {
            var classGroupIds = GetClassGroups(classId);
            return _parameterGroupsGateway.GetParameterGroups(classGroupIds, true);
        }

        private ICollection<Guid> GetClassGroups(int classId)
        {
            // The session is disposed once the ids are returned, so the group load in GetByClassId
            // runs outside it.
            using (new DatabaseSession(_classesGateway.Value.Database))
            {
                return _classesGateway.Value.GetClassGroups(classId);
            }
        }

        public ParameterGroup GetById(int groupId)
        {
            // The id is used as given, so a negative id finds no group;
            // the error message shows the id as given.
            var actualGroupId = groupId;
            return _parameterGroupsGateway.GetParameterGroup(actualGroupId, true, true, true) ?? throw new ParameterGroupNotFoundException(string.Format(Texts.GroupNotFoundFormat, groupId));
        }
    }
}
