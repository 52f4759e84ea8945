/*
 * Event argument types for macro events: one carries a field name, a subclass adds the field's old
 * and new values, and another lets handlers stop a close. Each English property has an Info
 * attribute. Each also has a read-only Russian-named alias that returns the same value and whose
 * Info Key names the English property.
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	#region Value Changed event arguments

	[Serializable]
    public class FieldValueEventArgs : EventArgs
    {
        public FieldValueEventArgs( string name )
        {
            Name = name;
        }
        [Info(Language.EN)]
        public string Name { get; private set; }

        // russian alias:
        [Info(Language.RU, Key = "Name")]
        public string Наименование { get { return Name; } }
    }

    [Serializable]
    public class FieldValueChangedEventArgs : FieldValueEventArgs
    {
        public FieldValueChangedEventArgs( string name, object oldValue, object newValue ) : base( name )
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
        [Info(Language.EN, "Old Value")]
        public object OldValue { get; private set; }

        [Info(Language.EN, "New Value")]
        public object NewValue { get; private set; }

        // russian alias:
        [Info(Language.RU, "Старое значение", Key = "OldValue")]
        public object СтароеЗначение { get { return OldValue; } }

        [Info(Language.RU, "Новое значение", Key = "NewValue")]
        public object НовоеЗначение { get { return NewValue; } }
    }

    #endregion

    #region StateChanged

    [Serializable]
    public class ClosingEventArgs : EventArgs
    {
        public ClosingEventArgs()
        {
            // Closing goes ahead unless a handler sets Close to false. The Russian aliases have no
            // setters, so handlers can change these flags only through the English properties.
            Close = true;
        }

        [Info(Language.EN)]
        public bool Close { get; set; }

        [Info(Language.EN)]
        public bool OkButtonClicked { get; set; }

        // russian alias:
        [Info(Language.RU, Key = "Close")]
        public bool Закрыть { get { return Close; } }

        [Info(Language.RU, Key = "OkButtonClicked")]
        public bool НажатаКнопкаОк { get { return OkButtonClicked; } }
    }

    #endregion
}
