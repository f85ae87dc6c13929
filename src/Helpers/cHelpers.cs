/*
 * Converts text to and from Base64 through UTF-8 bytes.
 */
using System;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;


namespace TorsaRen.Helpers
{
    public class cHelpers
    {
        public static string base64Encode(string data)
        {
            try
            {
                byte[] encData_byte = System.Text.Encoding.UTF8.GetBytes(data);
                return Convert.ToBase64String(encData_byte);
            }
            catch (Exception e)
            {
                throw new Exception("Error in base64Encode" + e.Message);
            }
        }

        /// <summary>
        /// Input that is not valid Base64 fails inside FromBase64String. Both methods rethrow any
        /// failure as a plain Exception whose message is the prefix joined directly to the inner
        /// message, and the original is not kept as InnerException.
        /// </summary>
        public static string base64Decode(string data)
        {
            try
            {
                byte[] encData_byte = Convert.FromBase64String(data);
                return System.Text.Encoding.UTF8.GetString(encData_byte);
            }
            catch (Exception e)
            {
                throw new Exception("Error in base64Decode" + e.Message);
            }
        }

    }
}
