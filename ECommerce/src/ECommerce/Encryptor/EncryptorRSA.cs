/*
 * Forwards every argument unchanged to Renberen's encrypter and returns its result, keeping the
 * same defaults of a 1024 key size and no multi-source support.
 */
namespace ECommerce.Encryptor
{
    /// <summary>
    /// The pages' name for Renberen.Encryptor.EncryptorRSA.
    /// </summary>
    public static class EncryptorRSA
    {
        public static string encrypter(string input, string cypherKey, int keySize = 1024, bool multisourceSupport = false)
        {
            return Renberen.Encryptor.EncryptorRSA.encrypter(input, cypherKey, keySize, multisourceSupport);
        }
    }
}
