/*
 * Flag enum of a user's roles on a task; roles combine bitwise, e.g. Sender | Executor = 3.
 */
using System;

namespace SelroLia.DOCs.Data.Mail
{
    [Flags]
    public enum TaskUserType
    {
        None = 0,

        Sender = 1,

        Executor = 2,

        Controller = 4,
    }
}
