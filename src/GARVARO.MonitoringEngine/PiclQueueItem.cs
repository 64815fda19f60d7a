namespace GARVARO.MonitoringEngine
{
    public class PiclQueueItem
    {
        public byte[] bytes;
        /// <summary>
        /// Null when the bytes are not a file.
        /// </summary>
        public string fileName = null;

    } // end
}
