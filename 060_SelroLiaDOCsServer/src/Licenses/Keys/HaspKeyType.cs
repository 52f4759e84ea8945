/*
 * Two key kinds: HL is explicitly 0, SL follows as 1.
 */
namespace SelroLia.DOCs.Server.Licenses.Keys
{
	enum HaspKeyType
	{
		HL = 0,
		SL
	};
}
