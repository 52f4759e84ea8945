using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

using SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Remarks;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    //  Запрос для объектов со справкой «Справка об объекте»:
    //  ZN LEFT JOIN PD ON (PD.REFERENCE_OBJECT = ZN.ID AND PD.PARENT = 0)
    //  LEFT JOIN PDL ON (PDL.ID = PD.ID)
    //  LEFT JOIN Z ON (Z.ID = PDL.COMPUTED_REMARK)

    internal static class BuildObjectRemarksJoin
    {
        public static void Build(SearchFieldParameterContext context, SearchFieldResult searchFieldResult, string remappedPrevAlias, AliasesMapper aliases)
        {
            SelectQueryBuilder query = context.Args.Query;
            var parameterGroupsGateway = context.Owner.GroupsGateway;

            // The three joins must be built in this order: each ON clause refers to the alias
            // returned by the step before it.
            string depAlias = BuildDependencyReferenceJoin(query, remappedPrevAlias, parameterGroupsGateway);

            string linkAlias = BuildLinkToRemarkJoin(query, remappedPrevAlias, parameterGroupsGateway, depAlias);

            // The remark alias is built from the remapped link alias, so the same object path and
            // group index always give the same alias and reuse an existing join.
            string remarkAlias = aliases.TryRemapAlias(linkAlias) + AliasBuilder.BuildForGroup(searchFieldResult.Group, context.CurrentGroupIndex);
            Join remarksJoin = BuildRemarksJoin(query, searchFieldResult.Group, remarkAlias, remappedPrevAlias, linkAlias);

            TryAddParameterValueIsNullTerm(context, remarkAlias);

            // Only the first join that changes the alias for this context records the previous
            // alias; later calls keep the alias already set.
            if (!context.AliasChanged)
            {
                context.PrevAlias = searchFieldResult.Alias;
                searchFieldResult.Alias = remarkAlias;
                context.AliasChanged = true;
            }

            context.OutAlias = remarksJoin.Alias;
        }

        //  Связь с таблицей самой справкой с учетом операции сравнения «равно» с пустым значением
        //  LEFT JOIN Z ON (Z.ID = PDL.COMPUTED_REMARK) WHERE ISNULL(Z.VALUE_REMARK, ' ') = ' '
        private static void TryAddParameterValueIsNullTerm(SearchFieldParameterContext context, string remarksJoinAlias)
        {
            // Terms that are not a plain search term get no null-or-empty rewrite.
            if (context.Term is not SearchTerm containsTerm) return;

            var reader = context.Owner;
            DatabaseGateway databaseGateway = reader.Database;

            //  NOTE: пустая строка в БД сохраняется в виде пробела
            string emptyStringValue = databaseGateway.ValuesManager.EmptyStringValue;

            // Only an equality test against a null or empty string is rewritten; any other
            // operation, operand or non-empty value leaves the filter as the search built it.
            if (containsTerm.Operation != OperationType.Equal ||
                containsTerm.Second is not ValueOperand valueOperand ||
                valueOperand.Value is not StringDynamicData stringValue || !string.IsNullOrEmpty(stringValue.Value))
            {
                return;
            }

            ParameterInfo parameterInfo = context.SearchFieldResult.ParameterInfo;
            // A search field reaching this point must carry parameter info.
            if (parameterInfo is null)
                throw new InvalidOperationException(nameof(parameterInfo));

            // The rewrite applies only when the parameter belongs to the group currently being
            // joined; other groups keep their ordinary filter.
            if (context.CurrentGroupId != parameterInfo.GroupId)
                return;

            ParameterTypeId parameterInfoType = parameterInfo.ParameterType;
            // Only string parameters are stored with the empty-string value, so other types skip
            // the rewrite.
            if (!ParameterTypeInfo.IsString(parameterInfoType))
                return;

            string parameterValueField = reader.Field(remarksJoinAlias, parameterInfo.FieldName);
            // Missing remark rows from the left joins yield null, so null is folded into the
            // stored empty-string value and compared with the same value; both a missing remark
            // and an empty one then match.
            string fieldExpression = databaseGateway.SystemFunctions.IsNull(parameterValueField, emptyStringValue);

            TermBlock termBlock = new TermBlock(context.Args.Query);
            termBlock.AddTerm(fieldExpression, databaseGateway.GetOperation(OperationType.Equal, parameterInfoType), emptyStringValue);
            context.AppendixTerms.Add(termBlock);

            //  NOTE: При включении параметра в запрос будет проверка значения параметра на «ЕСТЬ ИСТИНА»
            //  или «НЕ РАВНО» '', чтобы это исправить, подменяем проверку в запросе на нужное значение
            context.AvoidAddingFilterTermToSearchQuery = true;
        }

        //  Связь с таблицей зависимости с группой
        //  LEFT JOIN [PD] [PD.PARAMETER_813C4E5B.Логрефобъекта.REFERENCE_232e24c5] ON (
        //      [ZN.REFERENCE_232e24c5].[ID] = [PD.PARAMETER_813C4E5B.Логрефобъекта.REFERENCE_232e24c5].[REFERENCE_OBJECT]
        //      AND [PD.PARAMETER_813C4E5B.Логрефобъекта.REFERENCE_232e24c5].[PARENT] = 0)
        private static string BuildDependencyReferenceJoin(SelectQueryBuilder query, string remappedPrevAlias, ParameterGroupsGateway parameterGroupsGateway)
        {
            ParameterGroup depGroup = parameterGroupsGateway.GetParameterGroup(RemarkReferenceGuids.DependencyReference, parameters: true)
                ?? throw new InvalidOperationException(nameof(ParameterGroupsGateway.GetParameterGroup));

            // The dependency group is expected to contain the reference-object field; the
            // null-forgiving operator assumes it is always present.
            ParameterInfo referenceObjectParameter = depGroup.Parameters.Find(RemarkReferenceGuids.ReferenceObjectField)!;

            string depAlias = remappedPrevAlias + AliasBuilder.BuildForGroup(depGroup, query);
            // A join already present under this alias is reused, so repeated search fields over
            // the same object do not add duplicate joins.
            if (query.JoinsMapping.FindJoin(depAlias) == null)
            {
                // ON (ZNL.REFERENCE_OBJECT = ZN.ID AND ZNL.PARENT = 0)
                Join depJoin = query.AddJoin(depGroup, depAlias, JoinType.LeftOuter);

                depJoin.On.AddTerm(depAlias, referenceObjectParameter.FieldName, OperationType.Equal, remappedPrevAlias, SystemFields.ObjectId);
                // Only top-level dependency rows (parent 0) are linked, keeping one dependency row
                // per object.
                depJoin.On.AddTerm(depAlias, SystemFields.ParentId, OperationType.Equal, 0);

                // Чтобы не было ссылки на PD в запросе, если входит параметр из связанного объекта.
                query.TryAddJoinMapping(depJoin, depGroup, remappedPrevAlias);
            }
            return depAlias;
        }

        //  Связь с таблицей самой зависимости с группой
        //  LEFT JOIN [PDL] [PD.PARAMETER_813C4E5B.Логрефобъекта.REFERENCE_232e24c5.COMPUTED_REMARK_252c56bb.4] ON
        //  [PDL.PARAMETER_813C4E5B.Логрефобъекта.REFERENCE_232e24c5.COMPUTED_REMARK_252c56bb.4].[ID] = [PD.PARAMETER_813C4E5B.Логрефобъекта.REFERENCE_232e24c5].[ID]
        private static string BuildLinkToRemarkJoin(SelectQueryBuilder query, string remappedPrevAlias, ParameterGroupsGateway parameterGroupsGateway, string depAlias)
        {
            ParameterGroup linkGroup = parameterGroupsGateway.GetParameterGroup(RemarkReferenceGuids.LinkToRemark, parameters: true)
                ?? throw new InvalidOperationException(nameof(ParameterGroupsGateway.GetParameterGroup));

            string linkAlias = depAlias + AliasBuilder.BuildForGroup(linkGroup, query);
            // The link join is reused in the same way when another field has already added it.
            if (query.JoinsMapping.FindJoin(linkAlias) == null)
            {
                Join depJoin = query.AddJoin(linkGroup, linkAlias, JoinType.LeftOuter);

                depJoin.On.AddTerm(linkAlias, LinkSystemFields.ParentObjectId, OperationType.Equal, depAlias, SystemFields.Identifier);

                // Чтобы не было ссылки на PD в запросе, если входит параметр из связанного объекта.
                query.TryAddJoinMapping(depJoin, linkGroup, depAlias);
            }
            return linkAlias;
        }

        //  Связь на саму таблицу справки
        //  LEFT JOIN [Z] [PD.PARAMETER_813C4E5B.Логрефобъекта.REFERENCE_232e24c5.COMPUTED_REMARK_252c56bb.5R] ON
        //      [PD.PARAMETER_813C4E5B.Логрефобъекта.REFERENCE_232e24c5.COMPUTED_REMARK_252c56bb.5R].[ID] = [PD.PARAMETER_813C4E5B.Логрефобъекта.REFERENCE_232e24c5.COMPUTED_REMARK_252c56bb.4].[COMPUTED_REMARK]
        private static Join BuildRemarksJoin(SelectQueryBuilder query, ParameterGroup currentGroup, string remappedAlias, string remappedPrevAlias, string linkAlias)
        {
            // An existing join under the remark alias is returned as is, and no second ON clause
            // is added to it.
            MappingTableJoin? mappingTableJoin = query.JoinsMapping.FindJoin(remappedAlias);
            if (mappingTableJoin is not null)
                return mappingTableJoin.Join;

            Join join = query.AddJoin(currentGroup, remappedAlias, JoinType.LeftOuter);

            // The remark row is found through the computed-remark field of the link row, not
            // through the dependency row.
            join.On.AddTerm(remappedAlias, SystemFields.Identifier, OperationType.Equal, linkAlias, LinkSystemFields.ComputedRemark);

            query.TryAddJoinMapping(join, currentGroup, remappedPrevAlias);

            return join;
        }
    }
}
