/*
 * Filters Unity console logging by bit-flag channels. Each Channel value is one bit,
 * ActiveChannels holds the enabled bits, and Log writes, prefixed with the seconds since startup,
 * only when the message's channel overlaps those bits.
 */
using UnityEngine;

namespace Welderix.Util {
    public class Debug {
        public enum Channel {
            Error = 1 << 0,
            Server = 1 << 1,
            Client = 1 << 2,
            UI = 1 << 3,
            Combat = 1 << 4,
            Messages = 1 << 5,
            Simulation = 1 << 6,
            Database = 1 << 7,
            Missions = 1 << 8,
            /// <summary>
            /// All sets every bit, so enabling it turns on every channel.
            /// </summary>
            All = ~0
        }


        /// <summary>
        /// Starts at zero, so nothing is logged, not even Error, until EnableChannel runs.
        /// </summary>
        public static int ActiveChannels = 0;

        public static void EnableChannel( Channel channel ) {
            ActiveChannels |= (int)channel;
        }

        public static void DisableChannel( Channel channel ) {
            ActiveChannels &= ~(int)channel;
        }

        /// <summary>
        /// Messages without a channel go to Error.
        /// </summary>
        public static void Log( object message ) {
            Log( message, Channel.Error );
        }

        public static void Log( object message, Channel channel ) {
            if ( ( ( ActiveChannels & (int)channel ) != 0 ) ) {
                UnityEngine.Debug.Log( "(" + Time.realtimeSinceStartup + ") " + message );
            }
        }

        public static void Log( object message, Object context ) {
            Log( message, context, Channel.Error );
        }

        public static void Log( object message, Object context, Channel channel ) {
            if ( ( ( ActiveChannels & (int)channel ) != 0 ) ) {
                UnityEngine.Debug.Log( "(" + Time.realtimeSinceStartup + ") " + message, context );
            }
        }
    }

}
