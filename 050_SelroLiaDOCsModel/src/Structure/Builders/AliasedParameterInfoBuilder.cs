/*
 * Builds aliased parameter definitions on top of the extended parameter builder by overriding its
 * hooks that create, copy and reset the underlying data. A new template holds an alias link keyed
 * by a fresh Guid and bound to the given group id. Copying runs the base copy first, then takes a
 * cloned alias link and the master attribute key from the source. Resetting replaces the master
 * attribute key with a default GuidKey.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Classes;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;

namespace SelroLia.DOCs.Model.Structure.Builders
{
    public class AliasedParameterInfoBuilder : ExtendedParameterInfoBuilder
    {
        public AliasedParameterInfoBuilder( ServerConnection connection, ParameterInfo parameterInfo )
            : base( connection, parameterInfo )
        {
            // Only this constructor validates its input; the group-based constructors accept
            // whatever the base builds.
            ParameterInfoValidator.ThrowIfNotAliasedParameter( parameterInfo );
        }

        public AliasedParameterInfoBuilder( ServerConnection connection, ParameterGroup group, ClassObject classOfGroup )
            : base( connection, group, classOfGroup, true )
        {}

        public AliasedParameterInfoBuilder( ServerConnection connection, ParameterGroup group, ParameterInfo sourceParameter )
            : base( connection, group, sourceParameter )
        {}

        /// <summary>
        /// The group id goes both into the alias link and onto the parameter itself. The link's
        /// other fields start as zero, empty Guid or empty strings.
        /// </summary>
        protected override Data.ParameterInfo CreateParameterInfoTemplate( int groupId )
        {
            return new AliasedParameterInfo( ParameterTypeId.ExtendedParameterReference )
            {
                Alias = SelroLia.DOCs.Data.ExtendedParameterReferenceLink.Create(
                    new GuidKey( Guid.NewGuid() ),
                    0,
                    groupId,
                    0,
                    Guid.Empty,
                    "",
                    "" ),
                GroupId = groupId
            };
        }

        public override void FixParameterState()
        {
            ( Data as AliasedParameterInfo ).FixParameterState();
        }

        public override void CopyFrom( ParameterInfo sourceParameter )
        {
            ParameterInfoValidator.ThrowIfNotAliasedParameter( sourceParameter );

            base.CopyFrom( sourceParameter );

            var aliasedBuilder = sourceParameter as SelroLia.DOCs.Model.Internal.Structure.AliasedParameterInfo;

            if ( Data is AliasedParameterInfo aliasedParameterInfo )
            {
                // The alias fields are copied only when the source is the internal aliased wrapper
                // and its Source holds aliased data. Otherwise just the base copy applies.
                if ( aliasedBuilder?.Source is AliasedParameterInfo source )
                {
                    aliasedParameterInfo.Alias = source.Alias.Clone() as SelroLia.DOCs.Data.ExtendedParameterReferenceLink;
                    aliasedParameterInfo.MasterAttributeKey = source.MasterAttributeKey;
                }
            }
        }

        protected override void ResetParameterInfo( Data.ParameterInfo parameterInfo, ParameterType type )
        {
            base.ResetParameterInfo( parameterInfo, type );

            if ( parameterInfo is AliasedParameterInfo aliasedParameterInfo )
            {
                aliasedParameterInfo.MasterAttributeKey = new GuidKey();
            }
        }

        /// <summary>
        /// Fixed to true for every aliased builder.
        /// </summary>
        public override Boolean IsVirtualParameterBuilder => true;
    }
}
