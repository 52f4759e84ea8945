namespace SelroLia.DOCs.Model.DataExchange.Settings
{
}
