/*
 * Derives a receiver's capability level and capability bit masks from the port and status bits
 * exposed by a ReceiverDataView. GetMode picks a level from the activity level and the Wi-Fi bit.
 * ApplyCapabilities feeds that level back in to decide which extra frequency-band bits go into a
 * ReceiverCapabilities object. GetPortFlags builds a flag mask from the same port bits but keys
 * its tiers on ActivityLevel directly. Every method logs and swallows exceptions, so callers get
 * whatever was computed before a failure.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using Brimeto.GalneNix.GNSS.System.Core;
using Brimeto.GalneNix.GNSS.System.GNSS;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Brimeto.GalneNix.Core;

internal sealed class CapabilityCalculator
{
    public enum CapabilityLevel
    {
        None=0,
        Basic=1,
        Enhanced=2,
        Full=3
    }

    [Flags]
    public enum CapabilityFlags
    {
        None=0,
        Flag1=1,
        Flag2=2,
        Flag3=4,
        Flag4=8,
        Flag5=16,
        Flag6=32,
        Flag7=64,
        Flag8=128,
        Flag9=256,
        Flag10=512,
        Flag11=1024,
        Flag12=2048,
        Flag13=4096,
        Flag14=8192,
        Flag15=16384,
        Flag16=32768,
        Flag17=65536,
        Flag18=131072,
        Flag19=262144,
        Flag20=524288
    }

    /// <summary>
    /// The level starts at one table entry outside the try, so that fallback is returned if the
    /// first lookup inside it throws. After that the checks run in order and a later match
    /// overrides an earlier one, so the Wi-Fi bit wins over the activity-level match when both
    /// hold.
    /// </summary>
    public static CapabilityLevel GetMode(ReceiverDataView data)
	{
		CapabilityLevel level = (CapabilityLevel)ConstantTable.Get(1);
		try
		{
			level = (CapabilityLevel)ConstantTable.Get(0);
			if (data.ActivityLevel == ConstantTable.Get(5))
			{
				level = (CapabilityLevel)ConstantTable.Get(5);
			}
			if (data.HasWifi)
			{
				level = (CapabilityLevel)ConstantTable.Get(6);
			}
		}
		catch (Exception ex)
		{
			Log.Instance<CapabilityCalculator>().Error(ex.Message, ex);
		}
		return level;
	}

	/// <summary>
	/// Mutates capabilities in place: both masks are reset, port bits are ORed in, then two level
	/// tiers add more band bits, and the second tier applies only above a separate threshold. An
	/// exception part way through leaves the object partly filled and is only logged.
	/// </summary>
	public static void ApplyCapabilities(ReceiverDataView data, ReceiverCapabilities capabilities)
	{
		try
		{
			CapabilityLevel level = GetMode(data);
			capabilities.SupportedGNSS = (uint)ConstantTable.Get(0);
			capabilities.SupportedFrequencyBands = (uint)ConstantTable.Get(0);
			if (data.HasUsbPort)
			{
				capabilities.SupportedGNSS |= (uint)ConstantTable.Get(5);
			}
			if (data.HasGnssPort)
			{
				capabilities.SupportedGNSS |= (uint)ConstantTable.Get(7);
				// This is plain assignment, not OR, so it replaces the band mask. At this point
				// the mask holds only the reset value, because the USB step touches only
				// SupportedGNSS. Moving this below the network or cellular steps would erase their
				// band bits.
				capabilities.SupportedFrequencyBands = (uint)ConstantTable.Get(11);
			}
			if (data.HasNetworkPort)
			{
				capabilities.SupportedGNSS |= (uint)ConstantTable.Get(11);
				capabilities.SupportedFrequencyBands |= (uint)ConstantTable.Get(64);
			}
			if (data.HasCellular)
			{
				capabilities.SupportedGNSS |= (uint)ConstantTable.Get(18);
				capabilities.SupportedFrequencyBands |= (uint)ConstantTable.Get(609);
			}
			if (data.HasIapPort)
			{
				capabilities.SupportedGNSS |= (uint)ConstantTable.Get(34);
			}
			if ((int)level > ConstantTable.Get(0))
			{
				capabilities.SupportedFrequencyBands |= (uint)ConstantTable.Get(5);
				if (data.HasGnssPort)
				{
					capabilities.SupportedFrequencyBands |= (uint)ConstantTable.Get(49);
				}
				if (data.HasNetworkPort)
				{
					capabilities.SupportedFrequencyBands |= (uint)ConstantTable.Get(256);
				}
				if (data.HasCellular)
				{
					capabilities.SupportedFrequencyBands |= (uint)ConstantTable.Get(605);
				}
			}
			// The second tier has its own threshold entry, so a level can pass the first tier
			// without reaching this one.
			if ((int)level > ConstantTable.Get(5))
			{
				capabilities.SupportedFrequencyBands |= (uint)ConstantTable.Get(7);
				if (data.HasCellular)
				{
					capabilities.SupportedFrequencyBands |= (uint)ConstantTable.Get(606);
				}
			}
		}
		catch (Exception ex)
		{
			Log.Instance<CapabilityCalculator>().Error(ex.Message, ex);
		}
	}

	/// <summary>
	/// Follows the same tiered pattern as ApplyCapabilities but reads the raw ActivityLevel instead
	/// of GetMode, and the network port adds nothing in the top tier. Values are ORed as ints
	/// because the table returns ints, then cast back to the flags enum.
	/// </summary>
	public static CapabilityFlags GetPortFlags(ReceiverDataView data)
	{
		CapabilityFlags result = (CapabilityFlags)ConstantTable.Get(1);
		try
		{
			result = (CapabilityFlags)((int)result | ConstantTable.Get(0));
			if (data.HasIapPort)
			{
				result = (CapabilityFlags)((int)result | ConstantTable.Get(448));
			}
			if (data.HasGnssPort)
			{
				result = (CapabilityFlags)((int)result | ConstantTable.Get(610));
			}
			if (data.HasNetworkPort)
			{
				result = (CapabilityFlags)((int)result | ConstantTable.Get(603));
			}
			if (data.HasCellular)
			{
				result = (CapabilityFlags)((int)result | ConstantTable.Get(611));
			}
			if (data.ActivityLevel > ConstantTable.Get(0))
			{
				result = (CapabilityFlags)((int)result | ConstantTable.Get(9));
				if (data.HasIapPort)
				{
					result = (CapabilityFlags)((int)result | ConstantTable.Get(505));
				}
				if (data.HasGnssPort)
				{
					result = (CapabilityFlags)((int)result | ConstantTable.Get(612));
				}
				if (data.HasNetworkPort)
				{
					result = (CapabilityFlags)((int)result | ConstantTable.Get(613));
				}
				if (data.HasCellular)
				{
					result = (CapabilityFlags)((int)result | ConstantTable.Get(602));
				}
			}
			if (data.ActivityLevel > ConstantTable.Get(5))
			{
				result = (CapabilityFlags)((int)result | ConstantTable.Get(57));
				if (data.HasIapPort)
				{
					result = (CapabilityFlags)((int)result | ConstantTable.Get(609));
				}
				if (data.HasGnssPort)
				{
					result = (CapabilityFlags)((int)result | ConstantTable.Get(614));
				}
				if (data.HasCellular)
				{
					result = (CapabilityFlags)((int)result | ConstantTable.Get(615));
				}
			}
		}
		catch (Exception ex)
		{
			Log.Instance<CapabilityCalculator>().Error(ex.Message, ex);
		}
		return result;
	}
}
