/*
 * Reports an outcome with a success flag, a message and result strings. Message and Result default
 * to empty rather than null.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.FileConversionShared.WorkerModels
{
    public class WorkerResponse
    {
        public bool IsSuccess { get; set; }

        public string Message { get; set; } = string.Empty;
        
        public ICollection<string> Result { get; set; } = new List<string>();
    }
}
