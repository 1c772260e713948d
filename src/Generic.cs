using System;
using System.Text;
using System.IO;

namespace MIVETRO.Web
{
    //常用的方法
    internal static class Generic
    {
        /// <summary>
        /// Converts a byte array to a string using a given encoding
        /// </summary>
        /// <param name="data">Byte array to convert</param>
        /// <param name="encoding">Encoding to use in conversion</param>
        /// <returns>String made up from the data</returns>
        public static string GetText(byte[] data, Encoding encoding)
        {
            using (MemoryStream readStream = new MemoryStream(data))
            {
                using (StreamReader reader = new StreamReader(readStream, encoding))
                {
                    return reader.ReadToEnd();
                }
            }
        }     
    }
}
