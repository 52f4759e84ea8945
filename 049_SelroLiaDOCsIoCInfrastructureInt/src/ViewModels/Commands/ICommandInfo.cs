/*
 * Command descriptor with caption, description, icon and string identifier, checked against a
 * context and matched to commands.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

public interface ICommandInfo
{
	string Caption { get; set; }
	string Description { get; set; }
	object Icon { get; set; }
	string Identifier { get; }
	bool Validate(object context);
	bool IsEqualsToCommand(IBaseCommand command);
}
