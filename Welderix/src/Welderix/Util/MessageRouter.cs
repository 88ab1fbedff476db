using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Welderix.Util {
	
    public class MessageRouter : MonoBehaviour {
		
        private static MessageRouter instance = null;
		public static MessageRouter Instance { get { return instance; } }
		
		internal delegate void Callback( Message m );
		
		// Delayed message queues, one per delivery stage
		private DelayedMessageList fixedUpdateMessages;
		private DelayedMessageList updateMessages;
		private DelayedMessageList lateUpdateMessages;
		private DelayedMessageList endOfFrameMessages;
		
		//////////////////////////////////////////////////////
		// Message sending and subscribing
		//////////////////////////////////////////////////////
		
		public void SendMessage( Message m ) {
			
			// Enforce routing criterion
			if ( m.header == null ) {
				Debug.Log( "Invalid message.  A message requires a message header", this, Debug.Channel.Messages );
				return;
			}
			
			// Initialize timing information
			m.sentTime = Time.time;
			m.sentFrame = Time.frameCount;
			
			// The header's -1 means no delay. Otherwise the delay is relative: deliveryTime 2 sent
			// at time 10 arrives at 12.
			m.desiredArrivalTime = m.header.deliveryTime != -1f ? m.header.deliveryTime + Time.time : Time.time;
			m.desiredArrivalFrame = m.header.deliveryFrame != -1 ? m.header.deliveryFrame + Time.frameCount : Time.frameCount;
			
			// Add message to appropriate queue, or send right away
			
			switch (m.header.deliveryStage) {
			case Message.DeliveryStage.Immediate:
					RouteMessage(m);
					break;
			case Message.DeliveryStage.FixedUpdate:
					fixedUpdateMessages.Add(m);
					break;
			case Message.DeliveryStage.Update:
					updateMessages.Add(m);
					break;
			case Message.DeliveryStage.LateUpdate:
					lateUpdateMessages.Add(m);
					break;
			case Message.DeliveryStage.EndOfFrame:
				endOfFrameMessages.Add(m);
					break;
			}
		}
		
		// Don't subscribe directly -- use handler object instead
		internal void Subscribe( Subscription sub ) {
			// Enforce criterion for valid subscription
			if ( sub.handler == null || sub.type == null ) {
				Debug.Log( "Invalid subscription.  A subscription requires a message handler and a message type", this, Debug.Channel.Messages );
				return;
			}
					
			// Get appropriate list for subscription
			List<Subscription> list = null;
			if( !subscriptions.ContainsKey( sub.type ) ) {
				list = new List<Subscription>();
				subscriptions[sub.type] = list;
			}
			else {
				list = subscriptions[sub.type];
			}
			
			list.Add( sub );
		}
		
		// Don't unsubscribe directly -- use handler object instead
		internal bool Unsubscribe( Subscription sub ) {
			bool success = false;
			if( subscriptions.ContainsKey( sub.type ) ) {
				List<Subscription> list = subscriptions[sub.type];
				success = list.Remove( sub );
			}
			return success;
		}
	
        /// <summary>
        /// Every copy builds its queues, but only the first copy becomes the instance. Later copies
        /// destroy themselves.
        /// </summary>
        void Awake() {
            // Make sure the test object doesn't get destroyed on reloads!
            DontDestroyOnLoad(transform.gameObject);

            fixedUpdateMessages = new DelayedMessageList(new Callback(RouteMessage));
            updateMessages = new DelayedMessageList(new Callback(RouteMessage));
            lateUpdateMessages = new DelayedMessageList(new Callback(RouteMessage));
            endOfFrameMessages = new DelayedMessageList(new Callback(RouteMessage));

            if (instance != null) {
                Destroy(gameObject);
            } else {
                instance = this;
                // WaitForEndOfFrame has no MonoBehaviour callback, so a coroutine runs this queue.
                StartCoroutine(EndOfFrame());
            }
        }

        void Start() {
        }

        // Sent delayed messages at the end of the appropriate unity function
        void FixedUpdate() {
            fixedUpdateMessages.SendDelayedMessages();
        }

        void Update() {
            updateMessages.SendDelayedMessages();
        }

        void LateUpdate() {
            lateUpdateMessages.SendDelayedMessages();
        }

        IEnumerator EndOfFrame() {
            while (true) {
                yield return new WaitForEndOfFrame();
                endOfFrameMessages.SendDelayedMessages();
            }
        }

        // Route a message to the handler objects
        void RouteMessage(Message m) {
            // Track if there is a receiver
            bool hasReceiver = false;

            // Route to any message handler that match the message's type and header
            System.Type type = m.GetType();
            // For each type of message
            do {

                // Route directly to message type
                hasReceiver |= RouteMessageWithList(m, subscriptions.ContainsKey(type) ? subscriptions[type] : null); // Exact message type

                // Recursively look for specific messages, i.e. "translation" to Object class
                type = type.BaseType;
            } while (type != typeof(object));

            // Logs an unhandled message error if no receiver was found for it
            if ( m.header.requireReceiver && !hasReceiver ) {
                Debug.Log("Message routed without a required receiver: " + m, this, Debug.Channel.Messages);
            }
        }

        bool RouteMessageWithList(Message m, List<Subscription> list) {
            bool hasReceiver = false;
            if ( list != null ) {
                // Handlers run synchronously. The loop runs over a copy, so a handler may subscribe
                // or unsubscribe during it; the change holds from the next message.
                foreach ( Subscription sub in list.ToArray() ) {
                    if ( SubscriptionIncludesMessage( sub, m ) ) {
                        sub.handler(m);
                        if ( !sub.hiddenReceiver ) {
                            hasReceiver = true;
                        }
                    }
                }
            }

            return hasReceiver;
        }

        bool SubscriptionIncludesMessage(Subscription sub, Message m) {
            // A null filter matches anything. Comparison is by reference.
            return (sub.sender == null || sub.sender == m.header.sender) && (sub.receiver == null || sub.receiver == m.header.receiver);
        }
		
		// List of all saved subscriptions -- subscribe to message, run given callback
		internal class Subscription {
			internal Callback handler;                  // Routes the message to this function
			internal bool hiddenReceiver = false;       // Whether to mark routing as unhandled in error output if this is the only routing
			internal object sender = null;              // Filter by sender
			internal object receiver = null;            // Filter by receiver
			internal System.Type type = typeof(Message);// Filter by type -- matches message and all subclasses
		}
		Dictionary<System.Type,List<Subscription>> subscriptions = new Dictionary<System.Type,List<Subscription>>();
		
		/// <summary>
		/// Handles storing and managing all subscriptions for one complete object.  Automatically determines message types from selected handler method.
		/// </summary>
		public class Handler {
			
            public delegate void Callback<T>(T m) where T : Message;

			// Track if we should handle messages that reach us through "bubbling" up to a base type
			public bool RestrictToType = false;
			
			// Map from type to handler object
			internal Dictionary<System.Type, object> Handlers = new Dictionary<System.Type, object>();
			
			// Track all subscriptions so they can be removed all at once if needed
			internal List<Subscription> Subscriptions = new List<Subscription>();
			
			/// <summary>
			/// Subscribe to all messages of the given type.  The type is required.
			/// </summary>
			/// <param name="handler">Function to get called when the message is routed.</param>
			public void AddHandler<T>( Callback<T> handler ) where T : Message {
				// Does nothing when no router exists yet, so handlers added before Awake are lost.
				if ( MessageRouter.Instance != null ) {
					// Search for existing subscriptions
					bool foundExisting = false;
					// At most one subscription per type (and filter) goes to the router. A second
					// AddHandler only replaces the callback.
					for (int i = 0; i < Subscriptions.Count && !foundExisting; i++) {
						// Sender and receiver should match header but may be used to filter message
						if ( Subscriptions[i].type == typeof( T ) && Subscriptions[i].sender == null && Subscriptions[i].receiver == null ) {
							foundExisting = true;
						}
					}
					
					// If there are no existing subscriptions, hook up a new subscription
					if ( !foundExisting ) {
						Subscription sub = new Subscription();
						sub.handler    = this.OnMessage<T>;
						sub.type       = typeof(T);
						MessageRouter.Instance.Subscribe(sub);
						Subscriptions.Add(sub);
					}
					
					// Whether we have existing subscriptions or not, save the new handler
					// NOTE: This overwrites existing handlers!
					Handlers[typeof(T)] = handler;
				}
			}

			/// <summary>
			/// Subscribe to all messages of the given type coming from the sender object.  The type and sender are required.
			/// </summary>
			/// <param name="handler">Function to get called when the message is routed.</param>
			/// <param name="sender">Object sending the message.</param>
			public void AddHandler<T>( Callback<T> handler, object sender ) where T : Message {
				if ( MessageRouter.Instance != null ) {
					// Search for existing subscriptions
					bool foundExisting = false;
					for (int i = 0; i < Subscriptions.Count && !foundExisting; i++) {
						// Sender and receiver should match header but may be used to filter message
						if ( Subscriptions[i].type == typeof( T ) && Subscriptions[i].sender == sender && Subscriptions[i].receiver == null) {
							foundExisting = true;
						}
					}
					
					// If there are no existing subscriptions, hook up a new subscription
					if ( !foundExisting ) {
						Subscription sub = new Subscription();
						sub.handler    =  this.OnMessage<T>;
						sub.type       =  typeof(T);
						sub.sender     =  sender;
						MessageRouter.Instance.Subscribe(sub);
						Subscriptions.Add(sub);
					}
					
					// Whether we have existing subscriptions or not, save the new handler
					// NOTE: This overwrites existing handlers!
					Handlers[typeof(T)] = handler;
				}
			}	
			/// <summary>
			/// Subscribe to all messages of the given type coming from the sender object and being heading to the receiver object.  The type, sender, and receiver are required.
			/// </summary>
			/// <param name="handler">Function to get called when the message is routed.</param>
			/// <param name="sender">Object sending the message.</param>
			/// <param name="receiver">Object receiving the message.</param>
			public void AddHandler<T>( Callback<T> handler, object sender, object receiver ) where T : Message {
				if ( MessageRouter.Instance != null ) {
					// Search for existing subscriptions
					bool foundExisting = false;
					for (int i = 0; i < Subscriptions.Count && !foundExisting; i++) {
						// Sender and receiver should match header but may be used to filter message
						if ( Subscriptions[i].type == typeof( T ) && Subscriptions[i].sender == sender && Subscriptions[i].receiver == receiver) {
							foundExisting = true;
						}
					}
					
					// If there are no existing subscriptions, hook up a new subscription
					if ( !foundExisting ) {
						Subscription sub = new Subscription();
						sub.handler    =  this.OnMessage<T>;
						sub.type       =  typeof(T);
						sub.sender     =  sender;
						sub.receiver   =  receiver;
						MessageRouter.Instance.Subscribe(sub);
						Subscriptions.Add(sub);
					}
					
					// Whether we have existing subscriptions or not, save the new handler
					// NOTE: This overwrites existing handlers!
					Handlers[typeof(T)] = handler;
				}
			}			
			
			/// <summary>
			/// Unsubscribe from all messages.
			/// </summary>
			public void RemoveAll() {
				foreach ( Subscription sub in Subscriptions ) {
					// Throws if the router has been destroyed and Instance is null.
					MessageRouter.Instance.Unsubscribe(sub);
				}
				Handlers.Clear();
				Subscriptions.Clear();
			}
			
			/// <summary>
			/// One router subscription per type. Handlers decides which callback runs.
			/// </summary>
			void OnMessage<T>( Message m ) where T : Message {
				System.Type type = typeof(T);
				bool foundClass = false;
				
				// Respond to all classes that "bubbles" up to the requested type
				if ( RestrictToType ) {
					System.Type iterateType = m.GetType();
					
					while ( !foundClass && iterateType != type ) {
						foundClass = Handlers.ContainsKey( iterateType );
						iterateType = iterateType.BaseType;
					}
				}
				
				// Look for actual requested type
				if ( !( foundClass || !Handlers.ContainsKey( typeof(T) ) ) ) {
					(Handlers[type] as Callback<T>)( m as T );
				}
			} // OnMessage<T>
		} // Handler
		
		//////////////////////////////////////////////////////
		// Message storage and timing
		//////////////////////////////////////////////////////
		
		// Store messages that get delivered at specific unity calls
		// Too many messages in a list will bog down performance!
		// Similarly, setting up too many windows for next-frame messages isn't advised
		// For long-term messages, send a message that can last a full frame more like a software interrupt
		protected class DelayedMessageList {
			
			// List of delayed messages
			private List<Message> list;
			
			// Next time or frame 
			private float nextMessageTime;
			private int nextMessageFrame;
			
			// Callback function
			private Callback routeMessage;
			
			// Create a new list with the given callback
			internal DelayedMessageList(Callback routerCb) {
				list = new List<Message>();
				nextMessageTime = float.PositiveInfinity;
				nextMessageFrame = -1;
				routeMessage = routerCb;
			}			
			
			// Add a new message to the end of the list
			public void Add(Message m) {
				// Ensure the queue is sorted for when it gets "sent"
				// By keeping track of the earliest time but using the latest frame,
				//  we shouldn't run into unexpected frame rollover issues
				UpdateNextMessageInfo(m);

				list.Add(m);
			}
			
			// Sends all messages in the queue that need to be sent
			public void SendDelayedMessages() {
				// Quick check on sent the messages we need
				if (nextMessageTime <= Time.time || (nextMessageFrame != -1 && nextMessageFrame <= Time.frameCount) ) {					
					nextMessageTime = float.PositiveInfinity;
					nextMessageFrame = -1;
				
					// Send all messages that can trip now
					for ( int i = 0; i < list.Count; ++i ) {
						// Removing an item shifts the later items down, so i steps back to avoid
						// skipping one.
						if ( ProcessDelayedMessage( list[i] ) ) {
							// De-queue message
							list.RemoveAt(i);
							--i;
						}
					}
				}
			}
			
			private void UpdateNextMessageInfo(Message m) {
				// Consider both time and frame timing
				// Choose priority for timing if specified
				if (m.header.deliveryTime != -1f ) {
					// A message with a delivery time is scheduled by time only. Otherwise it is
					// scheduled by frame. -1 means no pending frame.
					nextMessageTime = m.desiredArrivalTime < nextMessageTime ? m.desiredArrivalTime : nextMessageTime;
				} else {
					nextMessageFrame = (nextMessageFrame == -1 || m.desiredArrivalFrame < nextMessageFrame) ? m.desiredArrivalFrame : nextMessageFrame;
				}
			}
			
			private bool ProcessDelayedMessage(Message m) {
				bool delivered = false;
				if ( MessageIsDeliverable( m ) ) {
					routeMessage( m );
					delivered = true;
				} else {
					UpdateNextMessageInfo( m );
				}
				
				return delivered;
			}

			private bool MessageIsDeliverable(Message m) {
				bool deliverable = false;
				if ( m.header.deliveryTime != -1f ) {
					deliverable = ( m.desiredArrivalTime <= Time.time );
				} else {
					deliverable = ( m.desiredArrivalFrame <= Time.frameCount );
				}
				
				return deliverable;
			}
		}
	}
}
