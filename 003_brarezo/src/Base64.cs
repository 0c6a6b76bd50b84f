/*
 * Decodes a Base64 string into raw bytes, logging and rethrowing when the text cannot be decoded.
 */
using System;
using System.Text;

namespace brarezo
{
    class Base64
    {
        System.Text.Encoding enc;
        Logger logger;
        public Base64()
        {
            enc = Encoding.UTF8;
            logger = Logger.getInstance();
        }
        public Byte[] decode(String base64str)
        {
            try
            {
                // A null argument throws ArgumentNullException, which the general catch logs and
                // rethrows.
                return Convert.FromBase64String(base64str);
            }
            catch (FormatException e)
            {
                logger.error(e);
                throw e;
            }
            catch (Exception e)
            {
                logger.error(e);
                throw e;
            }
        }
    }
}
