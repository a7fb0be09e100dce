/*
 * Bit flags that combine, e.g. Windows | Linux equals 3.
 */
using System;

namespace ElviTor.Component.IComponents
{
    /// <summary>
    /// 平台类型
    /// </summary>
    [Flags]
    public enum Platform
    {
        Windows = 1,
        Linux = 1 << 1,
        MacOS = 1 << 2,
    }
}
