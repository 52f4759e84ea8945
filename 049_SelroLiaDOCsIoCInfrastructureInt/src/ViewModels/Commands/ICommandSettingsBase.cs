/*
 * Stored command settings that keep alignment and display mode as integers instead of the
 * command's enum types, and the key gesture as a string with typed get and set methods.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

public interface ICommandSettingsBase
{
	string Caption { get; set; }
	string Description { get; set; }
	int Alignment { get; set; }
	int DisplayMode { get; set; }
	string KeyGestureString { get; set; }

	IKeyGesture GetKeyGesture();
	void SetKeyGesture(IKeyGesture keyGesture);
}
