// Stand-in for System.Data.Linq.Binary: the bytes of a binary column such as the row version.
namespace System.Data.Linq
{
    public sealed class Binary
    {
        private readonly byte[] _bytes;

        public Binary(byte[] value)
        {
            _bytes = (byte[])value.Clone();
        }

        public byte[] ToArray()
        {
            return (byte[])_bytes.Clone();
        }
    }
}
