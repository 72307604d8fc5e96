/*
 * Arbitrates receiver change requests between engine clients. A new request is queued, announced
 * through UserPermissionRequired, and then allowed or denied, expired by a one-shot timer, or
 * refused because another request is already queued or held. An allowed request becomes the held
 * request. ApplyChange and Changed are published with its target only after the requester and
 * every affected application have released the hold, either through ReleaseHold or by timeout.
 * Public methods and the timer callback share all state under _SyncRoot, and subclasses can filter
 * requests or react to clients joining or leaving a queued request.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Brimeto.GalneNix.Core;

namespace Brimeto.GNSSDirect.Server.Policies
{
	/// <summary>
	/// Holds at most one queued request (awaiting a user decision) and one held request (approved,
	/// waiting for holders to let go) at a time.
	/// </summary>
	internal class Policy<T> : IPolicy<T>, IDisposable
	{
		/// <summary>
		/// Two seconds: how long a queued request may wait before it is treated as expired, unless
		/// it has been presented to the user first.
		/// </summary>
		private static readonly TimeSpan WaitForHeldRequests = TimeSpan.FromSeconds(2.0);

		/// <summary>
		/// Delay before holders that have not released an approved request are released by the
		/// timer.
		/// </summary>
		private static readonly TimeSpan ProcessingDeadline = WaitForHeldRequests;

		private ReceiverChangeRequest<T> _QueuedRequest;

		private ReceiverChangeRequest<T> _HeldRequest;

		/// <summary>
		/// Set once the queued request has been handed to the user, which exempts it from the
		/// two-second expiry; cleared when the queued request is resolved.
		/// </summary>
		private bool _ExpiredRequestLogged;

		private Stopwatch _Stopwatch;

		private readonly object _SyncRoot;

		/// <summary>
		/// While true, ResolveRequest only logs: no events, no held request and no holders.
		/// </summary>
		private bool _Silent;

		/// <summary>
		/// Clients still holding the held request; the change is applied when this becomes empty.
		/// </summary>
		private Dictionary<IGNSSEngineClient, IGNSSEngineClient> _HoldingApplications;

		private System.Threading.Timer _HoldingApplicationsCheck;

		public event ProtectedEventHandler<ReceiverChangeRequest<T>> UserPermissionRequired;

		public event ProtectedEventHandler<ReceiverChangeRequest<T>, bool> Resolved;

		public event ProtectedEventHandler<ReceiverChangeRequest<T>> ChangeHeld;

		public event ProtectedEventHandler<T> ApplyChange;

		public event ProtectedEventHandler<ReceiverChangeRequest<T>> Changed;

		public Policy()
		{
			// Created disarmed; each arming is one-shot (period -1), and Change(-1, -1) disarms it
			// again.
			this._HoldingApplicationsCheck = new System.Threading.Timer(HoldingApplicationsCheckStatus, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
			this._SyncRoot = new object();
			this._Stopwatch = new Stopwatch();
			this._HoldingApplications = new Dictionary<IGNSSEngineClient, IGNSSEngineClient>();
		}

		public void ReleaseHold(ReceiverChangeRequest<T> heldRequest, IGNSSEngineClient client)
		{
			Log.Instance(this).TraceFormat(Resources.ReleasingHoldFormat, heldRequest, client);
			lock (this._SyncRoot)
			{
				// A release for any request other than the current held one is ignored with a
				// warning.
				if (this._HeldRequest != heldRequest)
				{
					Log.Instance(this).WarnFormat(Resources.InvalidReleaseRequest, heldRequest, client, this._HeldRequest);
					return;
				}
				if (this._HeldRequest == null)
				{
					Log.Instance(this).WarnFormat(Resources.NoHeldRequestToReleaseForClientFormat, client);
					return;
				}
				// Removing a client that is not holding leaves the count unchanged, so only the
				// last real holder triggers the change.
				this._HoldingApplications.Remove(client);
				if (this._HoldingApplications.Count > 0)
				{
					return;
				}
				// The timer is disarmed first so that it cannot release holders again once the
				// change has been applied.
				this._HoldingApplicationsCheck?.Change(-1, -1);
				this.ApplyChange.Publish(this._HeldRequest.Target);
				this.Changed.Publish(this._HeldRequest);
				this._HeldRequest = null;
			}
		}

		/// <summary>
		/// Returns the queued request only when its identifier matches; otherwise returns null and
		/// leaves the state unchanged.
		/// </summary>
		public ReceiverChangeRequest<T> GetRequestForUser(Guid request)
		{
			Log.Instance(this).TraceFormat(Resources.RequestForUser, request);
			lock (this._SyncRoot)
			{
				if (this._QueuedRequest == null)
				{
					return null;
				}
				if (this._QueuedRequest.Identifier != request)
				{
					return null;
				}
				// Marking the request as presented and stopping the timer lets the user take
				// longer than two seconds to decide.
				this._ExpiredRequestLogged = true;
				this._Stopwatch.Stop();
				this._HoldingApplicationsCheck?.Change(-1, -1);
				Log.Instance(this).DebugFormat(Resources.RequestPresentedToUser, this._Stopwatch.ElapsedMilliseconds, this._QueuedRequest.Requester);
				return this._QueuedRequest;
			}
		}

		/// <summary>
		/// Despite its name, this compares against the queued request, not the held one.
		/// </summary>
		protected bool IsHeldRequest(ReceiverChangeRequest<T> setRequest)
		{
			Log.Instance(this).Trace(Resources.CheckIsHeldRequest);
			return setRequest == this._QueuedRequest;
		}

		/// <summary>
		/// Shared by every resolution path; callers hold _SyncRoot. A request that is not the
		/// queued one, such as a refused newcomer, only gets logged and announced through Resolved.
		/// </summary>
		protected virtual void ResolveRequest(ReceiverChangeRequest<T> request, bool allow, string cause)
		{
			Log.Instance(this).Trace(Resources.ResolvingRequest);
			// Resolving the queued request frees the queue and resets the expiry bookkeeping so
			// the next request starts from zero.
			bool isHeld = this.IsHeldRequest(request);
			if (isHeld)
			{
				this._QueuedRequest = null;
				this._Stopwatch.Stop();
				this._Stopwatch.Reset();
				this._ExpiredRequestLogged = false;
			}
			Log.Instance(this).DebugFormat(Resources.ResolvingRequestFormat, isHeld ? "RESOLVED" : "RELEASED", request.Requester.AuthorizationInfo.AppName, allow ? "APPROVED" : "DENIED", cause);
			if (!this._Silent)
			{
				this.Resolved.Publish(request, allow);
				if (allow)
				{
					this._HeldRequest = request;
					foreach (KeyValuePair<IGNSSEngineClient, IGNSSEngineClient> affectedApplication in request.AffectedApplications)
					{
						this._HoldingApplications.Add(affectedApplication.Key, affectedApplication.Value);
					}
					// Dictionary.Add throws on a duplicate key, so the requester must not also
					// appear among the affected applications.
					this._HoldingApplications.Add(request.Requester, request.Requester);
					this.ChangeHeld.Publish(request);
					// Holders that have not released within two seconds are released by
					// HoldingApplicationsCheckStatus.
					this._HoldingApplicationsCheck?.Change((long)ProcessingDeadline.TotalMilliseconds, -1L);
				}
			}
		}

		/// <summary>
		/// Because _Silent is set, the seed is only logged as allowed; it does not become the held
		/// request and raises no events.
		/// </summary>
		public void InitialRequest(ReceiverChangeRequest<T> seed)
		{
			Log.Instance(this).Trace(Resources.SeedPolicyFormat);
			lock (this._SyncRoot)
			{
				this._Silent = true;
				this.ResolveRequest(seed, allow: true, Resources.Type3PolicyReasonForInitiallyAllowingSeedRequestFormat);
				this._Silent = false;
			}
		}

		public void Allow(ReceiverChangeRequest<T> request)
		{
			Log.Instance(this).Trace(Resources.AllowRequestingApplicationsReceiverChangeRequest);
			lock (this._SyncRoot)
			{
				if (this._QueuedRequest != request)
				{
					Log.Instance(this).WarnFormat(Resources.AllowingRequestFromSourceOtherThanTargetWindow, request);
				}
				else
				{
					this.ResolveRequest(request, allow: true, Resources.Type3PolicyAllow);
				}
			}
		}

		public void Deny(ReceiverChangeRequest<T> request)
		{
			Log.Instance(this).Trace(Resources.CallingDenyRequest);
			lock (this._SyncRoot)
			{
				if (this._QueuedRequest != request)
				{
					Log.Instance(this).WarnFormat(Resources.PolicyDenyingRequestFormat, request);
					return;
				}
				this.ResolveRequest(request, allow: false, Resources.Type3PolicyAllow);
			}
		}

		/// <summary>
		/// Example: request A is queued at 0 s. If B arrives from another requester at 1 s, B is
		/// denied and A stays queued. If A's requester sends another request, both are denied. If A
		/// has not been shown to the user by 2 s, it is denied as expired, by the next call here or
		/// by the timer.
		/// </summary>
		public void ProcessRequest(ReceiverChangeRequest<T> request)
		{
			Log.Instance(this).Trace(Resources.ProcessingRequest);
			lock (this._SyncRoot)
			{
				if (this._QueuedRequest != null)
				{
					if (!this._ExpiredRequestLogged && this._Stopwatch.Elapsed > WaitForHeldRequests)
					{
						this.ResolveRequest(this._QueuedRequest, allow: false, Resources.CurrentHolderIsGone);
					}
					else if (this._QueuedRequest.Requester == request.Requester)
					{
						this.ResolveRequest(this._QueuedRequest, allow: false, Resources.RequesterLetGo);
						this.ResolveRequest(request, allow: false, Resources.NewRequestResolution);
					}
					else
					{
						this.ResolveRequest(request, allow: false, Resources.TheMostRecentRequesterWins);
					}
					return;
				}
				// While an approved change is waiting for holders, no new request can queue.
				if (this._HeldRequest != null)
				{
					this.ResolveRequest(request, allow: false, Resources.Type3PolicyChangeAlreadyHeld);
					return;
				}
				// A request that ShouldIgnore rejects is dropped without any resolution event.
				if (!this.ShouldIgnore(request))
				{
					this._QueuedRequest = request;
					Log.Instance(this).DebugFormat(Resources.ProcessingRequestFromApplication, request.Requester.AuthorizationInfo.AppName, request.Identifier.ToString());
					this._Stopwatch.Start();
					this.UserPermissionRequired.Publish(this._QueuedRequest);
					// Arms the expiry check in case no further request arrives to trigger it.
					this._HoldingApplicationsCheck?.Change((long)WaitForHeldRequests.TotalMilliseconds, -1L);
				}
			}
		}

		protected virtual bool ShouldIgnore(ReceiverChangeRequest<T> request)
		{
			Log.Instance(this).Trace(Resources.UnconditionallyProcessingRequestAsDefaultImplementation);
			return false;
		}

		/// <summary>
		/// Only affects a queued request; with nothing queued, the client is not recorded anywhere.
		/// </summary>
		public void AddFor(IGNSSEngineClient client)
		{
			Log.Instance(this).TraceFormat(Resources.AddingClientNotification, client);
			lock (this._SyncRoot)
			{
				if (this._QueuedRequest == null)
				{
					return;
				}
				this._QueuedRequest.AddAffectedClient(client);
				this.HandleAddingClient(client, this._QueuedRequest);
			}
		}

		protected virtual void HandleAddingClient(IGNSSEngineClient client, ReceiverChangeRequest<T> setRequest)
		{
		}

		/// <summary>
		/// Called when a client goes away: it releases the client's hold and withdraws the client's
		/// queued request, or removes the client from another client's queued request.
		/// </summary>
		public void CancelFor(IGNSSEngineClient client)
		{
			Log.Instance(this).TraceFormat(Resources.CancelingClient, client);
			lock (this._SyncRoot)
			{
				if (this._HeldRequest != null)
				{
					// ReleaseHold takes _SyncRoot again; this works because Monitor locks are
					// reentrant on the same thread.
					this.ReleaseHold(this._HeldRequest, client);
				}
				if (this._QueuedRequest == null)
				{
					return;
				}
				// ResolveRequest clears the queue when the requester withdraws, so the null check
				// below returns.
				if (this._QueuedRequest.Requester == client)
				{
					this.ResolveRequest(this._QueuedRequest, allow: false, Resources.Type3PolicyRequesterWithdrewRequest);
					if (this._QueuedRequest == null)
					{
						return;
					}
				}
				this._QueuedRequest.RemoveAffectedClient(client);
				this.HandleDroppingClient(client, this._QueuedRequest);
			}
		}

		/// <summary>
		/// Timer callback that runs on a thread-pool thread. It expires an unseen queued request
		/// first; otherwise it forces every remaining holder to release, which ends in ApplyChange.
		/// </summary>
		private void HoldingApplicationsCheckStatus(object state)
		{
			Log.Instance(this).Trace(Resources.CheckingIfApplicationsHaveRelinquished);
			lock (this._SyncRoot)
			{
				if (this._QueuedRequest != null && !this._ExpiredRequestLogged && this._Stopwatch.Elapsed > WaitForHeldRequests)
				{
					this.ResolveRequest(this._QueuedRequest, allow: false, Resources.CurrentHolderIsGone);
					return;
				}
				if (this._HeldRequest != null)
				{
					// Iterates a copy because ReleaseHold removes entries from
					// _HoldingApplications during the loop.
					Dictionary<IGNSSEngineClient, IGNSSEngineClient> dictionary = new Dictionary<IGNSSEngineClient, IGNSSEngineClient>(this._HoldingApplications);
					foreach (KeyValuePair<IGNSSEngineClient, IGNSSEngineClient> item in dictionary)
					{
						Log.Instance(this).DebugFormat(Resources.HoldingClientTimeoutFormat, item.Value.AuthorizationInfo.AppName);
						this.ReleaseHold(this._HeldRequest, item.Value);
					}
				}
			}
		}

		protected virtual void HandleDroppingClient(IGNSSEngineClient client, ReceiverChangeRequest<T> setRequest)
		{
		}

		public void Dispose()
		{
			this.Dispose(isDisposing: true);
		}

		/// <summary>
		/// The queued request is dropped without a Resolved event, and the timer is disposed under
		/// the lock so that no callback is scheduled again.
		/// </summary>
		protected virtual void Dispose(bool isDisposing)
		{
			if (isDisposing)
			{
				ReceiverChangeRequest<T> queuedRequest = this._QueuedRequest;
				if (queuedRequest != null)
				{
					this._QueuedRequest = null;
				}
				lock (this._SyncRoot)
				{
					if (this._HoldingApplicationsCheck != null)
					{
						this._HoldingApplicationsCheck.Dispose();
						this._HoldingApplicationsCheck = null;
					}
				}
			}
		}
	}
}
