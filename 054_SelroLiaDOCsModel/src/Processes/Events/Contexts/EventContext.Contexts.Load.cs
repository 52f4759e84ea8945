namespace SelroLia.DOCs.Model.Processes.Events.Contexts
{
}
