/*
 * State of a conversion task in the queue, with explicit values from 0 to 4.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.ConversionTaskQueue
{
    public enum ConversionStatusType
    {
        InQueue = 0,        
        Processing = 1,    
        Completed = 2,
        Paused = 3,
        Error = 4
    }
}
