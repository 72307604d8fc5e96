using System.Windows;
using System.Threading;

namespace Brimeto.GNSSDirectUIInvoker
{
  public partial class OperationUserPermissionForm : UIInvokerWindowBase
  {
    public object WarningIcon
    {
      get { return Application.Current.FindResource( "icon_solid_warning" ); }
    }

    public string Prompt
    {
      get { return Vernacular.Catalog.GetString( "Do you wish to allow?" ); }
    }

    public string PositiveButtonText
    {
      get { return Vernacular.Catalog.GetString( "Allow" ); }
    }

    public string NegativeButtonText
    {
      get { return Vernacular.Catalog.GetString( "Deny" ); }
    }

    public string BackButtonText
    {
      get { return Vernacular.Catalog.GetString( "Deny" ); }
    }

    public string Heading
    {
      get { return Vernacular.Catalog.GetString( "Receiver Operation Requested" ); }
    }

    public string RequestMessage
    {
        get
        {
          // {0} is another client application's name, {1} is an operation, e.g. reset, {2} is the connected receiver
          string requestMessage = Vernacular.Catalog.GetString( "{0} has requested permission to {1} {2}.", "{0} is another client application's name, {1} is an operation, e.g. reset, {2} is the connected receiver" );
          // The argument order must match the placeholders: {0} application, {1} operation, {2}
          // receiver.
          return Vernacular.Catalog.Format( requestMessage, RequestingApplicationName, OperationType, ReceiverName ); }
    }

    public string RequestingApplicationName
    {
      get { return _requestInfo.RequestingAppName; }
    }

    public string ReceiverName
    {
      get { return _requestInfo.ReceiverName; }
    }

    public string AffectedApplicationsMessage { get; private set; }

    #region " pivate fields "

    private OperationRequestInfo _requestInfo;
    /// <summary>
    /// Fires once, 30 seconds after construction, because a period of -1 turns off repeats. It is
    /// disposed when the window closes.
    /// </summary>
    private Timer _userResponseTimer;

    private ReceiverOperationType ReceiverOperationType
    {
      get { return _requestInfo.ReceiverOperation; }
    }

    /// <summary>
    /// This phrase sits between the application and receiver names in RequestMessage. An operation
    /// not listed here yields an empty string.
    /// </summary>
    private string OperationType
    {
      get
      {
        string type = string.Empty;
        switch( ReceiverOperationType )
        {
          case ReceiverOperationType.InstallOption:
            type = Vernacular.Catalog.GetString( "apply an option key to" );
            break;

          case ReceiverOperationType.PowerDown:
            type = Vernacular.Catalog.GetString( "power down" );
            break;

          case ReceiverOperationType.Reset:
            type = Vernacular.Catalog.GetString( "reset" );
            break;

          // Ends with "from" so that the receiver name which follows completes the sentence.
          case ReceiverOperationType.NMEAOnConnectedPort:
            type = Vernacular.Catalog.GetString( "apply NMEA settings to the connected port. All applications will be disconnected from" );
            break;

          case ReceiverOperationType.NMEA:
            type = Vernacular.Catalog.GetString( "apply NMEA settings to" );
            break;
        }
        return type;
      }
    }

    /// <summary>
    /// Stays true until a button or the timeout gives an answer. OnClosing signals deny only while
    /// it is still true.
    /// </summary>
    private bool _awaitingAnswer = true;

    #endregion

    public OperationUserPermissionForm( OperationRequestInfo requestInfo )
    {
      _log.Info( "Creating Operation Permission Form" );
      // Assigned before InitializeComponent because the bindings use this window as their
      // DataContext and read properties that dereference _requestInfo.
      _requestInfo = requestInfo;
      InitializeComponent();

      _log.Info( "Request Details" );
      _log.InfoFormat( "Requesting Application: {0}", _requestInfo.RequestingAppName );
      _log.InfoFormat( "Receiver Name: {0}", _requestInfo.ReceiverName );

      this.Title = _requestInfo.RequestingAppName;

      //add an event handler to respond if the user clicks elsewhere or otherwise leave the window unanswered
      this.Deactivated += OnDeactivated;
      //also listen for the closing event
      this.Closing += OnClosing;
      // and create a timer
      _userResponseTimer = new Timer( OnUserResponseTimerExpired, null, 30000, -1 );
    }

    private void OnClosing( object sender, System.ComponentModel.CancelEventArgs e )
    {
      // Unhooked first so a deactivation during the close cannot signal deny after allow was set,
      // nor call Close again.
      this.Deactivated -= this.OnDeactivated;
      this.Closing -= this.OnClosing;

      // the answer is settled once the window closes, so the timeout must not fire afterwards
      if( _userResponseTimer != null )
        _userResponseTimer.Dispose();

      // if the user closed the window WITHOUT selecting allow or deny, send deny signal
      if( _awaitingAnswer )
        _requestInfo.DenyId.Set();
    }

    private void OnDeactivated( object sender, System.EventArgs e )
    {
      _requestInfo.DenyId.Set();
      this.Close();
    }

    private void AllowConfigurationChange( object sender, System.EventArgs e )
    {
      _log.DebugFormat( "Permission Granted" );
      // Cleared before Close so that OnClosing does not also signal deny.
      _awaitingAnswer = false;
      _requestInfo.AllowId.Set();
      this.Close();
    }

    private void DenyConfigurationChange( object sender, System.EventArgs e )
    {
      _log.DebugFormat( "Permission Denied" );
      _awaitingAnswer = false;
      _requestInfo.DenyId.Set();
      this.Close();
    }

    private void OnUserResponseTimerExpired( object stateInfo )
    {
      // Timer callbacks run on a thread-pool thread, so the deny and Close are marshalled to the
      // window's dispatcher thread.
      Dispatcher.Invoke( () =>
      {
        DenyConfigurationChange( null, null );
      });
    }

    /// <summary>
    /// On a naturally portrait device on the primary monitor the height is used as given. Otherwise
    /// it is capped at MaxSize, so MaxSize 600 and height 800 give 600.
    /// </summary>
    protected override void SetDialogHeight( double height )
    {
      if( Dialog != null )
      {
        if( DisplayDetails.IsDeviceNaturallyPortrait && RunningOnPrimaryMonitor )
        {
          _log.DebugFormat( "Setting dialog dimension size (PORTRAIT): {0}", height );
          Dialog.Height = height;
        }
        else if( MaxSize > height )
        {
          _log.DebugFormat( "Setting dialog dimension size: {0}", height );
          Dialog.Height = height;
        }
        else
        {
          _log.DebugFormat( "Setting dialog dimension size (MAX): {0}", MaxSize );
          Dialog.Height = MaxSize;
        }
      }
    }

    /// <summary>
    /// Same rule as SetDialogHeight, applied to the width.
    /// </summary>
    protected override void SetDialogWidth( double width )
    {
      if( Dialog != null )
      {
        if( DisplayDetails.IsDeviceNaturallyPortrait && RunningOnPrimaryMonitor )
        {
          _log.DebugFormat( "Setting dialog dimension size (PORTRAIT): {0}", width );
          Dialog.Width = width;
        }
        else if( MaxSize > width )
        {
          _log.DebugFormat( "Setting dialog dimension size: {0}", width );
          Dialog.Width = width;
        }
        else
        {
          _log.DebugFormat( "Setting dialog dimension size (MAX): {0}", MaxSize );
          Dialog.Width = MaxSize;
        }
      }
    }
  }
}
