using System;
using System.Windows;
using System.Threading;

namespace Brimeto.GNSSDirectUIInvoker
{
  /// <summary>
  /// Asks the user to allow or deny a configuration change that another application requested,
  /// listing the applications the change affects. Answers through the request's AllowId or DenyId;
  /// closing, deactivating or leaving it unanswered for 30 seconds denies.
  /// </summary>
  public partial class ConfigurationUserPermissionForm : UIInvokerWindowBase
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

    public string Heading
    {
      get { return Vernacular.Catalog.GetString( "Receiver Configuration Change Requested" ); }
    }

    public string RequestMessage
    {
      get
      {
        string requestMessage = Vernacular.Catalog.GetString( "{0} has requested permission to change the configuration of {1}.", "{0} is another client application's name, {1} is the connected receiver" );
        return Vernacular.Catalog.Format( requestMessage, _requestInfo.RequestingAppName, _requestInfo.ReceiverName );
      }
    }

    public string AffectedApplicationsMessage { get; private set; }

    private ConfigurationRequestInfo _requestInfo;
    private Timer _userResponseTimer;
    private bool _awaitingAnswer = true;

    public ConfigurationUserPermissionForm( ConfigurationRequestInfo requestInfo )
    {
      _log.Info( "Creating Configuration Permission Form" );
      _requestInfo = requestInfo;
      AffectedApplicationsMessage = Vernacular.Catalog.GetString( "The following applications will be affected:" )
                                    + Environment.NewLine + String.Join( Environment.NewLine, _requestInfo.AffectedApplications );
      InitializeComponent();

      _log.Info( "Request Details" );
      _log.InfoFormat( "Requesting Application: {0}", _requestInfo.RequestingAppName );
      _log.InfoFormat( "Receiver Name: {0}", _requestInfo.ReceiverName );
      _log.InfoFormat( "Affected Applications: {0}", String.Join( ", ", _requestInfo.AffectedApplications ) );

      this.Title = _requestInfo.RequestingAppName;

      this.Deactivated += OnDeactivated;
      this.Closing += OnClosing;
      _userResponseTimer = new Timer( OnUserResponseTimerExpired, null, 30000, -1 );
    }

    private void OnClosing( object sender, System.ComponentModel.CancelEventArgs e )
    {
      this.Deactivated -= this.OnDeactivated;
      this.Closing -= this.OnClosing;

      if( _userResponseTimer != null )
        _userResponseTimer.Dispose();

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
      Dispatcher.Invoke( () =>
      {
        DenyConfigurationChange( null, null );
      });
    }
  }
}
