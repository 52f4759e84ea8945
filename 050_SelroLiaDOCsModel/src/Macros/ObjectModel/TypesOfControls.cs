/*
 * Wraps a mask type for macros in two classes built on MaskTypeAccessor: one tagged with an
 * English name and one with a Russian name that carries the TypeOfMask key.
 */
using System;
using SelroLia.DOCs.Model.Configuration.ControlSettings;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References.Files;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
    /// <summary>
    /// Тип маски.
    /// </summary>
    [TypeInfo(SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language.EN, "Mask Type")]
    public class TypeOfMask : MaskTypeAccessor
    {
        /// <summary>
        /// The private constructor leaves CreateInstance as the only way to build an instance.
        /// </summary>
        private TypeOfMask(MaskType maskType) : base(maskType) { }

        /// <summary>
        /// Called with no argument, the factory wraps MaskType.Simple.
        /// </summary>
        internal static TypeOfMask CreateInstance(MaskType maskType = MaskType.Simple) => new TypeOfMask(maskType);
    }

    /// <summary>
    /// Тип маски.
    /// </summary>
    [TypeInfo(SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language.RU, "Тип маски", Key = nameof(TypeOfMask))]
    public class ТипМаски : MaskTypeAccessor
    {
        private ТипМаски(MaskType maskType) : base(maskType) { }

        internal static ТипМаски CreateInstance(MaskType maskType = MaskType.Simple) => new ТипМаски(maskType);
    }
}
