/*
 * Models one client's request to change a named receiver. It carries an item of type T, the port
 * the receiver is connected to, a fresh Guid and the set of other clients the change affects. The
 * affected set is copied at construction. After that, AddAffectedClient and RemoveAffectedClient
 * change it under mutex, rebuild the read-only wrapper and then publish AffectedAppsChanged.
 * AffectedApplications hands out that wrapper under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;

namespace Brimeto.GNSSDirect.Server
{
    /// <summary>
    /// Represents an authorization request based upon receiver state.
    /// </summary>
    public class ReceiverChangeRequest<T>
    {
        /// <summary>
        /// Public field, published after each real addition or removal; a repeated add, or a remove
        /// of an absent client, returns before publishing.
        /// </summary>
        public ProtectedEventHandler AffectedAppsChanged;

        private readonly IGNSSEngineClient client;
        /// <summary>
        /// Used as a set: each client is stored as both key and value.
        /// </summary>
        private Dictionary<IGNSSEngineClient, IGNSSEngineClient> affectedClients;
        /// <summary>
        /// Read-only view over affectedClients, handed to callers so they cannot edit the set; it
        /// is replaced under mutex on each change.
        /// </summary>
        private ReadOnlyDictionary<IGNSSEngineClient, IGNSSEngineClient> affectedClientsWrapped;

        private readonly object mutex;
        private ReceiverPort connectedPort;
        private Guid identifier;
        private string receiver;
        private T target;

        public ReceiverChangeRequest(IGNSSEngineClient requestor, string receiverName,
            IDictionary<IGNSSEngineClient, IGNSSEngineClient> affectedClients, T item,
            ReceiverPort connectedPort)
        {
            Identifier = Guid.NewGuid();
            client = requestor;
            Receiver = receiverName;
            mutex = new object();
            // The copy keeps later edits to the caller's dictionary from reaching this request; a
            // null dictionary makes the Dictionary constructor throw.
            this.affectedClients = new Dictionary<IGNSSEngineClient, IGNSSEngineClient>(affectedClients);
            affectedClientsWrapped =
                new ReadOnlyDictionary<IGNSSEngineClient, IGNSSEngineClient>(this.affectedClients);
            Target = item;
            ConnectedPort = connectedPort;
        }

        public ReceiverPort ConnectedPort
        {
            get { return connectedPort; }
            private set { connectedPort = value; }
        }

        public Guid Identifier
        {
            get { return identifier; }
            private set { identifier = value; }
        }

        public string Requestor
        {
            // Looked up through the requesting client each time it is read, not stored.
            get { return client.AuthorizationInfo.AppName; }
        }

        internal IGNSSEngineClient Requester
        {
            get { return client; }
        }

        public string Receiver
        {
            get { return receiver; }
            private set { receiver = value; }
        }

        internal void AddAffectedClient(IGNSSEngineClient client)
        {
            lock (mutex)
            {
                // A duplicate add returns here, before the rebuild and the event.
                if (affectedClients.ContainsKey(client)) return;
                affectedClients.Add(client, client);
                affectedClientsWrapped = new ReadOnlyDictionary<IGNSSEngineClient, IGNSSEngineClient>(affectedClients);
            }

            // Published after the lock is released, so handlers do not run while mutex is held.
            AffectedAppsChanged.Publish();
        }

        internal void RemoveAffectedClient(IGNSSEngineClient client)
        {
            lock (mutex)
            {
                if (!affectedClients.ContainsKey(client)) return;
                affectedClients.Remove(client);
                affectedClientsWrapped = new ReadOnlyDictionary<IGNSSEngineClient, IGNSSEngineClient>(affectedClients);
            }

            AffectedAppsChanged.Publish();
        }

        public ReadOnlyDictionary<IGNSSEngineClient, IGNSSEngineClient> AffectedApplications
        {
            get
            {
                ReadOnlyDictionary<IGNSSEngineClient, IGNSSEngineClient> retval;
                lock (mutex)
                {
                    retval = affectedClientsWrapped;
                }

                return retval;
            }
        }

        public T Target
        {
            get { return target; }
            private set { target = value; }
        }

        public override string ToString()
        {
            List<Guid> ids = new List<Guid>();
            // Reads AffectedApplications once, so the ids come from the wrapper current at that
            // moment, in the dictionary's enumeration order.
            foreach (var kvp in AffectedApplications)
            {
                ids.Add(kvp.Key.AuthorizationInfo.AppID);
            }

            // Invariant culture keeps the formatted text independent of the machine's locale.
            return string.Format(CultureInfo.InvariantCulture, "ReceiverChangeRequest [{0}]: {1} to {2}, affecting {3}, item {4}",
                Identifier, Requester, Receiver, String.Join(",", ids.ToArray()), Target);
        }
    }
}
