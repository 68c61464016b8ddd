/*
 * Checks SecurityUtil.FastEncrypt and FastDecrypt on in-memory streams that hold a short ASCII
 * string. The tests fix the format: the output is three bytes longer than the input, and each byte
 * after the first three is the matching input byte XORed with 165. Decrypting that output gives
 * back the original bytes.
 */
using System.Text;
using System.IO;
using SharpUnit;

public class SecurityUtil_Test : TestCase
{
    private ASCIIEncoding encoding;
    
    public SecurityUtil_Test()
    {
    }
    
    public override void SetUp ()
    {
        // Recreated for each test in SetUp and dropped again in TearDown.
        encoding = new ASCIIEncoding();
    }
    
    public override void TearDown ()
    {
        encoding = null;
    }

    /** tests the FastEncrypt function to make sure the resulting stream is three bytes longer than the original stream.
    */
    [UnitTest]
    public void TestEncodedStreamIsLongerThanOriginalStream()
    {
        byte[] bytes = encoding.GetBytes("This is a test");
        MemoryStream fromStream = new MemoryStream(bytes);
        // Capacity is only a starting size; ToArray returns what was written, so the length check
        // tests FastEncrypt and not the capacity.
        MemoryStream toStream = new MemoryStream(bytes.Length + 3);
        SecurityUtil.FastEncrypt(fromStream, toStream);

        byte[] secureBytes = toStream.ToArray();
        // "This is a test" is 14 ASCII bytes, so 17 are expected.
        Assert.Equal(bytes.Length + 3, secureBytes.Length);

        //free resources
        fromStream.Dispose();
        toStream.Dispose();
        fromStream = null;
        toStream = null;
    }

    /** tests the FastEncrypt function to make sure the provided stream is encoded
    */
    [UnitTest]
    public void TestEncodedStreamIsEncoded()
    {
        byte[] bytes = encoding.GetBytes("This is a test");
        MemoryStream fromStream = new MemoryStream(bytes);
        MemoryStream toStream = new MemoryStream(bytes.Length + 3);
        SecurityUtil.FastEncrypt(fromStream, toStream);
        
        byte[] secureBytes = toStream.ToArray();
        Assert.Equal(bytes.Length + 3, secureBytes.Length);

        for(int i=0; i<bytes.Length; i++)
        {
            byte b = bytes[i];
            // The first three output bytes are skipped; from there on, input byte i sits at output
            // index i + 3, XORed with 165.
            byte sb = (byte)(secureBytes[i+3] ^ (byte)165);
            Assert.Equal(b, sb, "element " + i + " didn't match, wants " + b + " got " + sb);
        }

        //free resources
        fromStream.Dispose();
        toStream.Dispose();
        fromStream = null;
        toStream = null;
    }

    /** tests the FastDecrypt function to make sure the provided stream can be decoded
    */
    [UnitTest]
    public void TestDecodedStreamMatchesOriginalStream()
    {
        byte[] bytes = encoding.GetBytes("This is a test");
        MemoryStream fromStream = new MemoryStream(bytes);
        MemoryStream secureStream = new MemoryStream(bytes.Length + 3);
        MemoryStream decodedStream = new MemoryStream(bytes.Length);
        SecurityUtil.FastEncrypt(fromStream, secureStream);
        // Writing left the stream positioned at its end; rewinding lets FastDecrypt read from the
        // first byte.
        secureStream.Seek(0, SeekOrigin.Begin);
        SecurityUtil.FastDecrypt(secureStream, decodedStream);
        
        byte[] decodedBytes = decodedStream.ToArray();
        // Decrypting drops the three extra bytes: 17 in, 14 out.
        Assert.Equal(bytes.Length, decodedBytes.Length);

        for(int i=0; i<bytes.Length; i++)
        {
            byte b = (byte)bytes[i];
            byte db = (byte)decodedBytes[i];
            Assert.Equal(b, db, "element " + i + " didn't match, wants " + b + " got " + db);
        }

        //free resources
        fromStream.Dispose();
        secureStream.Dispose();
        decodedStream.Dispose();
        fromStream = null;
        secureStream = null;
        decodedStream = null;
    }

}
