using System;
using System.Collections.Generic;
using System.Threading;

namespace CoreUtil
{
    public class SubmoduleMessageListener
    {
        /// <summary>
        /// Caps one ProcessMessages call, so a flooded queue cannot stall a frame.
        /// </summary>
        public static readonly int c_maxMessagesPerFrame = 1000;

        // we process some number of messages per update, and get back a return
        public int ProcessMessages()
        {
            SubmoduleMessage msg;

            int numMsgsProcessed = 0;
            // The count is checked before dequeuing, so no message is taken out and then left
            // unprocessed.
            while( numMsgsProcessed < c_maxMessagesPerFrame &&
                incomingMessages.TryDequeue( out msg ) )
            {
                ProcessMessage( msg );
                ++numMsgsProcessed;
            }

            return numMsgsProcessed;
        }

        // when true, enqueued messages are processed immediately on the calling thread
        public virtual bool AllowSyncMessages { get { return false; } }

        /// <summary>
        /// Dictionary.Add throws if a handler for this type is already registered.
        /// </summary>
        public void RegisterHandler( Type _messageType, Action<SubmoduleMessage> _handler )
        {
            messageHandlers.Add( _messageType, _handler );
        }

        public void UnregisterHandler( Type _messageType )
        {
            messageHandlers.Remove( _messageType );
        }

        /// <summary>
        /// _forceAsync queues the message even when sync handling is allowed.
        /// </summary>
        public void EnqueueMessage( SubmoduleMessage _message, bool _forceAsync = false )
        {
            if( AllowSyncMessages && !_forceAsync )
            {
                // we want to process sync messages immediately
                ProcessMessage( _message );
            }
            // messages are just enqueued, and will be processed the next update
            else
            {
                incomingMessages.Enqueue( _message );
            }
        }

        // the handle message will run through the provided sub messages
        // and match them against messages that have been registered
        // we loop up the inheritance chain in case any base message
        // handlers were registered
        public bool ProcessMessage( SubmoduleMessage _msg )
        {
            bool bMessageWasProcessed = false;

            Type msgChain = _msg.GetType();
            do
            {
                // if we contain the message type, process it
                if( messageHandlers.ContainsKey( msgChain ) )
                {
                    messageHandlers[ msgChain ]( _msg );

                    // we don't need to check any higher up type chains
                    bMessageWasProcessed = true;
                }
                else
                {
                    // if we didn't find it, move up the inheritance chain
                    msgChain = msgChain.BaseType;
                    // A null base type ends the loop. This flag means "stop searching", not
                    // "handled".
                    bMessageWasProcessed = msgChain == null;
                }
            }
            while( !bMessageWasProcessed );

            return bMessageWasProcessed;
        }

        private ThreadSafeQueue<SubmoduleMessage> incomingMessages = new ThreadSafeQueue<SubmoduleMessage>();
        private Dictionary<Type, Action<SubmoduleMessage>> messageHandlers = new Dictionary<Type, Action<SubmoduleMessage>>();
    }

    /// <summary>
    /// Listens for a single ResponseType. Without sync mode, a timer drains the queue every 250 ms
    /// until the response arrives.
    /// </summary>
    public class AsyncMessageListener<ResponseType> : SubmoduleMessageListener where ResponseType : SubmoduleMessage
    {
        static readonly int c_updateFreqMS = 250;

        public AsyncMessageListener( bool _allowSync )
        {
            allowSyncMessages = _allowSync;

            RegisterHandler( typeof(ResponseType), HandleResponse );

            // required for async handlers:
            if( !allowSyncMessages )
            {
                TimerCallback callback = this.UpdateCallback;
                // A due time of 0 fires the first poll at once. The callback runs on a thread-pool
                // thread.
                updateTimer = new System.Threading.Timer( callback, null, 0, c_updateFreqMS );
            }
        }

        public Action<SubmoduleMessage, object> HandlerFunc
        {
            set
            {
                handlerFunc = value;
            }
        }
        public object HandlerData
        {
            set
            {
                handlerData = value;
            }
        }

        public override bool AllowSyncMessages { get { return allowSyncMessages; } }

        /// <summary>
        /// Disposing after the response stops further polling. Set HandlerFunc before the response
        /// can arrive, since HandleResponse calls it directly.
        /// </summary>
        private void UpdateCallback( object _stateInfo )
        {
            ProcessMessages();

            // if we handle the response, we can disable updates
            if( responseHandled )
            {
                updateTimer.Dispose();
            }
        }

        private void HandleResponse( SubmoduleMessage _message )
        {
            // this will only handle the response we are setup to handle
            responseHandled = true;

            handlerFunc( _message, handlerData );
        }

        private bool responseHandled;

        private System.Threading.Timer updateTimer;

        private Object handlerData;

        private Action<SubmoduleMessage, object> handlerFunc;

        private bool allowSyncMessages;
    }
}
