// Stand-in for XNA's Microsoft.Xna.Framework.Media on the phone: the picture library, kept in the isolated store's "Saved Pictures" folder.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Microsoft.Phone;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Picture
    {
        internal Picture(string name) { Name = name; }
        public string Name { get; }
    }

    public sealed class MediaLibrary : IDisposable
    {
        internal const string Folder = "Saved Pictures";

        /// <summary>Saves a JPEG picture (the phone takes no other format) under its name, made
        /// safe as a file name, and prints one line.</summary>
        public Picture SavePicture(string name, Stream source)
        {
            var data = new MemoryStream();
            source.CopyTo(data);
            return SavePicture(name, data.ToArray());
        }

        public Picture SavePicture(string name, byte[] imageBuffer)
        {
            if (imageBuffer.Length < 2 || imageBuffer[0] != 0xFF || imageBuffer[1] != 0xD8)
                throw new InvalidOperationException("The picture is not a JPEG.");
            var file = new string(name.Select(c => char.IsLetterOrDigit(c) || c == '.' || c == '-' || c == '_' ? c : '_').ToArray());
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectory(Folder);
                using (var stream = store.CreateFile(Folder + "/" + file)) stream.Write(imageBuffer, 0, imageBuffer.Length);
            }
            PhoneOutput.Print($"MediaLibrary.SavePicture {name} ({imageBuffer.Length} bytes)");
            return new Picture(name);
        }

        public void Dispose() { }
    }
}
