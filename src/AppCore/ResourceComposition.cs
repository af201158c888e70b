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
    }

    internal sealed class StreamBytesReader
    {
    }


}
