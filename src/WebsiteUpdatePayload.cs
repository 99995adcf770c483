/*
 * Rejects a downloaded update file unless it exists, is at least 1024 bytes, begins with the MZ
 * executable header, is a .NET assembly named PubgTool and has a product version that parses;
 * every rejection is an InvalidDataException.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace PubgTool
{
    internal static class WebsiteUpdatePayload
    {
        internal static void Validate(string file)
        {
            if (!File.Exists(file)) throw new InvalidDataException("ملف التحديث غير موجود.");
            // Files shorter than 1024 bytes fail before any byte is read; the two ReadByte calls
            // then check the header bytes in order.
            using (FileStream stream = File.OpenRead(file))
                if (stream.Length < 1024L || stream.ReadByte() != 0x4D || stream.ReadByte() != 0x5A)
                    throw new InvalidDataException("رابط الموقع لم يُرجع ملف تحديث صالحًا. لم يتم تغيير البرنامج الحالي.");
            AssemblyName identity;
            try { identity = AssemblyName.GetAssemblyName(file); }
            catch (Exception error) when (error is BadImageFormatException || error is FileLoadException)
            { throw new InvalidDataException("ملف التحديث تالف أو غير متوافق.", error); }
            Version version;
            // The name match is case-sensitive, and the parsed version is not compared against
            // anything.
            if (!string.Equals(identity.Name, "PubgTool", StringComparison.Ordinal) ||
                !Version.TryParse(FileVersionInfo.GetVersionInfo(file).ProductVersion, out version))
                throw new InvalidDataException("الملف الذي تم تحميله لا يخص PUBG TOOL.");
        }
    }
}
