using System;
using Brimeto.GalneNix.Core;

namespace Brimeto.GNSSDirect.Server.Policies
{
	// represents participants (the IGNSSEngineClient objects) and the rules by
	// which they play with and around a shared GNSS engine.
	//
	// _________
	//
	// a policy is paired with a type which it manages. the "type" is often the thing
	// which is being changed on the engine, like a receiver configuration. effectively
	// it manages the changes that happen to the engine.
	//
	// if it has permission to apply a change, it applies a change.
	//
	// if it does not have permission to apply a change, it asks,
	// with a UserPermissionRequired event,  requesting the client for a particular receiver
	// that they obtained a permission response.
	//
	// (note: this is not "obtain permission", which has a different meaning in this
	// whole thing.)
	//
	// when permission is obtained, it is applied like an change received with
	// echo === true.
	//
	// around the UserPermissionRequired, are three events which control the
	// protocol of calling.
	//
	// "Allow(ReceiverChangeRequest<T> request)" is a function you call on the policy
	//		to allow a request.
	//
	// "Deny(ReceiverChangeRequest<T> request)" is a function you call on the policy
	//		to deny a request.
	//
	// "Resolved(ReceiverChangeRequest<T> request, bool allowed)" is an event you *must*
	//		handle. so that you can do something at that point. it is called when
	//		a UserPermissionRequired has been called and resolved.
	//
	// "ReleaseHold(ReceiverChangeRequest<T> request, IGNSSEngineClient client)" is a function
	//		you call for an echo of a change.
	//
	// "ChangeHeld(ReceiverChangeRequest<T> request)" is an event you must handle
	//		to know when any change is held. you will probably want to let the change-requested
	//		client know that its change was deferred. (this means there's no guarantee the change
	//		was fulfilled. re-requesting the change after an idle period is probably a good
	//		idea.)
	//
	// "Changed(ReceiverChangeRequest<T> request)" is an event you must handle
	//		to know when a requested change has completed. it can be called for a change
	//		that happened. it can be called for when a request was resolved.
	//
	// "ApplyChange(T)(IGNSSEngineClient client, T)" is an event, where the first
	//		parameter is the param-type. you *must* handle it. this is when you
	//		actually do something to the engine based on the received change.
	public interface IPolicy<T> : IDisposable
	{
		/// <summary>
		/// Raised when a request cannot be applied without the user; Allow or Deny must follow to
		/// resolve it.
		/// </summary>
		event ProtectedEventHandler<ReceiverChangeRequest<T>> UserPermissionRequired;
		event ProtectedEventHandler<ReceiverChangeRequest<T>, bool> Resolved;
		event ProtectedEventHandler<ReceiverChangeRequest<T>> ChangeHeld;

		/// <summary>
		/// Only this handler touches the engine, so a policy without it never changes anything.
		/// </summary>
		event ProtectedEventHandler<T> ApplyChange;
		event ProtectedEventHandler<ReceiverChangeRequest<T>> Changed;

		/// <summary>
		/// Releasing a held change for a client echoes it, so it is applied as if permission had
		/// been given.
		/// </summary>
		void ReleaseHold(ReceiverChangeRequest<T> heldRequest, IGNSSEngineClient client);

		/// <summary>
		/// Looks up the pending request by the Guid sent out with UserPermissionRequired.
		/// </summary>
		ReceiverChangeRequest<T> GetRequestForUser(Guid request);

		void Allow(ReceiverChangeRequest<T> request);

		void Deny(ReceiverChangeRequest<T> request);

		/// <summary>
		/// Each request ends in an ApplyChange, a ChangeHeld or a UserPermissionRequired.
		/// </summary>
		void ProcessRequest(ReceiverChangeRequest<T> request);

		/// <summary>
		/// Sets the starting state that later requests are compared against.
		/// </summary>
		void InitialRequest(ReceiverChangeRequest<T> initial);
		/// <summary>
		/// Drops anything pending for a client that leaves, so nothing stays held for it.
		/// </summary>
		void CancelFor(IGNSSEngineClient client);

		void AddFor(IGNSSEngineClient client);
	}
}
