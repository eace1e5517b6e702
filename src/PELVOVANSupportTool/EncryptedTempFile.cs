using System;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// The output of a stream source, kept in a temporary file that is encrypted with a key held only
/// in memory for this run, so the collected data does not lie readable in the temporary folder.
/// SetPath writes the decrypted data to its place in the package; Dispose deletes the file.
/// </summary>
internal sealed class EncryptedTempFile : ObservableSource
{
    private static readonly byte[] key = CreateKey();

    private string name;
    private string title;
    private string description;
    private string tempPath;
    private byte[] iv;

    /// <param name="name">The name; when it is an extension such as ".zip" it is added to the file name the data is written to.</param>
    /// <param name="title">The title of the data.</param>
    /// <param name="description">The text describing the data.</param>
    public EncryptedTempFile(string name, string title, string description)
    {
        this.name = name;
        this.title = title;
        this.description = description;
        this.tempPath = Path.GetTempFileName();
    }

    public override string GetName()
    {
        return this.name;
    }

    public override string GetTitle()
    {
        return this.title;
    }

    public override string GetPath()
    {
        return this.description;
    }

    /// <summary>
    /// Opens the temporary file for writing; what is written is encrypted. Disposing the stream
    /// closes the file.
    /// </summary>
    public Stream OpenEncryptStream()
    {
        SymmetricAlgorithm algorithm = Aes.Create();
        algorithm.Key = key;
        algorithm.GenerateIV();
        this.iv = algorithm.IV;
        FileStream file = new FileStream(this.tempPath, FileMode.Create, FileAccess.Write);
        return new CryptoStream(file, algorithm.CreateEncryptor(), CryptoStreamMode.Write);
    }

    /// <summary>
    /// Writes the decrypted data to the given file, with the name added when it is an extension.
    /// </summary>
    public override void SetPath(string path)
    {
        if (this.name != null && this.name.StartsWith(".") && !path.EndsWith(this.name, StringComparison.OrdinalIgnoreCase))
            path += this.name;
        Report(string.Format(LocalizedStrings.LocalizedMessage29(), Path.GetFileName(path)), 1, 1);
        using (SymmetricAlgorithm algorithm = Aes.Create())
        {
            algorithm.Key = key;
            algorithm.IV = this.iv;
            using (FileStream input = new FileStream(this.tempPath, FileMode.Open, FileAccess.Read))
            using (CryptoStream decrypted = new CryptoStream(input, algorithm.CreateDecryptor(), CryptoStreamMode.Read))
            using (FileStream output = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                decrypted.CopyTo(output);
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (this.tempPath != null)
        {
            try
            {
                File.Delete(this.tempPath);
            }
            catch (Exception)
            {
                // A file still in use stays behind in the temporary folder.
            }
            this.tempPath = null;
        }
        base.Dispose(disposing);
    }

    private static byte[] CreateKey()
    {
        using (SymmetricAlgorithm algorithm = Aes.Create())
        {
            algorithm.GenerateKey();
            return algorithm.Key;
        }
    }
}
