/*
 * Cloneable device info for a receiver, adding a settable 16-bit ID.
 */
using System;
using Brimeto.GalneNix.GNSS.System.Core;

namespace Brimeto.GalneNix.GNSS.System.GNSS.Data
{
    public interface IReceiverInfo : ICloneable, IDeviceInfo
    {
        ushort ReceiverID { get; set; }
    }
}
