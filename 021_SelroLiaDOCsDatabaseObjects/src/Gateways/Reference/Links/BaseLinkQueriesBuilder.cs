/*
 * Base for builders of link queries. It captures the database, session, owning group, client view
 * id and encryption flag once at construction. GetIsLinkedReferencesSupportDesktop decides whether
 * desktop support applies, judged by the owning group or by the group at the other end of a link.
 * AddLinkDesktopTerms uses that answer to narrow a link query with terms on the link system
 * fields. It limits rows either to the current client view or to rows whose system fields are
 * zero. On one deletion path it first runs a probe query that throws when conflicting rows exist.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Links;

public abstract class BaseLinkQueriesBuilder
{
    protected BaseLinkQueriesBuilder(DatabaseGateway database, ClientSessionData session, ParameterGroup group, int clientViewId, bool encryptionSupported)
    {
        Database = database;
        Session = session;
        ClientViewId = clientViewId;
        EncryptionSupported = encryptionSupported;
        Group = group;
    }

    protected BaseLinkQueriesBuilder(ReferenceGateway gateway) : this(gateway.Database, gateway.Session, gateway.Group, gateway.ClientViewId, gateway.EncryptionSupported)
    {
    }

    /// <summary>
    /// A negative clientViewId, including the default -1, means the gateway's own view is used, and
    /// zero or more overrides it; for example 5 gives 5 and -1 gives gateway.ClientViewId. The
    /// owning group is the gateway's HierarchyGroup.
    /// </summary>
    protected BaseLinkQueriesBuilder(ComplexHierarchyReferenceGateway gateway, int clientViewId = -1) :
            this(gateway.Database, gateway.Session, gateway.HierarchyGroup, clientViewId >= 0 ? clientViewId : gateway.ClientViewId, gateway.EncryptionSupported)
    {
    }

    protected int ClientViewId { get; }
    protected DatabaseGateway Database { get; }
    protected bool EncryptionSupported { get; }
    protected ParameterGroup Group { get; }
    protected ClientSessionData Session { get; }

    /// <summary>
    /// With onlyOwnerGroup, only Group.SupportsDesktop counts and linkGroup is not validated.
    /// Otherwise linkGroup must be non-null, and linkedReference is assigned only when the other
    /// end's group is actually looked up.
    /// </summary>
    protected bool GetIsLinkedReferencesSupportDesktop(ParameterGroup linkGroup, out ParameterGroup linkedReference, bool onlyOwnerGroup = false, bool checkMainGroup = true)
    {
        linkedReference = null;

        if (onlyOwnerGroup)
            return Group.SupportsDesktop;

        ArgumentsValidator.ThrowIfParameterGroupIsNull(linkGroup);

        // Without checkMainGroup the linked group alone decides, and linkedReference is found.
        if (checkMainGroup && Group.SupportsDesktop)
            return true;

        if (linkGroup.LinkType == LinkType.AnyReference)
            return Group.SupportsDesktop; // для новых ссылок сейчас мы не проверяем, ограничена ли они

        ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway(Database, Session);

        // Loads the group at the opposite end of the link. For owner id 10 with master 10 and
        // slave 20 it loads 20, and when the owner is not the master it always loads the master
        // group.
        linkedReference = groupsGateway.GetParameterGroup(linkGroup.MasterGroupId == Group.Key.Id ? linkGroup.SlaveGroupId : linkGroup.MasterGroupId, true);

        // A group that is not found counts as not supporting desktop.
        return linkedReference?.SupportsDesktop == true;
    }

    /// <summary>
    /// Adds nothing when neither the owner group nor the linked group supports desktop. A
    /// supporting owner scopes the query to its client view, and a supporting linked group alone
    /// scopes it to rows whose system fields are zero, or, when not deleting, to pairs matched by a
    /// subquery.
    /// </summary>
    protected void AddLinkDesktopTerms(ParameterGroup editableLinkGroup, QueryBuilder query, IEnumerable<int> masterIds = null, IEnumerable<int> slaveIds = null,
            string editableLinkGroupAlias = null, bool addChangingSameValue = false, bool isDeleting = true, bool mergeMode = false)
    {
        FieldValuesCryptoQueryBuilder linkChangingFieldsQuery = null;
        // The AddedClientViewID value is also written into the changing query only when
        // addChangingSameValue is set and the parent query is a FieldValuesCryptoQueryBuilder.
        if (addChangingSameValue && query.ParentQuery is FieldValuesCryptoQueryBuilder fieldValuesCryptoQueryBuilder)
        {
            linkChangingFieldsQuery = fieldValuesCryptoQueryBuilder;
        }

        // This is true exactly when the owner group supports desktop; linkedReference stays null
        // after this call.
        bool isSystemLinkGroup = GetIsLinkedReferencesSupportDesktop(editableLinkGroup, out var linkedReference, onlyOwnerGroup: true);

        // The second call runs only when the owner does not support desktop, so its checkMainGroup
        // shortcut cannot fire and the answer comes from the any-reference rule or the other end's
        // group.
        bool isLinkedReferenceSupportsDesktop = isSystemLinkGroup || GetIsLinkedReferencesSupportDesktop(editableLinkGroup, out linkedReference);

        // A null alias is normalized to empty so that the term builders always get a string.
        string linkGroupAlias = string.IsNullOrEmpty(editableLinkGroupAlias) ? string.Empty : editableLinkGroupAlias;

        if (isLinkedReferenceSupportsDesktop)
        {
            if (isSystemLinkGroup)
            {
                // When the owner supports desktop, the link rows are restricted to those added in
                // the current client view.
                query.Where.AddBlock(LogicalOperatorType.And).AddTerm(linkGroupAlias, LinkSystemFields.AddedClientViewID, OperationType.Equal, ClientViewId);

                if (linkChangingFieldsQuery != null)
                {
                    linkChangingFieldsQuery.SetFieldValue(LinkSystemFields.AddedClientViewID, ClientViewId, null);
                }
            }
            else
            {
                // From here on only the linked group supports desktop.
                if (isDeleting)
                {
                    int thisGroupId = Group.Key.Id;
                    int masterGroupId = editableLinkGroup.GetMasterGroupId();
                    int slaveGroupId = editableLinkGroup.GetSlaveGroupId();

                    // isLinkTo covers a from-one link where the owner is master, and isLinkFrom a
                    // to-one link where the owner is slave; only in these one-sided cases is the
                    // probe run and is MasterClassId left unconstrained.
                    bool isLinkTo = editableLinkGroup.IsLinkFromOne && masterGroupId == thisGroupId;
                    bool isLinkFrom = editableLinkGroup.IsLinkToOne && slaveGroupId == thisGroupId;
                    if (isLinkTo || isLinkFrom)
                    {
                        // Outside merge mode, the rows on the other side are probed first. When
                        // the owner is slave, masterIds are matched on MasterID; when the owner is
                        // master, slaveIds are matched on SlaveID.
                        if (!mergeMode)
                        {
                            IEnumerable<int> relatedIds;
                            LinkSystemFields field;

                            if (!isLinkTo)
                            {
                                relatedIds = masterIds;
                                field = LinkSystemFields.MasterID;
                            }
                            else
                            {
                                relatedIds = slaveIds;
                                field = LinkSystemFields.SlaveID;
                            }

                            var checkEnableLinksQuery = SelectQueryBuilder.Create(editableLinkGroup, Database)
                                .WithNoLock().SetTop(1).AddValueField(1).WithOneOfTerm(field, relatedIds);

                            var linksTermBlock = checkEnableLinksQuery.Where.AddBlock(LogicalOperatorType.And);
                            linksTermBlock.AddTerm(LinkSystemFields.AddedClientViewID, OperationType.NotEqual, 0);
                            linksTermBlock.AddTerm(LinkSystemFields.DeletedChangelistID, OperationType.NotEqual, 0);

                            // The probe selects the constant 1 with TOP 1, so a result of 1 means
                            // at least one row has both a nonzero AddedClientViewID and a nonzero
                            // DeletedChangelistID, and the operation fails.
                            if (checkEnableLinksQuery.ExecuteInt(true) == 1) throw Fault.Build(FaultType.LinksSystemFieldsUsageError);
                        }

                        // The one-sided case requires zero AddedClientViewID, DeletedChangelistID
                        // and SlaveClassId; the general case at the else branch also requires a
                        // zero MasterClassId.
                        query.WithTerm(linkGroupAlias, LinkSystemFields.AddedClientViewID, OperationType.Equal, 0)
                            .WithTerm(linkGroupAlias, LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0)
                            .WithTerm(linkGroupAlias, LinkSystemFields.SlaveClassId, OperationType.Equal, 0);
                    }
                    else
                    {
                        query.WithTerm(linkGroupAlias, LinkSystemFields.AddedClientViewID, OperationType.Equal, 0)
                            .WithTerm(linkGroupAlias, LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0)
                            .WithTerm(linkGroupAlias, LinkSystemFields.MasterClassId, OperationType.Equal, 0)
                            .WithTerm(linkGroupAlias, LinkSystemFields.SlaveClassId, OperationType.Equal, 0);
                    }
                }
                else
                {
                    // When not deleting, the outer row is correlated to a subquery of the same
                    // link group under a derived alias on the same MasterID and SlaveID pair, and
                    // the subquery is attached through AddOneOfExistsTerm.
                    string systemLinkGroupAlias = AliasBuilder.BuildForSubQuery(editableLinkGroupAlias);

                    var checkOnlyClientViewLinksQuery = SelectQueryBuilder
                        .Create(editableLinkGroup, systemLinkGroupAlias, Database)
                        .AddValueField(1)
                        .WithTerm(linkGroupAlias, LinkSystemFields.MasterID, OperationType.Equal, systemLinkGroupAlias, LinkSystemFields.MasterID)
                        .WithTerm(linkGroupAlias, LinkSystemFields.SlaveID, OperationType.Equal, systemLinkGroupAlias, LinkSystemFields.SlaveID);

                    query.Where.AddOneOfExistsTerm(checkOnlyClientViewLinksQuery);
                }
            }
        }
    }
}
