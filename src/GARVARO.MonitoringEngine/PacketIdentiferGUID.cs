namespace GARVARO.MonitoringEngine
{
    public readonly struct PacketIdentiferGUID
    {
        /// <summary>
        /// Arrays are shared and writable, so callers must not modify them.
        /// </summary>
        public static readonly byte[] JSONIdentifierGUID = new byte[] { 179, 236, 9, 154, 34, 146, 72, 250, 131, 208, 6, 132, 11, 201, 145, 2 };
        public static readonly byte[] JSONFileTransferGUID = new byte[] { 205, 180, 105, 128, 127, 213, 76, 235, 134, 50, 89, 19, 98, 97, 139, 144 };
    }
} // end
