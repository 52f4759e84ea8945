/*
 * Renders an export settings tree as text, taking each node's children from Links and labelling
 * each node through the lambda below, which appends selected parameters, load direction, link
 * inclusion and a group Id to the node's ToString.
 */
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers.TextTables;
using SelroLia.DOCs.Model.DataExchange.Settings;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.DataExchange.Extensions
{
    public static class ExportSettingsExtensions
    {
        // Метод служит для отображения иерархии связей объекта в виде дерева
        public static string GetVisualization(this ExportObjectsSettings settings) =>
            TreeToTextConversionHelper<ExportSettings>.TreeToText(
                settings,
                s => s.Links,
                s =>
                {
                    string res = s.ToString();

                    if (s.HasParameters)
                    {
                        // Without a master group, explicitly chosen parameters cannot be resolved
                        // to names and are not shown.
                        if (s.MasterGroup != null)
                        {
                            // Parameters that the master group's one-to-one parameters do not find
                            // are dropped; if none remain, nothing is appended.
                            var list = s.Parameters
                                .Select(p => s.MasterGroup.OneToOneParameters.Find(p))
                                .Where(p => p != null)
                                .ToList();

                            if (list.Count > 0)
                                res += " " + string.Join(", ", list.Select(p => p.Name));
                        }
                    }
                    else if (s.IncludeAllParameters)
                        res += " AllParameters";

                    // None (the direct load) is the default direction and is omitted to keep lines short.
                    if (s.LoadDirection != ExportSettingsLoadDirection.None)
                        res += " " + s.LoadDirection.EnumToString();

                    // The AllLinks marker appears only when no links are listed explicitly.
                    if (!s.HasLinks && s.IncludeAllLinks)
                        res += " -> AllLinks";

                    // Link nodes show their link group's Id, other nodes their master group's.
                    var group = s is LinkExportSettings link ? link.LinkGroup : s.MasterGroup;
                    if (group != null)
                        res += $" [Id: {group.Id}]";

                    return res;
                },
                true,
                true);
    }
}
