/*
 * Shared timeout constants: Short is one minute, Default is five minutes, and Iteration is 10.
 */
using System;

namespace SelroLia.DOCs.RPC.Services
{
    public static class ServiceTimeouts
    {
        public const int Iteration = 10;

        public static readonly TimeSpan Short = TimeSpan.FromMinutes(1);
        public static readonly TimeSpan Default = TimeSpan.FromMinutes(5);
    }
}
