/*
 * Gate steps that queue an immediate authorization when a receiver change affects no other
 * applications, and otherwise leave the decision to the base ExtensibleOperationProcessor. The
 * non-generic form adds a shortcut for read operations on IReceiverOperation targets.
 */
using Brimeto.GalneNix.Core;
using Brimeto.GalneNix.GNSS.System.GNSS.Data;
using Log = Brimeto.GalneNix.Core.Log;

namespace Brimeto.GNSSDirect.Server
{
    class ReceiverConflictPrecondition<T>
        : ExtensibleOperationProcessor<T>
    {
        protected override bool PassesGate(ReceiverChangeRequest<T> request)
        {
            ILogger log = Log.Instance<ReceiverConflictPrecondition<T>>(this);
            log.Trace("");

            // With no affected applications there is nothing to conflict with, so authorization is
            // queued with true and the gate passes.
            if (request.AffectedApplications.Count == 0)
            {
                EnqueueAuthorization(request, true, Properties.Resources.WORK_ORDER_RECEIVERCONFLICT_AUTHORIZED);
                return true;
            }

            return base.PassesGate(request);
        }

        protected override void ExecuteMatched(IGNSSEngineClient engineClient, ReceiverChangeRequest<T> request)
        {
            ILogger log = Log.Instance<ReceiverConflictPrecondition<T>>(this);
            log.Trace("");
            // The base step runs first; the check below then looks at the affected set as it
            // stands afterwards and queues authorization only if it is empty.
            base.ExecuteMatched(engineClient, request);
            if (request == null) return;
            if (request.AffectedApplications.Count != 0) return;

            EnqueueAuthorization(request, true, Properties.Resources.WORK_ORDER_RECEIVERCONFLICT_AUTHORIZED);
        }
    }

    class ReceiverConflictPrecondition
        : ReceiverConflictPrecondition<IReceiverOperation>
    {
        protected override bool PassesGate(ReceiverChangeRequest<IReceiverOperation> request)
        {
            ILogger log = Log.Instance<ReceiverConflictPrecondition>(this);
            log.Trace("");
            // A read whose target Affects the port the receiver is connected to is authorized at
            // once; any other request falls through to the generic check.
            if (request.Target.Operation == OperationType.Read)
            {
                if (request.Target.Affects(request.ConnectedPort))
                {
                    EnqueueAuthorization(request, true, Properties.Resources.WORK_ORDER_RECEIVERCONFLICT_AUTHORIZED);
                    return true;
                }
            }

            return base.PassesGate(request);
        }
    }
}
