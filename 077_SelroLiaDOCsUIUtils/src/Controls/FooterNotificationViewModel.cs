/*
 * View model holding a footer notification's kind and text, with both setters routed through the
 * base class's SetPropertyValue so bound views can react to changes.
 */
using SelroLia.DOCs.IoC.Infrastructure.Enums.Dialogs;
using SelroLia.DOCs.UI.Utils.Helpers;

namespace SelroLia.DOCs.UI.Utils.Controls
{
    public class FooterNotificationViewModel : NotifyPropertyChangedBase
    {
        private DialogFooterNotificationType _type;
        private string _text;

        public DialogFooterNotificationType Type
        {
            get { return _type; }
            set { SetPropertyValue(ref _type, value); }
        }

        public string Text
        {
            get { return _text; }
            set { SetPropertyValue(ref _text, value); }
        }
    }
}
