/*
 * Wraps one class of the illustrations class tree. Classes narrows the owner to
 * IllustrationsTypes, and IsIllustrations is true when the class inherits the class keyed by
 * IllustrationsTypes.Keys.Illustrations.
 */
using System;
using System.Diagnostics.CodeAnalysis;


using SelroLia.DOCs.Model.Classes;

namespace SelroLia.Model.Technology.References.TechnologyElements.Illustrations
{
    public class IllustrationsType : ClassObject
    {
        internal IllustrationsType(IllustrationsTypes owner)
            : base(owner)
        {
        }

        public new IllustrationsTypes Classes
        {
            get
            {
                return (IllustrationsTypes)base.Classes;
            }
        }

        public Boolean IsIllustrations
        {
            get
            {
                return IsInherit(IllustrationsTypes.Keys.Illustrations);
            }
        }
    }
}
