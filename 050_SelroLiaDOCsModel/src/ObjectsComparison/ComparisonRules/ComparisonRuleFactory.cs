/*
 * Builds comparison rules from model metadata. For a parameter it returns a ParameterGroupRule
 * holding one ParameterRule, and the subclass of that ParameterRule is picked from the parameter's
 * type. For a link group or a one-to-many table it returns a relation rule. Keys and reference
 * paths are GUIDs in square brackets, such as "[guid]", and swapped relations get a "~" prefix.
 */
using SelroLia.DOCs.Model.Internal.Structure;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.ObjectsComparison.ComparisonRules
{
    public static class ComparisonRuleFactory
    {
        /// <summary>
        /// Normally the group rule is keyed by the parameter's group GUID. System parameters share
        /// the fixed key "SystemParameters", and extended parameters share "ExtendedParameters".
        /// The extended check runs second, so a parameter flagged as both ends with the extended
        /// key, name and icon.
        /// </summary>
        public static ComparisonRuleBase Create(ParameterInfo parameterInfo)
        {
            var key = $"[{parameterInfo.Group.Guid}]";
            var name = parameterInfo.Group.Name;
            var icon = parameterInfo.Group.TypeIcon;

            if (parameterInfo.IsSystem)
            {
                key = "SystemParameters";
                name = Strings.Texts.SystemColumnsGroup;
                icon = IconImage.Get("TableAux_small");
            }

            if (parameterInfo.IsExtended)
            {
                key = "ExtendedParameters";
                name = Strings.Texts.ExtendedParametersMenuCaption;
                icon = IconImage.Get("Table_Extended_small");
            }

            return CreateParameterGroup(key, name, parameterInfo, icon);
        }

        /// <summary>
        /// Only link groups and one-to-many tables are handled. Any other group throws
        /// NotSupportedException.
        /// </summary>
        public static ComparisonRuleBase Create(ParameterGroup parameterGroup)
        {
            var icon = parameterGroup.Icon;

            if (parameterGroup.IsLinkGroup || parameterGroup.IsTableOneToMany)
            {
                var linkType = parameterGroup.LinkType;

                // Groups that are not read-only get the icon for their link visibility and link
                // type. Read-only system groups get the system link icon.
                var GetIcon = new System.Func<IconImage>(() =>
                {
                    if (parameterGroup.SystemObjectType != SystemObjectType.ReadOnly)
                        return LinkExtensions.GetLinkTypeIcon(parameterGroup.LinkVisibility, linkType, true);

                    return LinkExtensions.GetSystemLinkTypeIcon(linkType);
                });

                // A one-to-many table that is not a link group keeps the group's own icon.
                var linkIcon = parameterGroup.IsLinkGroup ? GetIcon() : icon;

                var key = $"[{parameterGroup.Guid}]";
                // The "~" prefix keeps a swapped relation's key apart from the plain relation with
                // the same GUID. Swapped is tested before search-query links, so a swapped
                // search-query link becomes a SwappedRelationRule.
                if (parameterGroup.Swapped)
                {
                    key = $"~[{parameterGroup.Guid}]";

                    return new SwappedRelationRule
                    {
                        Icon = linkIcon,
                        Guid = parameterGroup.Guid,
                        Key = key,
                        ReferencePath = key,
                        Name = parameterGroup.Name
                    };
                }

                if (parameterGroup.IsSearchQueryLink)
                {
                    return new ConditionRelationRule
                    {
                        Icon = linkIcon,
                        Guid = parameterGroup.Guid,
                        Key = key,
                        ReferencePath = key,
                        Name = parameterGroup.Name
                    };
                }

                return new RelationRule
                {
                    Icon = linkIcon,
                    Guid = parameterGroup.Guid,
                    Key = key,
                    ReferencePath = key,
                    Name = parameterGroup.Name
                };
            }

            throw new System.NotSupportedException();
        }

        /// <summary>
        /// The group rule always takes the GUID of the parameter's group, even when its key is one
        /// of the fixed system or extended keys.
        /// </summary>
        private static ComparisonRuleBase CreateParameterGroup(string key, string name, ParameterInfo parameterInfo, IconImage iconImage)
        {
            var rule = new ParameterGroupRule
            {
                Name = name,
                Key = key,
                Guid = parameterInfo.Group.Guid,
                Icon = iconImage
            };

            ParameterRule param;
            // Real and float types share FloatingPointParameterRule. A type matched by none of
            // these checks falls back to a plain ParameterRule.
            if (parameterInfo.Type is IntegerParameterType)
            {
                param = new IntegerParameterRule();
            }
            else if (parameterInfo.Type is RealParameterType || parameterInfo.Type is FloatParameterType)
            {
                param = new FloatingPointParameterRule();
            }
            else if (parameterInfo.Type is DateTimeParameterType)
            {
                param = new DateTimeParameterRule();
            }
            else if (parameterInfo.Type is TimeParameterType)
            {
                param = new TimeParameterRule();
            }
            else if (parameterInfo.Type is DateParameterType)
            {
                param = new DateParameterRule();
            }
            else if (parameterInfo.Type is HtmlParameterType)
            {
                param = new HtmlParameterRule();
            }
            else if (parameterInfo.Type is RtfParameterType)
            {
                param = new RtfParameterRule();
            }
            else
            {
                param = new ParameterRule();
            }

            param.Guid = parameterInfo.Guid;
            // The parameter rule's Key and ReferencePath are both "[parameter GUID]", so it can be
            // told apart from its group rule, which is keyed by the group GUID.
            param.Key = $"[{parameterInfo.Guid}]";
            param.ParameterInfo = parameterInfo;
            param.ReferencePath = param.Key;
            param.Name = parameterInfo.Name;
            param.Icon = parameterInfo.TypeIcon;

            // Add also sets param.Parent to the group rule.
            rule.Add(param);

            return rule;
        }
    }
}
