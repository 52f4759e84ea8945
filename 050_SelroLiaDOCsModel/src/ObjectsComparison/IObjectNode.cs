/*
 * Node for one reference object in an object comparison tree, carrying the object and its version.
 * It holds parameter groups, each with parameter nodes, and relations, each holding further object
 * nodes, so a comparison can walk from object to relation to object. Parameter values are read by
 * path, relation objects by rule GUID or by path, and HasParameterGroup and HasRelation test by
 * unique id.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.ObjectsComparison
{
    /// <summary>
    /// Интрефейс для объекта, используемый при сравнении объектов.
    /// </summary>
    public interface IObjectNode : IObjectsComparisonNode, IEquatable<IObjectNode>
    {
        ReferenceObject ReferenceObject { get; }
        int Version { get; }
        void AddParameterGroup(IParameterGroupNode node);
        ObjectValue GetParameterValue(string parameterPath);
        IEnumerable<IObjectNode> GetRelationObjects(Guid ruleRelationGuid);
        IEnumerable<IObjectNode> GetRelationObjects(string path);
        IEnumerable<IParameterGroupNode> GetParameterGroups();
        IEnumerable<IRelationNode> GetRelations();
        void AddRelation(IRelationNode relation);
        /// <summary>
        /// Adds an object node under the given relation of this node.
        /// </summary>
        void AddRelationObject(IRelationNode relationNode, IObjectNode node);

        bool HasParameterGroup(string parameterGroupUniqueId);
        bool HasRelation(string relationUniqueId);
    }
}
