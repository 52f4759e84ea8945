/*
 * Numbers credential targets from 1 to 10 explicitly; 0 has no member, yet it is the default value
 * of the type.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public enum CredentialTargetTypes
    {
        System = 1,
        ReferenceObjects = 2,
        ReferenceStructure = 3,
        SystemWindow = 4,
        WorkingPage = 5,
        Configuration = 6,
        EMail = 7,
        MailAndTasks = 8,
        BusinessProcesses = 9,
        Assignments = 10
    }
}
