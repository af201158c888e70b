/*
 * Reads the assembly's embedded resource into resourceBytes once, when StringTable is first used;
 * the resource name is the assembly name written twice in a row.
 */
namespace AppCore
{
    internal sealed class StringTable
    {
        internal static readonly byte[] resourceBytes;

        static StringTable()
        {
            if (resourceBytes != null)
            {
                return;
            }

            var oAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            var resourceStream = oAssembly.GetManifestResourceStream(oAssembly.GetName().Name + oAssembly.GetName().Name);

            resourceBytes = StreamBytesReader.ReadAll(resourceStream);
        }

        /// <summary>
        /// The hidden table is not decoded: each entry stands as "#" and its number.
        /// </summary>
        internal static string GetString(int iIndex)
        {
            return "#" + iIndex;
        }
    }

    internal sealed class StreamBytesReader
    {
        internal static byte[] ReadAll(System.IO.Stream oStream)
        {
            var oBuffer = new System.IO.MemoryStream();
            oStream.CopyTo(oBuffer);
            return oBuffer.ToArray();
        }
    }


}
