using System;
using System.Collections.Generic;

namespace Brimeto.GalneNix.Core
{

    /// <summary>
    /// This class implements an event publisher that protects external participants
    /// 
    /// For example, if one or more external participants implement the EventHandler currently being Published
    /// to and druing the processing of the EventHandler one or more of those events generates an exception,
    /// by wrapping the delegate invocations within a try..catch block, any subscribed participants to the
    /// delegate will still receive the event to be processed. 
    /// 
    /// Missing participants would be extremely catastrophic under numerous circumstances (such as the Dispatcher
    /// losing its ability to notify the WorkDispatcher to start its dispatching of work.)
    /// 
    /// </summary>
    public static class ProtectedEventHandlerExtensions
    {
        /// <summary>
        /// Perform a safe publishing to the EventHandler delegates without stopping the chain from happening 
        /// if an EventHandler throws an exception.  All EventHandler exceptions will be rolled up in the final
        /// thrown exception from the Publish call. 
        /// </summary>
        /// <param name="handler">EventHandler delegate to publish to.</param>
        /// <exception cref="ReadOnlyExceptionCollection">
        /// An Exception that containes all exeptions thrown by the listeners of the event being invoked.
        /// </exception>
        public static void Publish(this ProtectedEventHandler handler)
        {
            if (handler == null)
            {
                return;
            }
            // The invocation list is taken once, so handlers added or removed during publishing do
            // not affect this call.
            Delegate[] invocationList = handler.GetInvocationList();

            if (invocationList == null)
            {
                return;
            }

            // The list is created only on the first failure, so a call with no failures allocates
            // nothing.
            List<Exception> exceptionsThrownByEventHandlers = null;

            for (var i = 0; i < invocationList.Length; ++i)
            {
                Delegate item = invocationList[i];
                try
                {
                    ((ProtectedEventHandler)item)();
                }
                catch (Exception ex)
                {
                    if (exceptionsThrownByEventHandlers == null)
                    {
                        exceptionsThrownByEventHandlers = new List<Exception>();
                    }
                    exceptionsThrownByEventHandlers.Add(ex);
                }
            }

            if (exceptionsThrownByEventHandlers != null)
            {
                // Raised only after every handler has run. Each captured exception is kept in the
                // order its handler ran.
                throw new ReadOnlyExceptionCollection(exceptionsThrownByEventHandlers);
            }
        }


        /// <summary>
        /// Perform a safe publishing to the EventHandler delegates without stopping the chain from happening 
        /// if an EventHandler throws an exception.  All EventHandler exceptions will be rolled up in the final
        /// thrown exception from the Publish call. 
        /// </summary>
        /// <typeparam name="handlerType">the EventHandler Type</typeparam>
        /// <typeparam name="dataType">
        /// The dataType passed in to the EventHandler.  This dataType must be or derive from the 
        /// handlerType specified
        /// </typeparam>
        /// <param name="handler">EventHandler delegate to publish to.</param>
        /// <param name="data">The dataType to pass to the EventHanlder as data.</param>
        /// <exception cref="ReadOnlyExceptionCollection">
        /// An Exception that containes all exeptions thrown by the listeners of the event being invoked.
        /// </exception>
        public static void Publish<handlerType, dataType>(this ProtectedEventHandler<handlerType> handler, dataType data) where dataType : handlerType
        {
            if (handler == null)
            {
                return;
            }
            // Taken as a snapshot once; subscription changes made during the loop apply only to
            // the next call.
            Delegate[] invocationList = handler.GetInvocationList();

            if (invocationList == null)
            {
                return;
            }

            List<Exception> exceptionsThrownByEventHandlers = null;

            for (var i = 0; i < invocationList.Length; ++i)
            {
                Delegate item = invocationList[i];
                try
                {
                    ((ProtectedEventHandler<handlerType>)item)(data);
                }
                catch (Exception ex)
                {
                    if (exceptionsThrownByEventHandlers == null)
                    {
                        exceptionsThrownByEventHandlers = new List<Exception>();
                    }
                    exceptionsThrownByEventHandlers.Add(ex);
                }
            }

            if (exceptionsThrownByEventHandlers != null)
            {
                // Thrown only after all handlers have run, and only if at least one of them
                // failed.
                throw new ReadOnlyExceptionCollection(exceptionsThrownByEventHandlers);
            }
        }


        /// <summary>
        /// Perform a safe publishing to the EventHandler delegates without stopping the chain from happening 
        /// if an EventHandler throws an exception.  All EventHandler exceptions will be rolled up in the final
        /// thrown exception from the Publish call. 
        /// </summary>
        /// <typeparam name="handlerType1">the First EventHandler Type</typeparam>
        /// <typeparam name="handlerType2">the Second EventHandler Type</typeparam>
        /// <typeparam name="dataType1">
        /// The first dataType passed in to the EventHandler.  This dataType must be or derive from the 
        /// handlerType1 specified
        /// </typeparam>
        /// <typeparam name="dataType2">
        /// The second dataType passed in to the EventHandler.  This dataType must be or derive
        /// from the handlerType
        /// </typeparam>
        /// <param name="handler">EventHandler delegate to publish to.</param>
        /// <param name="data1">The first dataType to pass to the EventHanlder as data.</param>
        /// <param name="data2">The second dataType to pass to the EventHanlder as data.</param>
        /// <exception cref="ReadOnlyExceptionCollection">
        /// An Exception that containes all exeptions thrown by the listeners of the event being invoked.
        /// </exception>
        public static void Publish<handlerType1, handlerType2, dataType1, dataType2>(this ProtectedEventHandler<handlerType1, handlerType2> handler, dataType1 data1, dataType2 data2) where dataType1 : handlerType1 where dataType2 : handlerType2
        {
            if (handler == null)
            {
                return;
            }
            Delegate[] invocationList = handler.GetInvocationList();

            if (invocationList == null)
            {
                return;
            }

            // Stays null unless a handler throws.
            List<Exception> exceptionsThrownByEventHandlers = null;

            for (var i = 0; i < invocationList.Length; ++i)
            {
                Delegate item = invocationList[i];
                try
                {
                    ((ProtectedEventHandler<handlerType1, handlerType2>)item)(data1, data2 );
                }
                catch (Exception ex)
                {
                    if (exceptionsThrownByEventHandlers == null)
                    {
                        exceptionsThrownByEventHandlers = new List<Exception>();
                    }
                    exceptionsThrownByEventHandlers.Add(ex);
                }
            }

            if (exceptionsThrownByEventHandlers != null)
            {
                // Collects every failure so callers see all faults, not just the first.
                throw new ReadOnlyExceptionCollection(exceptionsThrownByEventHandlers);
            }
        }
        /// <summary>
        /// Perform a safe publishing to the EventHandler delegates without stopping the chain from happening 
        /// if an EventHandler throws an exception.  All EventHandler exceptions will be rolled up in the final
        /// thrown exception from the Publish call. 
        /// </summary>
        /// <typeparam name="handlerType1">the First EventHandler Type</typeparam>
        /// <typeparam name="handlerType2">the Second EventHandler Type</typeparam>
        /// <typeparam name="handlerType3">the Third EventHandler Type</typeparam>
        /// <typeparam name="dataType1">
        /// The first dataType passed in to the EventHandler.  This dataType must be or derive from the 
        /// handlerType1 specified
        /// </typeparam>
        /// <typeparam name="dataType2">
        /// The second dataType passed in to the EventHandler.  This dataType must be or derive
        /// from the handlerType
        /// </typeparam>
        /// <typeparam name="dataType3">
        /// The third dataType passed in to the EventHandler.  This dataType must be or derive
        /// from the handlerType
        /// </typeparam>
        /// <param name="handler">EventHandler delegate to publish to.</param>
        /// <param name="data1">The first dataType to pass to the EventHanlder as data.</param>
        /// <param name="data2">The second dataType to pass to the EventHanlder as data.</param>
        /// <param name="data3">The third dataType to pass to the EventHandler as data.</param>
        /// <exception cref="ReadOnlyExceptionCollection">
        /// An Exception that containes all exeptions thrown by the listeners of the event being invoked.
        /// </exception>
        public static void Publish<handlerType1, handlerType2, handlerType3, dataType1, dataType2, dataType3>(this ProtectedEventHandler<handlerType1,handlerType2,handlerType3> handler, dataType1 data1, dataType2 data2, dataType3 data3) 
                where dataType1 : handlerType1 
                where dataType2 : handlerType2 
                where dataType3 : handlerType3
        {
            if (handler == null)
            {
                return;
            }
            Delegate[] invocationList = handler.GetInvocationList();

            if (invocationList == null)
            {
                return;
            }

            // Allocated lazily on the first caught exception.
            List<Exception> exceptionsThrownByEventHandlers = null;

            for (var i = 0; i < invocationList.Length; ++i)
            {
                Delegate item = invocationList[i];
                try
                {
                    ((ProtectedEventHandler<handlerType1, handlerType2, handlerType3>)item)(data1, data2,data3);
                }
                catch (Exception ex)
                {
                    if (exceptionsThrownByEventHandlers == null)
                    {
                        exceptionsThrownByEventHandlers = new List<Exception>();
                    }
                    exceptionsThrownByEventHandlers.Add(ex);
                }
            }

            if (exceptionsThrownByEventHandlers != null)
            {
                // No exception is raised when every handler succeeds.
                throw new ReadOnlyExceptionCollection(exceptionsThrownByEventHandlers);
            }
        }
        /// <summary>
        /// Perform a safe publishing to the EventHandler delegates without stopping the chain from happening 
        /// if an EventHandler throws an exception.  All EventHandler exceptions will be rolled up in the final
        /// thrown exception from the Publish call. 
        /// </summary>
        /// <typeparam name="handlerType1">the First EventHandler Type</typeparam>
        /// <typeparam name="handlerType2">the Second EventHandler Type</typeparam>
        /// <typeparam name="handlerType3">the Third EventHandler Type</typeparam>
        /// <typeparam name="handlerType4">the Fourth EventHandler Type</typeparam>
        /// <typeparam name="dataType1">
        /// The first dataType passed in to the EventHandler.  This dataType must be or derive from the 
        /// handlerType1 specified
        /// </typeparam>
        /// <typeparam name="dataType2">
        /// The second dataType passed in to the EventHandler.  This dataType must be or derive
        /// from the handlerType
        /// </typeparam>
        /// <typeparam name="dataType3">
        /// The third dataType passed in to the EventHandler.  This dataType must be or derive
        /// from the handlerType
        /// </typeparam>
        /// <typeparam name="dataType4">
        /// The fourth dataType passed in to the EventHandler.  This dataType must be or derive
        /// from the handlerType
        /// </typeparam>
        /// <param name="handler">EventHandler delegate to publish to.</param>
        /// <param name="data1">The first dataType to pass to the EventHanlder as data.</param>
        /// <param name="data2">The second dataType to pass to the EventHanlder as data.</param>
        /// <param name="data3">The third dataType to pass to the EventHandler as data.</param>
        /// <param name="data4">the fourth dataType to pass to the EventHandler as data.</param>
        /// <exception cref="ReadOnlyExceptionCollection">
        /// An Exception that containes all exeptions thrown by the listeners of the event being invoked.
        /// </exception>
        public static void Publish<handlerType1, handlerType2, handlerType3, handlerType4, dataType1, dataType2, dataType3, dataType4>
            (this ProtectedEventHandler<handlerType1, handlerType2, handlerType3, handlerType4> handler, dataType1 data1, dataType2 data2, dataType3 data3, dataType4 data4) 
                        where dataType1 : handlerType1
                        where dataType2 : handlerType2
                        where dataType3 : handlerType3
                        where dataType4 : handlerType4
        {
            if (handler == null)
            {
                return;
            }
            Delegate[] invocationList = handler.GetInvocationList();

            if (invocationList == null)
            {
                return;
            }

            // Stays null when all handlers succeed.
            List<Exception> exceptionsThrownByEventHandlers = null;

            for (var i = 0; i < invocationList.Length; ++i)
            {
                Delegate item = invocationList[i];
                try
                {
                    ((ProtectedEventHandler<handlerType1, handlerType2, handlerType3, handlerType4>)
                        item)(data1, data2, data3, data4);
                }
                catch (Exception ex)
                {
                    if (exceptionsThrownByEventHandlers == null)
                    {
                        exceptionsThrownByEventHandlers = new List<Exception>();
                    }
                    exceptionsThrownByEventHandlers.Add(ex);
                }
            }

            if (exceptionsThrownByEventHandlers != null)
            {
                // Carries each handler failure in invocation order.
                throw new ReadOnlyExceptionCollection(exceptionsThrownByEventHandlers);
            }
        }
    }
}
