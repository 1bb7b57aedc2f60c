/*
 * Signs a text file in place with a keyed SHA-1 hash. ComputeHash reads the whole file and takes
 * both the key and the text as UTF-8. It hashes that text without its final character and without
 * carriage returns, then writes the uppercase hex digest starting over the file's last byte. The
 * read and write steps report integer status codes instead of throwing. DllExportAttribute only
 * stores an export name and a calling convention.
 */
using System;
using System.IO;
using System.Text;
using RGiesecke.DllExport;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;


namespace psHMAC
{
    static class psHMAC
    {

        /// <summary>
        /// Returns 0 on success, 1 if the file cannot be read, 2 on an IOException while writing,
        /// and 3 when nothing remains to hash, which happens when the file less its final
        /// character holds only carriage returns or nothing.
        /// </summary>
        [DllExport("ComputeHash", CallingConvention.StdCall)]
        private static int ComputeHash(String hashKey, String FilePath)
        {
            //Storage for content
            byte[] contentOrig = null;
            byte[] content = null;
            String contentInSTR = null;
            //Array for the hash
            byte[] computedHash;
            TextReader tr = null;
            //Try to open file
            try
            {
                tr = new StreamReader(FilePath);
                contentInSTR = tr.ReadToEnd();
                tr.Close();
            }
            catch(Exception)
            {
                if (tr != null)
                {
                    tr.Close();
                }
                return 1;
            }
            //Convert file
            UTF8Encoding encoding = new UTF8Encoding();
            //Hash key init
            byte[] hashByteKey = encoding.GetBytes(hashKey);
            //HMAC creation
            HMACSHA1 hmac = new HMACSHA1(hashByteKey);
            //Convert String to Array of bytes
            contentOrig = encoding.GetBytes(contentInSTR.Length > 0 ? contentInSTR.Substring(0, contentInSTR.Length - 1) : "");
            //Because of .Substring the last character of the file is not converted
            int i = 0;
            // i2 is the length content will have after the next kept byte, so content grows one
            // byte at a time and stays null until a byte is kept.
            int i2 = 1;
            //Loop removes all \r
            for (i = 0; i <= ((contentOrig.Length - 1)); i++)
            {
                //If single \r is found it will be excluded
                if (contentOrig[i] != '\r')
                {
                    Array.Resize(ref content, i2);
                    content[i2 - 1] = contentOrig[i];
                    i2++;
                }
            }
            //Exception control - if nothing is left to hash, such as with an empty line or a single space
            if (content != null)
            {
                // Example: a file holding "ab\r\nc" is hashed as the bytes of "ab\n".
                computedHash = hmac.ComputeHash(content);
                String s = BitConverter.ToString(computedHash).Replace("-", "");
                FileStream fs = null;
                try
                {
                    byte[] asciiBytes = null;
                    asciiBytes = Encoding.ASCII.GetBytes(s);
                    fs = new FileStream(FilePath, FileMode.Open);
                    // The 20-byte digest becomes 40 hex characters, and writing them from the last
                    // byte replaces that byte and extends the file by 39 bytes.
                    long hashPosition = fs.Length - 1;
                    //Write caluclated HMAC hash to it's last line
                    fs.Seek(hashPosition, SeekOrigin.Begin);
                    fs.Write(asciiBytes, 0, asciiBytes.Length);
                    fs.Close();
                }
                catch (IOException)
                {
                    if (fs != null)
                    {
                        fs.Close();
                    }
                    return 2;
                }
                return 0;
            }
            //if nothing is left to hash a 3 is returned
            return 3;
        }//End of ComputeHash()
    }//End of Class
}


namespace RGiesecke.DllExport
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    class DllExportAttribute : System.Attribute
    {
        #region Public properties
        CallingConvention _callingConvention;
        public CallingConvention CallingConvention
        {
            get { return _callingConvention; }
            set { _callingConvention = value; }
        }
        String _exportName;
        public String ExportName
        {
            get { return _exportName; }
            set { _exportName = value; }
        }
        #endregion

        #region Construction
        public DllExportAttribute()
        {
        }
        /// <summary>
        /// A name alone selects StdCall.
        /// </summary>
        public DllExportAttribute(String exportName)
            : this(exportName, CallingConvention.StdCall)
        {
        }

        public DllExportAttribute(String exportName, CallingConvention callingConvention)
        {
            ExportName = exportName;
            CallingConvention = callingConvention;
        }
        #endregion
    }
}
