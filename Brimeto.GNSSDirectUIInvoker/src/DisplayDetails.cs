using System.Runtime.InteropServices;

namespace Brimeto.GNSSDirectUIInvoker
{
  /// <summary>
  /// Facts about the primary display.
  /// </summary>
  public static class DisplayDetails
  {
    private const int ENUM_CURRENT_SETTINGS = -1;
    private const int DMDO_90 = 1;
    private const int DMDO_270 = 3;

    [StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
    private struct DEVMODE
    {
      [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 32 )]
      public string dmDeviceName;
      public short dmSpecVersion;
      public short dmDriverVersion;
      public short dmSize;
      public short dmDriverExtra;
      public int dmFields;
      public int dmPositionX;
      public int dmPositionY;
      public int dmDisplayOrientation;
      public int dmDisplayFixedOutput;
      public short dmColor;
      public short dmDuplex;
      public short dmYResolution;
      public short dmTTOption;
      public short dmCollate;
      [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 32 )]
      public string dmFormName;
      public short dmLogPixels;
      public int dmBitsPerPel;
      public int dmPelsWidth;
      public int dmPelsHeight;
      public int dmDisplayFlags;
      public int dmDisplayFrequency;
      public int dmICMMethod;
      public int dmICMIntent;
      public int dmMediaType;
      public int dmDitherType;
      public int dmReserved1;
      public int dmReserved2;
      public int dmPanningWidth;
      public int dmPanningHeight;
    }

    [DllImport( "user32.dll", CharSet = CharSet.Unicode )]
    private static extern bool EnumDisplaySettings( string deviceName, int modeNum, ref DEVMODE devMode );

    /// <summary>
    /// True when the primary display is portrait in its unrotated orientation (as on a handheld or
    /// tablet), whichever way it is turned now.
    /// </summary>
    public static bool IsDeviceNaturallyPortrait
    {
      get
      {
        DEVMODE mode = new DEVMODE();
        mode.dmSize = (short)Marshal.SizeOf( typeof( DEVMODE ) );
        if( !EnumDisplaySettings( null, ENUM_CURRENT_SETTINGS, ref mode ) )
          return false;

        // The pixel sizes follow the current rotation; a quarter turn swaps them back.
        bool quarterTurned = mode.dmDisplayOrientation == DMDO_90 || mode.dmDisplayOrientation == DMDO_270;
        int naturalWidth = quarterTurned ? mode.dmPelsHeight : mode.dmPelsWidth;
        int naturalHeight = quarterTurned ? mode.dmPelsWidth : mode.dmPelsHeight;
        return naturalHeight > naturalWidth;
      }
    }
  }
}
