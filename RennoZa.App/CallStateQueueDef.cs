using System;

namespace RennoZa.App
{
    namespace DataTypes
    {
        /// <summary>
        /// One queued request: the request type plus at most one payload, chosen by which
        /// constructor was used; the other payloads stay null or zero.
        /// </summary>
        public class CallStateQueueDef
        {
            /// <summary>
            /// Public and writable, so it can differ from the type given at construction.
            /// </summary>
            public CallStateQueueReq reqType;

            // Data used for Call state changes
            private AppCallInfo callData;

            // Data used for connect request
            private ConnectVideoData conVidData;

            // Data used for disconnect request
            private DisconnectVideoData disVidData;

            // Data defining a manipulation using a video data ptr
            private IntPtr vidPtr;

            // Private default ctor
            private CallStateQueueDef() { }

            // Default constructor
            public CallStateQueueDef(CallStateQueueReq newType)
            {
                // Request with no payload; every data accessor returns null or IntPtr.Zero.
                reqType = newType;
                callData = null;
                conVidData = null;
                disVidData = null;
                vidPtr = IntPtr.Zero;
            }

            // Call state req constructor
            public CallStateQueueDef(CallStateQueueReq newType, AppCallInfo newData)
            {
                // Call state change; only CallData is set.
                reqType = newType;
                callData = newData;
                conVidData = null;
                disVidData = null;
                vidPtr = IntPtr.Zero;
            }

            // Connect Video req constructor
            public CallStateQueueDef(CallStateQueueReq newType, ConnectVideoData newData)
            {
                // Connect video request; only ConVidData is set.
                reqType = newType;
                callData = null;
                conVidData = newData;
                disVidData = null;
                vidPtr = IntPtr.Zero;
            }

            // Disconnect Video req constructor
            public CallStateQueueDef(CallStateQueueReq newType, DisconnectVideoData newData)
            {
                // Disconnect video request; only DisVidData is set.
                reqType = newType;
                callData = null;
                conVidData = null;
                disVidData = newData;
                vidPtr = IntPtr.Zero;
            }

            // Video pointer req constructor
            public CallStateQueueDef(CallStateQueueReq newType, IntPtr newData)
            {
                // Request carrying a raw video pointer; only VidPtr is set.
                reqType = newType;
                callData = null;
                conVidData = null;
                disVidData = null;
                vidPtr = newData;
            }


            // Get type
            public CallStateQueueReq ReqType
            {
                get { return reqType; }
            }

            // Get data
            public AppCallInfo CallData
            {
                get { return callData; }
            }

            // Get data
            public ConnectVideoData ConVidData
            {
                get { return conVidData; }
            }

            // Get data
            public DisconnectVideoData DisVidData
            {
                get { return disVidData; }
            }

            // Get pointer
            public IntPtr VidPtr
            {
                get { return vidPtr; }
            }
            
        }
    }
}
