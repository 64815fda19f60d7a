/*
 * Reassembles PICL packets from BLE chunks. PushData appends bytes to one buffer, and each
 * GetNextPiclPacket call returns at most one finished packet, or null while more bytes are needed,
 * keeping any surplus for the next call. Three kinds of input are told apart: LZ4-compressed
 * frames come back decompressed, plain frames (a 16-byte identifier and a length) come back with
 * their header, and after a file-transfer header the data comes back raw. A malformed header
 * empties the buffer and throws.
 */
using GARVARO.MonitoringEngine;
using System.Linq;

namespace GARVARO.Ble;

public class PiclDataProcessor
{
    public enum PICLType
    {
        None, Full, Upload, UploadData
    }

    private MemoryStream _inputStream = new MemoryStream();
    /// <summary>
    /// True once a plain header has been checked and only its payload is still awaited, so the
    /// header is not parsed again.
    /// </summary>
    private bool _foundTheHeader = false;
    private byte[] _piclHeader = new byte[JSONPICLObject.HeaderLength];
    /// <summary>
    /// Holds the identifier of the last plain header, or the first 16 bytes of the last
    /// decompressed payload.
    /// </summary>
    private byte[] _piclGuid = new byte[16];
    private int _payloadLength = 0;
    /// <summary>
    /// No path in this class leaves Upload or UploadData; only an outside assignment ends upload
    /// mode.
    /// </summary>
    public PiclDataProcessor.PICLType HeaderType { get; set; } = PICLType.None;
    private byte[] _temporaryBuffer;

    public void PushData(byte[] data)
    {
        // Reads leave the position mid-buffer, so writing without seeking would overwrite bytes
        // not yet consumed.
        _inputStream.Seek(0, SeekOrigin.End);
        _inputStream.Write(data);
    }

    public byte[] GetNextPiclPacket(out string debugString)
    {
        byte[] outputBuffer = null;
        debugString = null;
        if (!_foundTheHeader)
        {
            if (_inputStream.Length >= _piclHeader.Length)
            {
                // Upload mode hands out every buffered byte unparsed, but only once at least a
                // header's worth of bytes has gathered.
                if (HeaderType == PICLType.Upload || HeaderType == PICLType.UploadData) //Must be some upload data. 
                {
                    HeaderType = PICLType.UploadData;
                    outputBuffer = new byte[_inputStream.Length];
                    _inputStream.Seek(0, SeekOrigin.Begin);
                    _inputStream.Read(outputBuffer, 0, (int)_inputStream.Length);
                    _inputStream.Position = 0;
                    _inputStream.SetLength(0);
                    return outputBuffer;
                }

                _inputStream.Seek(0, SeekOrigin.Begin);
                _inputStream.Read(_piclHeader, 0, _piclHeader.Length);
                // Compressed frame: two marker bytes, then an Int32 at offset 2 counting the
                // compressed bytes plus four, then the decompressed length at offset 6.
                if (_piclHeader[0] == 0x8F && _piclHeader[1] == 0x99)
                {
                    var compressedLength = BitConverter.ToInt32(_piclHeader, 2);
                    _payloadLength = BitConverter.ToInt32(_piclHeader, 6);
                    // The payload must hold at least the 16 bytes that are later copied into
                    // _piclGuid.
                    if (compressedLength < 4 || compressedLength > int.MaxValue - 10 || _payloadLength < _piclGuid.Length)
                    {
                        _inputStream.SetLength(0);
                        throw new Exception("Invalid packet length");
                    }
                    // Example: compressedLength 104 means 100 compressed bytes after the 10-byte
                    // header, so 110 bytes must be buffered. Until then null is returned and the
                    // header is parsed again on the next call.
                    if (_inputStream.Length < compressedLength + 6)
                    {
                        return null;
                    }
                    compressedLength -= 4;
                    var inputBuffer = new byte[compressedLength];
                    _inputStream.Seek(10, SeekOrigin.Begin);
                    _inputStream.Read(inputBuffer, 0, compressedLength);
                    outputBuffer = new byte[_payloadLength];
                    LZ4ps.LZ4Codec.Decode32(inputBuffer, 0, compressedLength, outputBuffer, 0, _payloadLength, true);
                    Buffer.BlockCopy(outputBuffer, 0, _piclGuid, 0, _piclGuid.Length);
                    HeaderType = PICLType.None;
                    // What follows the frame stays: the start of the next packet may have come with it.
                    var rest = _inputStream.ToArray()[(compressedLength + 10)..];
                    _inputStream.Position = 0;
                    _inputStream.SetLength(0);
                    _inputStream.Write(rest);
                    return outputBuffer;
                }
                // Plain frame: a 16-byte identifier followed by the payload length at offset 16.
                _payloadLength = BitConverter.ToInt32(_piclHeader, 16);
                if (_payloadLength < 0 || _payloadLength > int.MaxValue - _piclHeader.Length)
                {
                    _inputStream.SetLength(0);
                    throw new Exception("Invalid packet length");
                }
                Buffer.BlockCopy(_piclHeader, 0, _piclGuid, 0, _piclGuid.Length);
                if (_piclGuid.SequenceEqual(PacketIdentiferGUID.JSONIdentifierGUID))
                {
                    HeaderType = PICLType.Full;
                }
                else if (_piclGuid.SequenceEqual(PacketIdentiferGUID.JSONFileTransferGUID))
                {
                    HeaderType = PICLType.Upload;
                }
                else
                {
                    _inputStream.SetLength(0);
                    throw new Exception("Unknown packet identifier");
                }
                _foundTheHeader = true;
            }
            else
            {
                return null;
            }
        }

        // Example: with a payload length of 50, the packet is the header plus 50 bytes, and
        // nothing is returned until that many bytes are buffered.
        var outputLength = _piclHeader.Length + _payloadLength;
        if (_inputStream.Length >= outputLength)
        {
            if (outputBuffer == null)
            {
                outputBuffer = new byte[outputLength];
                Array.Copy(_piclHeader, outputBuffer, _piclHeader.Length);
                // With a zero payload the read is skipped, because the position already sits just
                // after the header from the earlier header read.
                if (_payloadLength > 0)
                {
                    _inputStream.Seek(_piclHeader.Length, SeekOrigin.Begin);
                    _inputStream.Read(outputBuffer, _piclHeader.Length, _payloadLength);
                }
            }
            _foundTheHeader = false;
            // The position now sits right after the packet, so this counts the bytes that already
            // belong to a following packet.
            int length = (int)(_inputStream.Length - _inputStream.Position);
            if (_temporaryBuffer == null || _temporaryBuffer.Length < length)
            {
                _temporaryBuffer = new byte[length];
            }
            if (length > 0)
            {
                _inputStream.Read(_temporaryBuffer, 0, length);
            }
            _inputStream.Position = 0;
            _inputStream.SetLength(0);
            if (length > 0)
            {
                _inputStream.Write(_temporaryBuffer, 0, length);
            }
            debugString = string.Empty;
            return outputBuffer;
        }
        return null;
    }
}
