/*
 * Logging-side copy of an object attribute's metadata. It is taken from a ParameterInfo, and its
 * aliases are copied when the source is an ExtendedParameterInfo. Its id, name, type and default
 * value are fixed, while Guid and FieldName can be changed. StructureLogParameterAlias copies one
 * alias link with its keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Класс, описывающий пар-р, участвующий в журналировании событий по атрибутам объекта
    /// </summary>
    [DebuggerDisplay("StructureLogParameter::  Id: {Id}; Name: {Name}; Type: {ParameterType}; FieldName: {FieldName}")]
    internal sealed class StructureLogParameter
    {
        public int Id { get; }

        public Guid Guid { get; set; }

        public string Name { get; }

        public ParameterTypeId ParameterType { get; }

        public string ParameterDefaultValue { get; }

        /// <summary>
        /// Worked out on every read from ParameterType through ParameterTypeInfo; it is separate
        /// from the parameter's own ParameterDefaultValue.
        /// </summary>
        public string ParameterTypeDefaultValue => ParameterTypeInfo.GetDefaultValue(ParameterType);

        public string FieldName { get; set; }

        /// <summary>
        /// Stays null for a plain ParameterInfo; it is only filled for an ExtendedParameterInfo.
        /// </summary>
        public List<StructureLogParameterAlias> Aliases { get; }

        public StructureLogParameter(ParameterInfo parameter)
        {
            Id = parameter.Key.Id;
            Guid = parameter.Key.Guid;
            Name = parameter.Caption;
            ParameterType = parameter.ParameterType;
            ParameterDefaultValue = parameter.DefaultValue;
            FieldName = parameter.FieldName;

            // An extended parameter gets a list sized to its alias count, with one copied alias
            // per source alias in the same order; an empty alias set gives an empty list, not
            // null.
            if (parameter is ExtendedParameterInfo extendedParameter)
            {
                Aliases = new List<StructureLogParameterAlias>(extendedParameter.Aliases.Count);
                foreach (var alias in extendedParameter.Aliases)
                {
                    Aliases.Add(new StructureLogParameterAlias(alias));
                }
            }
        }
    }

    internal sealed class StructureLogParameterAlias
    {
        /// <summary>
        /// These defaults are always overwritten by the constructor, the only one the class has.
        /// </summary>
        public string Alias { get; set; } = string.Empty;

        public GuidKey Key { get; set; } = new GuidKey();

        public GuidKey ParameterKey { get; set; } = new GuidKey();

        public GuidKey GroupKey { get; set; } = new GuidKey();

        public GuidKey ClassKey { get; set; } = new GuidKey();

        public string Comment { get; set; } = string.Empty;

        internal StructureLogParameterAlias(ExtendedParameterReferenceLink alias)
        {
            Alias = alias.Alias;
            // Each key is rebuilt from its source Id and Guid rather than taking the source key
            // objects.
            Key = new GuidKey(alias.Key.Id, alias.Key.Guid);
            ParameterKey = new GuidKey(alias.ParameterKey.Id, alias.ParameterKey.Guid);
            GroupKey = new GuidKey(alias.GroupKey.Id, alias.GroupKey.Guid);
            ClassKey = new GuidKey(alias.ClassKey.Id, alias.ClassKey.Guid);
            Comment = alias.Comment;
        }
    }
}
