/*
 * Reports a change to a named field, with its old and new values.
 */
namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	public delegate void FieldValueChangedEventHandler(string name, object oldValue, object newValue);
}
