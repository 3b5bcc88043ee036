using System;
using System.Collections.Generic;

namespace RennoZa.App.DataTypes
{
    // Data for disconnecting video from a call
    public class DisconnectVideoData
    {
        // call id of the call to have video removed
        public String call_id;

        // Id's that need to be disconnected
        public List<IntPtr> vidList;

        /// <summary>
        /// Fields are filled in by the caller.
        /// </summary>
        public DisconnectVideoData()
        {

        }
    }

    // Data for the wav file player
    public class WavPlayerData
    {
        /// <summary>
        /// Callbacks may be null; callers must check before invoking.
        /// </summary>
        public Int32 Player_id;                     // ID of this player
        public String Call_id;                      // ID of the call if available
        public Action PlayStarted;                  // Action to be taken when a play has started
        public Action PlayStopped;                  // Action to be taken when a play has stopped

        // default constructor
        public WavPlayerData()
        {

        }
    }
}
