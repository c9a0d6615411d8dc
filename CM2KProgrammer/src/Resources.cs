/*
 * Each property reads its resource afresh on every access, copying the manifest stream into a new
 * byte array, so nothing is cached between calls.
 */
using System.IO;

namespace CM2KProgrammer
{
    /// <summary>
    /// The toolbar icons, each the bytes of a PNG embedded in the assembly from resources/.
    /// </summary>
    internal static class Resources
    {
        internal static byte[] icons8_add_file_100 => Get("icons8_add_file_100.png");
        internal static byte[] icons8_file_100 => Get("icons8_file_100.png");
        internal static byte[] icons8_save_100 => Get("icons8_save_100.png");
        internal static byte[] icons8_upload_100 => Get("icons8_upload_100.png");
        internal static byte[] icons8_download_100 => Get("icons8_download_100.png");
        internal static byte[] icons8_test_tube_100 => Get("icons8_test_tube_100.png");

        private static byte[] Get(string name)
        {
            // The name must match the manifest resource name exactly; for an unknown name
            // GetManifestResourceStream returns null, and CopyTo then throws
            // NullReferenceException.
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream(name))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
