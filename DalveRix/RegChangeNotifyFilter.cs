/*
 * The values are distinct bits, so they combine with OR; for example, Key | Value equals 0x0005.
 */
using System;
using System.Windows.Forms;

namespace DalveRix
{
    [Flags]
    public enum RegChangeNotifyFilter
    {
        Key = 0x0001,
        Attribute = 0x0002,
        Value = 0x0004,
        Security = 0x0008,
    }
}
