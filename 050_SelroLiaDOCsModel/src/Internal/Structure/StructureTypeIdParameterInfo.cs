/*
 * Declares the integer StructureTypeId system parameter, whose name and comment share one
 * localized caption. It restates the base default, so IsVisible is true.
 */
using System;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    internal class StructureTypeIdParameterInfo : SystemParameterInfo
    {
        public StructureTypeIdParameterInfo(ParameterGroup group) :
            base(group)
        {
        }

        /// <summary>
        /// A new Guid is created on every read, with the same value each time.
        /// </summary>
        public override Guid Guid =>
            new Guid("01607191-F573-4B18-91BD-5E83C8D98EC6");

        public override ParameterType Type =>
            ParameterType.Int;

        public override string Name =>
            Texts.StructureTypeIdParameterCaption;

        public override string Comment =>
            Texts.StructureTypeIdParameterCaption;

        public override SystemParameterType SystemType =>
            SystemParameterType.StructureTypeId;

        public override bool IsVisible =>
            true;
    }
}
