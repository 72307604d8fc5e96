/*
 * Two abstract decorator bases mirror a wrapped GNSS engine supplied through Decorated.
 * RefreshCache copies the wrapped engine's current values into this object's own state.
 * SubscribeToEvents attaches this object's handlers to the wrapped engine's events, and
 * UnsubscribeFromEvents detaches them. The derived class adds the configuration, operation,
 * permission and connect-failure events that the shareable engine interface exposes, subscribing
 * after the base and unsubscribing before it. Every method returns without doing anything while
 * Decorated is null.
 */
using Brimeto.GalneNix.GNSS.Engine;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.GalneNix.GNSS.System.GNSS.ReceivedData.Epoch;
using Brimeto.GalneNix.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.GNSSDirect.Server
{
  /// <summary>
  /// Decorates <see cref="IGNSSEngineCore"/> and provides caching of all properties and subscribe/unsubscribe events
  /// such that users of <see cref="ShareableGNSSEngine"/> don't need to do these things.
  /// </summary>
  /// <typeparam name="TDecorated">Decorated type of <see cref="IGNSSEngineCore"/></typeparam>
  public abstract class ShareableGNSSEngineCoreCachingBase<TDecorated> : ShareableGNSSEngineBase
    where TDecorated : IGNSSEngineCore
  {
    /// <summary>
    /// Supplied by the concrete subclass and read afresh on each access; a null value turns every
    /// method here into a no-op.
    /// </summary>
    protected abstract TDecorated Decorated { get; }

    /// <summary>
    /// Takes a one-time snapshot of the wrapped engine's state; later changes there are not copied
    /// by this method until it is called again.
    /// </summary>
    protected void RefreshCache()
    {
      if (Decorated == null)
      {
        return;
      }

      // Unlike the other values, the receiver configuration is written to a backing field rather
      // than through a property.
      _receiverConfiguration = Decorated.ReceiverConfiguration;
      IsConnected = Decorated.IsConnected;
      ReceiverInfo = Decorated.ReceiverInfo;
      ReceiverCapabilities = Decorated.ReceiverCapabilities;
      HardwareStatus = Decorated.HardwareStatus;
      WeekTime = Decorated.WeekTime;
      TrackingState = Decorated.TrackingState;
      PositionSolution = Decorated.PositionSolution;
      RTCStatus = Decorated.RTCStatus;
      InternetStatus = Decorated.InternetStatus;
      OmniSTARStatus = Decorated.OmniSTARStatus;
      SBASStatus = Decorated.SBASStatus;
      ITRFEpochStatus = Decorated.ITRFEpochStatus;
      RTXSubscriptionStatus = Decorated.RTXSubscriptionStatus;
    }

    /// <summary>
    /// Each call adds another set of delegates, so calling this twice without unsubscribing in
    /// between makes every handler run twice per event.
    /// </summary>
    protected virtual void SubscribeToEvents()
    {
      if (Decorated == null)
      {
        return;
      }

      Decorated.Connected += OnConnected;
      Decorated.Disconnected += OnDisconnected;
      Decorated.HardwareStatusReceived += OnHardwareStatusReceived;
      Decorated.WeekTimeReceived += OnWeekTimeReceived;
      Decorated.TrackingStateReceived += OnTrackingStateReceived;
      Decorated.PositionSolutionReceived += OnPositionSolutionReceived;
      Decorated.RTCStatusReceived += OnRTCStatusReceived;
      Decorated.InternetStatusReceived += OnInternetStatusReceived;
      Decorated.OmniSTARStatusReceived += OnOmniSTARStatusReceived;
      Decorated.SBASStatusReceived += OnSBASStatusReceived;
      Decorated.ITRFEpochStatusReceived += OnITRFEpochStatusReceived;
      Decorated.RTXSubscriptionStatusReceived += OnRTXSubscriptionStatusReceived;
    }

    /// <summary>
    /// Detaches in the reverse order of subscription. This must run while Decorated still returns
    /// the instance that was subscribed to; otherwise the handlers stay attached to that instance,
    /// which keeps calling them and keeps this object reachable.
    /// </summary>
    protected virtual void UnsubscribeFromEvents()
    {
      if (Decorated == null)
      {
        return;
      }

      Decorated.RTXSubscriptionStatusReceived -= OnRTXSubscriptionStatusReceived;
      Decorated.ITRFEpochStatusReceived -= OnITRFEpochStatusReceived;
      Decorated.SBASStatusReceived -= OnSBASStatusReceived;
      Decorated.OmniSTARStatusReceived -= OnOmniSTARStatusReceived;
      Decorated.InternetStatusReceived -= OnInternetStatusReceived;
      Decorated.RTCStatusReceived -= OnRTCStatusReceived;
      Decorated.PositionSolutionReceived -= OnPositionSolutionReceived;
      Decorated.TrackingStateReceived -= OnTrackingStateReceived;
      Decorated.WeekTimeReceived -= OnWeekTimeReceived;
      Decorated.HardwareStatusReceived -= OnHardwareStatusReceived;
      Decorated.Disconnected -= OnDisconnected;
      Decorated.Connected -= OnConnected;
    }
  }

  /// <summary>
  /// Decorates <see cref="IShareableGNSSEngineCore"/> base class <see cref="ShareableGNSSEngineCoreCachingBase{TDecorated}"/>
  /// and provides caching of all properties and subscribe/unsubscrive events such that users of <see cref="ShareableGNSSEngine"/>
  /// don't need to do these things.
  /// </summary>
  public abstract class ShareableGNSSEngineCachingBase : ShareableGNSSEngineCoreCachingBase<IShareableGNSSEngineCore>
  {
    protected override void SubscribeToEvents()
    {
      base.SubscribeToEvents();
      // The base method's early return only ends the base call, so this override needs its own
      // null check before touching the extra events.
      if (Decorated == null)
      {
        return;
      }

      Decorated.ConfigurationChangeUserPermissionRequired += OnConfigurationChangeUserPermissionRequired;
      Decorated.OperationUserPermissionRequired += OnOperationUserPermissionRequired;
      Decorated.ConfigurationChanging += OnConfigurationChanging;
      Decorated.ConfigurationChanged += OnConfigurationChanged;
      Decorated.ConfigurationChangeDenied += OnConfigurationChangeDenied;
      Decorated.OperationOccurring += OnOperationOccurring;
      Decorated.OperationOccurred += OnOperationOccurred;
      Decorated.OperationRequestDenied += OnOperationRequestDenied;
      Decorated.ConnectFailed += OnConnectFailed;
    }

    protected override void UnsubscribeFromEvents()
    {
      if (Decorated == null)
      {
        return;
      }

      Decorated.OperationRequestDenied -= OnOperationRequestDenied;
      Decorated.OperationOccurred -= OnOperationOccurred;
      Decorated.OperationOccurring -= OnOperationOccurring;
      Decorated.ConfigurationChangeDenied -= OnConfigurationChangeDenied;
      Decorated.ConfigurationChanged -= OnConfigurationChanged;
      Decorated.ConfigurationChanging -= OnConfigurationChanging;
      Decorated.OperationUserPermissionRequired -= OnOperationUserPermissionRequired;
      Decorated.ConfigurationChangeUserPermissionRequired -= OnConfigurationChangeUserPermissionRequired;
      Decorated.ConnectFailed -= OnConnectFailed;
      // The base events are detached last, mirroring SubscribeToEvents, where they are attached
      // first.
      base.UnsubscribeFromEvents();
    }
  }
}
