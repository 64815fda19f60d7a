// Stand-in for the lz4net package's LZ4ps codec, which is not served here: the two block calls
// this app makes, handed on to K4os.Compression.LZ4.
namespace LZ4ps;

public static class LZ4Codec
{
    /// <summary>
    /// Compresses the bytes into one LZ4 block.
    /// </summary>
    public static byte[] Encode32(byte[] input, int inputOffset, int inputLength)
    {
        var output = new byte[K4os.Compression.LZ4.LZ4Codec.MaximumOutputSize(inputLength)];
        int length = K4os.Compression.LZ4.LZ4Codec.Encode(input, inputOffset, inputLength, output, 0, output.Length);
        return output.AsSpan(0, length).ToArray();
    }

    /// <summary>
    /// Decompresses one LZ4 block into output; returns the decoded length. With
    /// knownOutputLength the block must fill exactly outputLength bytes.
    /// </summary>
    public static int Decode32(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength, bool knownOutputLength)
    {
        int length = K4os.Compression.LZ4.LZ4Codec.Decode(input, inputOffset, inputLength, output, outputOffset, outputLength);
        if (length < 0 || (knownOutputLength && length != outputLength))
        {
            throw new ArgumentException("LZ4 block is corrupt");
        }
        return length;
    }
}
