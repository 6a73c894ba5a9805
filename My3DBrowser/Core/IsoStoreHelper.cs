/*
 * Extension methods that copy a file bundled in the app package, opened through TitleContainer,
 * into isolated storage under the same name. The copy is skipped when the file already exists,
 * unless replace is true. The text variant reads the whole file as a string and writes it back as
 * UTF-8. The binary variant copies it in chunks of at most 512 bytes.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;

namespace My3DBrowser.Core
{
    public static class IsoStoreHelper
    {
        public static void CopyTextFile(this IsolatedStorageFile isf, string filename, bool replace = false)
        {
            if (!isf.FileExists(filename) || replace)
            {
                using (var stream = new StreamReader(Microsoft.Xna.Framework.TitleContainer.OpenStream(filename)))
                using (var file = isf.CreateFile(filename))
                {
                    string text = stream.ReadToEnd();
                    // Whatever encoding StreamReader detected on input, the stored copy is always
                    // UTF-8.
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    file.Write(bytes, 0, bytes.Length);
                }
            }
        }

        public static void CopyBinaryFile(this IsolatedStorageFile isf, string filename, bool replace = false)
        {
            if (!isf.FileExists(filename) || replace)
            {
                using (var reader = new BinaryReader(Microsoft.Xna.Framework.TitleContainer.OpenStream(filename)))
                using (var file = isf.CreateFile(filename))
                {
                    bool done = false;
                    long length = reader.BaseStream.Length;
                    int bufferSize = 512;
                    while (!done)
                    {
                        // Final chunk. For a 1300-byte file, two passes write 512 bytes each,
                        // length drops to 276 and 276 bytes are written, then length goes to -236
                        // and the loop ends; a zero-length file writes 0 bytes once.
                        if (length < 512)
                        {
                            bufferSize = System.Convert.ToInt32(length);
                            file.Write(reader.ReadBytes(bufferSize), 0, bufferSize);
                        }
                        else
                        {
                            file.Write(reader.ReadBytes(bufferSize), 0, bufferSize);
                        }
                        length -= 512;
                        if (length <= 0)
                        {
                            done = true;
                        }
                    }
                }
            }
        }
    }
}
