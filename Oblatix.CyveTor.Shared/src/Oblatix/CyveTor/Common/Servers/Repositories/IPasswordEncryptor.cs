namespace Oblatix.CyveTor.Common.Servers.Repositories
{
    /// <summary>
    /// Turns passwords into the form they are stored in and back.
    /// </summary>
    public interface IPasswordEncryptor
    {
        string Encrypt(string password);

        string Decrypt(string encryptedPassword);
    }
}
