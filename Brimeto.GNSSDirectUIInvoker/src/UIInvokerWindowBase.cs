using System.Reflection;
using System.Windows;
using log4net;

namespace Brimeto.GNSSDirectUIInvoker
{
  /// <summary>
  /// The window the permission forms derive from. The window fits its content and opens centred;
  /// once loaded it hands the screen's work area to SetDialogHeight/SetDialogWidth, which a form
  /// overrides to size its dialog.
  /// </summary>
  public class UIInvokerWindowBase : Window
  {
    protected static readonly ILog _log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

    /// <summary>
    /// The largest height and width a dialog takes on a landscape or secondary monitor.
    /// </summary>
    protected double MaxSize
    {
      get { return 600; }
    }

    /// <summary>
    /// True while the centre of the window lies on the primary monitor, whose top left corner is
    /// the origin of the desktop.
    /// </summary>
    protected bool RunningOnPrimaryMonitor
    {
      get
      {
        double centreX = Left + ActualWidth / 2;
        double centreY = Top + ActualHeight / 2;
        return centreX >= 0 && centreX < SystemParameters.PrimaryScreenWidth
            && centreY >= 0 && centreY < SystemParameters.PrimaryScreenHeight;
      }
    }

    public UIInvokerWindowBase()
    {
      SizeToContent = SizeToContent.WidthAndHeight;
      WindowStartupLocation = WindowStartupLocation.CenterScreen;
      Loaded += OnLoaded;
    }

    private void OnLoaded( object sender, RoutedEventArgs e )
    {
      SetDialogHeight( SystemParameters.WorkArea.Height );
      SetDialogWidth( SystemParameters.WorkArea.Width );
    }

    protected virtual void SetDialogHeight( double height )
    {
    }

    protected virtual void SetDialogWidth( double width )
    {
    }
  }
}
