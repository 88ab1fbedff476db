using System;
using UnityEngine;

namespace Welderix.Util {
    // Generic message delivery system for triggering actions
    // that have a receiver.
	[System.Serializable]
	public class Message {
        /// <summary>
        /// Stages to which delivery of a message may be sent.
        /// </summary>
        public enum DeliveryStage {
            Immediate = 0,
            FixedUpdate = 1,
            Update = 2,
            LateUpdate = 3,
            EndOfFrame = 4
        }

        /// <summary>
        /// Additional message data that also includes
        /// delivery parameters.
        /// </summary>
        [System.Serializable]
        public class Header {
            /// <summary>
            /// Only deliveryStage is serialized; sender, receiver, the receiver flag and the
            /// delivery time and frame are lost when the header is serialized, so they must be set
            /// again at runtime.
            /// </summary>
            [System.NonSerialized]
            public object sender;

            /// <summary>
            /// Intended receiver of the message, if applicable
            /// </summary>
            [System.NonSerialized]
            public object receiver;

            /// <summary>
            /// Flag indicating that a receiver may be required
            /// for receiving and responding to this message.
            /// </summary>
            [System.NonSerialized]
            public bool requireReceiver = false;

            /// <summary>
            /// Where in the frame update cycle should the message be handled.
            /// </summary>
            public DeliveryStage deliveryStage = DeliveryStage.Immediate;

            /// <summary>
            /// When all messages are to be delivered AFTER a certain time but before the next one occurs
            /// </summary>
            [System.NonSerialized]
            public float deliveryTime = -1.0f;

            /// <summary>
            /// When all messages are to be delivered AFTER a certain frame but before the next one occurs.
            /// </summary>
            [System.NonSerialized]
            public int deliveryFrame = -1;

            /// <summary>
            /// Each overload sets only the fields it names, leaving the rest at their defaults:
            /// Immediate stage, time -1 and frame -1.
            /// </summary>
            public Header() { }
            public Header(object s) { sender = s; }
            public Header(object s, object r) { sender = s; receiver = r; }
            public Header(DeliveryStage d) { deliveryStage = d; }
            public Header(object s, DeliveryStage d) { sender = s; deliveryStage = d; }
            public Header(object s, object r, DeliveryStage d) { sender = s; receiver = r; deliveryStage = d; }
            /// <summary>
            /// The float and int overloads are chosen by argument type, so Header(5) sets
            /// deliveryFrame while Header(5f) sets deliveryTime.
            /// </summary>
            public Header(float t) { deliveryTime = t; }
            public Header(object s, float t) { sender = s; deliveryTime = t; }
            public Header(object s, object r, float t) { sender = s; receiver = r; deliveryTime = t; }
            public Header(DeliveryStage d, float t) { deliveryStage = d; deliveryTime = t; }
            public Header(object s, DeliveryStage d, float t) { sender = s; deliveryStage = d; deliveryTime = t; }
            public Header(object s, object r, DeliveryStage d, float t) { sender = s; receiver = r; deliveryStage = d; deliveryTime = t; }
            public Header(int f) { deliveryFrame = f; }
            public Header(object s, int f) { sender = s; deliveryFrame = f; }
            public Header(object s, object r, int f) { sender = s; receiver = r; deliveryFrame = f; }
            public Header(DeliveryStage d, int f) { deliveryStage = d; deliveryFrame = f; }
            public Header(object s, DeliveryStage d, int f) { sender = s; deliveryStage = d; deliveryFrame = f; }
            public Header(object s, object r, DeliveryStage d, int f) { sender = s; receiver = r; deliveryStage = d; deliveryFrame = f; }
        }

        /// <summary>
        /// Shorthand factories that fix the delivery stage and leave the receiver null and the time
        /// and frame at -1.
        /// </summary>
        public static Message.Header UpdateHeader(object s) { return new Message.Header(s, Message.DeliveryStage.Update); }
        public static Message.Header ImmediateHeader(object s) { return new Message.Header(s, Message.DeliveryStage.Immediate); }
        public static Message.Header LateHeader(object s) { return new Message.Header(s, Message.DeliveryStage.LateUpdate); }
        public static Message.Header FixedHeader(object s) { return new Message.Header(s, Message.DeliveryStage.FixedUpdate); }
        public static Message.Header EndOfFrameHeader(object s) { return new Message.Header(s, Message.DeliveryStage.EndOfFrame); }

        public Header header;

        /// <summary>
        /// Runtime bookkeeping, kept out of serialization and visible only inside this assembly.
        /// </summary>
        [System.NonSerialized]
        internal float sentTime = -1.0f;

        [System.NonSerialized]
        internal float desiredArrivalTime = 0.0f;

        [System.NonSerialized]
        internal int sentFrame = -1;

        [System.NonSerialized]
        internal int desiredArrivalFrame = 0;

        /// <summary>
        /// The header is stored as given, so a null header stays null; ToString checks for that
        /// case.
        /// </summary>
        public Message(Header newHeader) { header = newHeader; }

        /// <summary>
        /// The parameterless constructor always creates a default header, so header is never null
        /// on this path.
        /// </summary>
        public Message() { header = new Header(); }

        /// <summary>
        /// Gives the runtime type name, then sender and receiver only when they are non-null, for
        /// example "Welderix.Util.Message From: A To: B".
        /// </summary>
        public override string ToString() {
            string s = GetType().ToString();

            if (header != null) {

                if (header.sender != null) {
                    s += " From: " + header.sender.ToString();
                }

                if (header.receiver != null) {
                    s += " To: " + header.receiver.ToString();
                }
            }

            return s;
        }
	}
}
