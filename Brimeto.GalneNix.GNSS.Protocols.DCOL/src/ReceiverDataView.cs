/*
 * Gives named, read-only access to three parsed receiver frames: a core status block, a feature
 * block whose Field05 is an indexed set of bit words, and an extended block of 16-bit sizes and
 * rates. Each boolean property tests a mask against one word and is true only when every bit of
 * the mask is set. The numeric properties pass fields straight through. The main constructor pulls
 * the three blocks out of a frame dictionary by kind code, while each single-frame constructor
 * fills just one block.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using Brimeto.GalneNix.GNSS.System.Core;
using Brimeto.GalneNix.GNSS.System.GNSS;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;

internal sealed class ReceiverDataView
{
    public byte ProtocolVersion
    {
        get
        {
            return CoreBlock.Field39;
        }
    }

    public ushort FirmwareBuild
    {
        get
        {
            return CoreBlock.Field44;
        }
    }
    
    public byte ActivityLevel
    {
        get
        {
            return CoreBlock.Field07;
        }
    }

    /// <summary>
    /// Secure mode is read from the core block's Field40 rather than from the feature block, using
    /// the same all-bits-set mask test.
    /// </summary>
    public bool HasSecureMode
    {
        get
        {
            return (CoreBlock.Field40 & ConstantTable.Get(5)) == ConstantTable.Get(5);
        }
    }

    /// <summary>
    /// True only when Field17 equals one exact table value, and any other value counts as
    /// non-standard. The port builders use this to choose port capabilities, and LegacyPortBuilder
    /// uses it to decide whether to add a serial port.
    /// </summary>
    public bool IsStandardMode
    {
        get
        {
            return CoreBlock.Field17 == ConstantTable.Get(0);
        }
    } 
    
    public short ModelCode
    {
        get
        {
            return FeatureBlock.Field13;
        }
    }
    
    /// <summary>
    /// The RTK, Bluetooth, BLE and Wi-Fi flags all read one Field05 word. Serial, USB, GNSS,
    /// network and cellular read another word, and the IAP flag reads a third. Changing an index
    /// here therefore moves a flag to a different word.
    /// </summary>
    public bool SupportsRtk
    {
        get
        {
            return (FeatureBlock.Field05[ConstantTable.Get(1)] & ConstantTable.Get(128)) == ConstantTable.Get(128);
        }
    } 

    public bool HasBluetooth
    {
        get
        {
            return (FeatureBlock.Field05[ConstantTable.Get(1)] & ConstantTable.Get(602)) == ConstantTable.Get(602);
        }
    }

    public bool HasBluetoothLowEnergy
    {
        get
        {
            return ((FeatureBlock.Field05[ConstantTable.Get(1)] & ConstantTable.Get(603)) == ConstantTable.Get(603) ? 1 : 0) == ConstantTable.Get(1);
        }
    } 
    
    public bool HasWifi
    {
        get
        {
            return (FeatureBlock.Field05[ConstantTable.Get(1)] & ConstantTable.Get(604)) == ConstantTable.Get(604);
        }
    } 
    
    public bool HasSerialPorts
    {
        get
        {
            return (FeatureBlock.Field05[ConstantTable.Get(0)] & ConstantTable.Get(605)) == ConstantTable.Get(605);
        }
    } 
    
    public bool HasUsbPort
    {
        get
        {
            return ((FeatureBlock.Field05[ConstantTable.Get(0)] & ConstantTable.Get(606)) == ConstantTable.Get(606) ? 1 : 0) == ConstantTable.Get(1);
        }
    }

    public bool HasGnssPort
    {
        get
        {
            return (FeatureBlock.Field05[ConstantTable.Get(0)] & ConstantTable.Get(0)) == ConstantTable.Get(0);
        }
    }
    
    public bool HasNetworkPort
    {
        get
        {
            return (FeatureBlock.Field05[ConstantTable.Get(0)] & ConstantTable.Get(607)) == ConstantTable.Get(607);
        }
    }
    
    public bool HasCellular
    {
        get
        {
            return (FeatureBlock.Field05[ConstantTable.Get(0)] & ConstantTable.Get(608)) == ConstantTable.Get(608);
        }
    }
    
    public bool HasIapPort
    {
        get
        {
            return (FeatureBlock.Field05[ConstantTable.Get(5)] & ConstantTable.Get(7)) == ConstantTable.Get(7);
        }
    }
    
    public bool HasDualFrequency
    {
        get
        {
            // The dual-frequency and multi-constellation bits sit in FeatureBlock.Field12, a
            // single value rather than the indexed Field05.
            return (FeatureBlock.Field12 & ConstantTable.Get(11)) == ConstantTable.Get(11);
        }
    } 
    
    public bool HasMultiConstellation
    {
        get
        {
            return (FeatureBlock.Field12 & ConstantTable.Get(18)) == ConstantTable.Get(18);
        }
    }

    public ushort SerialBufferSize
    {
        get
        {
            return ExtendedBlock.Field15;
        }
    } 
    
    public ushort UsbBufferSize
    {
        get
        {
            return ExtendedBlock.Field05;
        }
    } 
    
    public ushort NetworkBufferSize
    {
        get
        {
            return ExtendedBlock.Field02;
        }
    } 
    
    public ushort LogCapacity
    {
        get
        {
            return ExtendedBlock.Field06;
        }
    } 
    
    public ushort TrackingChannels
    {
        get
        {
            return ExtendedBlock.Field04;
        }
    } 
    
    public ushort AntennaCount
    {
        get
        {
            return ExtendedBlock.Field07;
        }
    } 
    
    public ushort RawDataRate
    {
        get
        {
            return ExtendedBlock.Field03;
        }
    } 
    
    public ushort OutputRate
    {
        get
        {
            return ExtendedBlock.Field09;
        }
    } 
    
    public ushort BaseRate
    {
        get
        {
            return ExtendedBlock.Field10;
        }
    } 
    
    public ushort RoverRate
    {
        get
        {
            return ExtendedBlock.Field11;
        }
    } 
    
    public ushort HeadingRate
    {
        get
        {
            return ExtendedBlock.Field12;
        }
    } 
    
    public ushort CorrectionRate
    {
        get
        {
            return ExtendedBlock.Field13;
        }
    } 
    
    public ushort SbasChannels
    {
        get
        {
            return ExtendedBlock.Field14;
        }
    }

    /// <summary>
    /// Holds the dictionary the view was built from, and stays null when a single-frame constructor
    /// is used.
    /// </summary>
    public ReadOnlyDictionary<FrameParser2.FrameKindCode, FrameParser2.IParsedFrame> CapabilityMap
    {
        get;
        private set;
    } 
    
    public FrameParser2.ExtendedFrame CoreBlock
    {
        get;
        private set;
    } 
    
    public FrameParser2.CollectionFrame FeatureBlock
    {
        get;
        private set;
    } 
    
    public FrameParser2.IndexedFrame ExtendedBlock
    {
        get;
        private set;
    }

    /// <summary>
    /// Each block is looked up by its kind code and cast to its expected frame type. A missing key
    /// throws KeyNotFoundException and a frame of another type throws InvalidCastException, so the
    /// dictionary must hold all three kinds.
    /// </summary>
    public ReceiverDataView(ReadOnlyDictionary<FrameParser2.FrameKindCode, FrameParser2.IParsedFrame> frames)
	{
		CapabilityMap = frames;
		CoreBlock = (FrameParser2.ExtendedFrame)CapabilityMap[(FrameParser2.FrameKindCode)ConstantTable.Get(1)];
		FeatureBlock = (FrameParser2.CollectionFrame)CapabilityMap[(FrameParser2.FrameKindCode)ConstantTable.Get(91)];
		ExtendedBlock = (FrameParser2.IndexedFrame)CapabilityMap[(FrameParser2.FrameKindCode)ConstantTable.Get(92)];
	}

	/// <summary>
	/// Only CoreBlock is set here, so properties backed by FeatureBlock or ExtendedBlock meet a
	/// null block on a view built this way. The same holds, block for block, for the other two
	/// single-frame constructors.
	/// </summary>
	public ReceiverDataView(FrameParser2.ExtendedFrame frame)
	{
		CoreBlock = frame;
	}

	public ReceiverDataView(FrameParser2.CollectionFrame frame)
	{
		FeatureBlock = frame;
	}

	public ReceiverDataView(FrameParser2.IndexedFrame frame)
	{
		ExtendedBlock = frame;
	}
}
