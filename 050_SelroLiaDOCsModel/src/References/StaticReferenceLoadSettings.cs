/*
 * Bit flags for loading a static reference: None is 0, and the flags combine with the bitwise or.
 */
using System;

namespace SelroLia.DOCs.Model.References
{
    [Flags]
    public enum StaticReferenceLoadSettings : int
    {
        None = 0,
        ForbidFullLoading = 1 << 0,
        CheckVersion = 1 << 1
    }
}
