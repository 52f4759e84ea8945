/*
 * Publishes each MaskType value to macros as a static object, once as a TypeOfMask for
 * English-named scripts and once as a ТипМаски for Russian-named ones, with the Russian members
 * keyed to their English twins. Each property is initialized once with the type and then returns
 * that same instance on every read. GetRealValue hands back the plain MaskType.
 */
using System;
using SelroLia.DOCs.Model.Configuration.ControlSettings;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
    public class MaskTypeAccessor : MarshalByRefObject, IProxyValue
    {
        internal MaskType MaskType { get; }

        /// <summary>
        /// Protected, so a plain MaskTypeAccessor cannot be created by outside code; scripts reach
        /// mask types through the static properties.
        /// </summary>
        protected MaskTypeAccessor(MaskType maskType)
        {
            MaskType = maskType;
        }

        #region English Fields

        [Info(Language.EN)]
        public static TypeOfMask Simple { get; } = TypeOfMask.CreateInstance(MaskType.Simple);

        [Info(Language.EN)]
        public static TypeOfMask Numeric { get; } = TypeOfMask.CreateInstance(MaskType.Numeric);

        [Info(Language.EN)]
        public static TypeOfMask TimeSpan { get; } = TypeOfMask.CreateInstance(MaskType.TimeSpan);

        [Info(Language.EN)]
        public static TypeOfMask DateTime { get; } = TypeOfMask.CreateInstance(MaskType.DateTime);

        [Info(Language.EN)]
        public static TypeOfMask RegEx { get; } = TypeOfMask.CreateInstance(MaskType.RegEx);

        #endregion

        #region Russian Fields

        [Info(Language.RU, Key = "Simple")]
        public static ТипМаски Простая { get; } = ТипМаски.CreateInstance(MaskType.Simple);

        [Info(Language.RU, Key = "Numeric")]
        public static ТипМаски Числовая { get; } = ТипМаски.CreateInstance(MaskType.Numeric);

        [Info(Language.RU, Key = "TimeSpan")]
        public static ТипМаски ПромежутокВремени { get; } = ТипМаски.CreateInstance(MaskType.TimeSpan);

        [Info(Language.RU, Key = "DateTime")]
        public static ТипМаски ДатаИВремя { get; } = ТипМаски.CreateInstance(MaskType.DateTime);

        [Info(Language.RU, Key = "RegEx")]
        public static ТипМаски РегулярноеВыражение { get; } = ТипМаски.CreateInstance(MaskType.RegEx);

        #endregion

        /// <summary>
        /// Returns the enum-level MaskType that a wrapper carries, so callers that need the model
        /// value can skip the wrapper.
        /// </summary>
        public object GetRealValue()
        {
            return MaskType;
        }
    }
}
