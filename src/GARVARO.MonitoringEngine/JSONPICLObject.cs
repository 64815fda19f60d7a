using GARVARO.MonitoringEngine.Protocol.PICL;
using PrintEngine.Common.Framework;

namespace GARVARO.MonitoringEngine
{
    /// <summary>
    /// One PICL message. Each member is one kind of message; a packet carries the members it
    /// needs and leaves the others out. Replies to a get carry the request's RequestId.
    /// </summary>
    public class JSONPICLObject : JsonDataContractBase<JSONPICLObject>
    {
        public Guid? RequestId { get; set; }
        public BootRequest BootRequest { get; set; }
        public List<PropertyGetResponse> BootProperties { get; set; }
        public List<PICLProperty> PropertyGetRequests { get; set; }
        public List<PropertySetRequest> PropertySetRequests { get; set; }
        public List<PICLProperty> PropertySubscribeRequests { get; set; }
        public List<PropertyGetResponse> PropertyGetResponses { get; set; }
        public List<PropertyGetResponse> PropertyChangeNotices { get; set; }
        public DirectoryBrowseRequest DirectoryBrowseRequest { get; set; }
        public DirectoryBrowseResponse DirectoryBrowseResponse { get; set; }
        public FileUpload Upload { get; set; }
        public FileDownload Download { get; set; }
        public FileDelete Delete { get; set; }
        public PrintData PrintData { get; set; }

        /// <summary>
        /// The message as a packet: the 16-byte type guid (PacketIdentiferGUID), the body length
        /// as a little-endian Int32, then the JSON.
        /// </summary>
        public byte[] ToPacket(byte[] identifierGuid)
        {
            var body = SerializeToJson();
            var packet = new byte[HeaderLength + body.Length];
            Buffer.BlockCopy(identifierGuid, 0, packet, 0, 16);
            BitConverter.TryWriteBytes(new Span<byte>(packet, 16, 4), body.Length);
            Buffer.BlockCopy(body, 0, packet, HeaderLength, body.Length);
            return packet;
        }

        /// <summary>
        /// True when the bytes start with a packet header rather than with the JSON itself.
        /// </summary>
        public static bool HasPacketHeader(byte[] bytes)
        {
            return bytes.Length >= HeaderLength
                && (bytes.AsSpan(0, 16).SequenceEqual(PacketIdentiferGUID.JSONIdentifierGUID)
                    || bytes.AsSpan(0, 16).SequenceEqual(PacketIdentiferGUID.JSONFileTransferGUID));
        }
    }

    public class BootRequest
    {
        public string DriverName { get; set; }
        public string PasswordInterface { get; set; }
        public Guid SessionId { get; set; }
    }

    public class DirectoryBrowseRequest
    {
        public string Location { get; set; }
    }

    /// <summary>
    /// The full paths of the files and folders directly inside Location.
    /// </summary>
    public class DirectoryBrowseResponse
    {
        public string Location { get; set; }
        public List<string> DirectoryFiles { get; set; }
    }

    /// <summary>
    /// The printer sends a file to the app. The app's request names the file; the printer's
    /// answer is a file-transfer packet with the Size, followed by that many raw bytes, or a
    /// plain packet without Size when it has no such file.
    /// </summary>
    public class FileUpload
    {
        public string FileName { get; set; }
        public bool Lock { get; set; }
        public long? Size { get; set; }
    }

    /// <summary>
    /// The app sends a file to the printer: a file-transfer packet, then Size raw bytes.
    /// </summary>
    public class FileDownload
    {
        public string FileName { get; set; }
        public string Location { get; set; }
        public long Size { get; set; }
        public string Hash { get; set; }
    }

    public class FileDelete
    {
        public string FileName { get; set; }
    }

    /// <summary>
    /// Print data: a file-transfer packet, then Size raw bytes. With IsStore the data starts with
    /// the store command (a plain packet with IsStore and no Size) and the document's header, and
    /// the printer keeps the document under its name.
    /// </summary>
    public class PrintData
    {
        public long? Size { get; set; }
        public bool IsStore { get; set; }
    }
}
