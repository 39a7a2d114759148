using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace MQTTBrokerService.GatewayOnboarding;

/// <summary>
/// Decrypts network environment configuration files encrypted with AES-256 (CFB-128, no padding).
/// Format: "V1-" prefix + base64(IV || ciphertext)
/// </summary>
public static class NetworkEnvironmentDecryptor
{
    // 32-byte AES-256 key
    private static readonly byte[] Key = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

    public static byte[] Decrypt(byte[] encryptedData)
    {
        // Three bytes is only the prefix length; the IV length is checked after decoding.
        if (encryptedData is null || encryptedData.Length < 3)
            throw new ArgumentException("Encrypted data is null or too short", nameof(encryptedData));

        // Decode as UTF-8 to check for V1- prefix
        string dataString = Encoding.UTF8.GetString(encryptedData);
        
        if (!dataString.StartsWith("V1-"))
            throw new ArgumentException("Data does not start with 'V1-' prefix", nameof(encryptedData));

        // Remove prefix and decode base64
        string base64Part = dataString.Substring(3);
        // Throws FormatException when the text after the prefix is not valid base64.
        byte[] combinedData = Convert.FromBase64String(base64Part);

        // A payload of exactly 16 bytes passes and yields an empty plaintext.
        if (combinedData.Length < 16)
            throw new ArgumentException("Decoded data is too short to contain IV", nameof(encryptedData));

        // Extract IV (first 16 bytes) and ciphertext (remainder)
        byte[] iv = new byte[16];
        Array.Copy(combinedData, 0, iv, 0, 16);

        byte[] ciphertext = new byte[combinedData.Length - 16];
        Array.Copy(combinedData, 16, ciphertext, 0, ciphertext.Length);

        // CFB decryption built manually on top of ECB block encryption
        using (var aes = Aes.Create())
        {
            aes.Key = Key;
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.None;

            byte[] plaintext = new byte[ciphertext.Length];
            byte[] previousBlock = new byte[16];
            Array.Copy(iv, previousBlock, 16);

            // CFB runs the block cipher forward in both directions, so the keystream comes from an
            // encryptor even when decrypting.
            using (var decryptor = aes.CreateEncryptor())
            {
                for (int i = 0; i < ciphertext.Length; i += 16)
                {
                    // Encrypt the IV/previous block with ECB mode to get the keystream
                    byte[] keystream = new byte[16];
                    // Each keystream block is the encryption of the previous ciphertext block, or
                    // of the IV for the first, so blocks must be processed in order.
                    decryptor.TransformBlock(previousBlock, 0, 16, keystream, 0);

                    // XOR the keystream with the ciphertext to get plaintext
                    int blockLength = Math.Min(16, ciphertext.Length - i);
                    // A final short block uses only as many keystream bytes as remain, so
                    // plaintext length always equals ciphertext length. For example, 40 ciphertext
                    // bytes are handled as blocks of 16, 16 and 8.
                    for (int j = 0; j < blockLength; j++)
                    {
                        plaintext[i + j] = (byte)(ciphertext[i + j] ^ keystream[j]);
                    }

                    // Update previous block for next iteration (this is the ciphertext we just decrypted)
                    Array.Copy(ciphertext, i, previousBlock, 0, Math.Min(16, blockLength));
                }
            }

            return plaintext;
        }
    }

    public static string DecryptToString(byte[] encryptedData)
    {
        byte[] plaintext = Decrypt(encryptedData);
        return Encoding.UTF8.GetString(plaintext);
    }

    public static JsonDocument DecryptToJson(byte[] encryptedData)
    {
        string plaintext = DecryptToString(encryptedData);
        // The caller owns the returned JsonDocument and must dispose it.
        return JsonDocument.Parse(plaintext);
    }
}
