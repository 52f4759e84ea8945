/*
 * Guards log operations that need administrator rights: it returns when the flag is true and
 * otherwise throws LogAccessDeniedException.
 */
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    public static class LogAccessValidator
    {
        public static void ValidateAdministratorAccess(bool isAdministrator)
        {
            if (!isAdministrator)
            {
                throw new LogAccessDeniedException(Messages.AdminRightsRequired);
            }
        }
    }
}
