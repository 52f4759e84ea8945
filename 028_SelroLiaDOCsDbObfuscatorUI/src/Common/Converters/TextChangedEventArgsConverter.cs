/*
 * Passes the sender of a TextChanged event as a TextBox, or null for any other sender, to
 * DevExpress event-to-command bindings.
 */
using System.Windows.Controls;
using DevExpress.Mvvm.UI;

namespace SelroLia.DOCs.DbObfuscatorUI.Common.Converters
{
    public class TextChangedEventArgsConverter : EventArgsConverterBase<TextChangedEventArgs> 
    {
        protected override object Convert(object sender, TextChangedEventArgs args) => sender as TextBox;
    }
}
