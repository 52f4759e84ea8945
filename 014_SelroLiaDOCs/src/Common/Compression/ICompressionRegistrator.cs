/*
 * Yields compression managers to register, each reporting its algorithm through Algorithm.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.Common.Compression
{
    public interface ICompressionRegistrator
    {
        IEnumerable<ICompressionManager> GetManagers();
    }
}
