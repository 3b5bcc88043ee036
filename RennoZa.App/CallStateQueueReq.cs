namespace RennoZa.App
{
    namespace DataTypes
    {
        /// <summary>
        /// Kind of request queued for the call state worker (aciThreadWork).
        /// </summary>
        public enum CallStateQueueReq
        {
            callUpdate,
            callChange,
            vidConnect,
            vidDisconnect
        }
    }
}
