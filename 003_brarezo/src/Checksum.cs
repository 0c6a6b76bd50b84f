/*
 * Hashes the ASCII bytes of a Base64 string with SHA-256 and compares the uppercase hex digest
 * with an expected hash.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace brarezo
{
    class Checksum
    {
        Logger logger;
        public Checksum()
        {
            logger = Logger.getInstance();
        }
        //渡されたbase64の文字列のハッシュ値がサーバーのハッシュ値と同じかチェック
        public bool Check(String hash, string base64)
        {

            //SHA256のハッシュ値を求めるストリームを作成
            SHA256CryptoServiceProvider SHA256CSP =
                new SHA256CryptoServiceProvider();
            //テキストよりハッシュ値を求める
            Byte[] Buf = SHA256CSP.ComputeHash(Encoding.ASCII.GetBytes(base64));
            //文字列型に変換
            string result = "";
            // Each byte becomes two uppercase hex digits, so the digest is 64 characters; for
            // example, byte 0x0A gives "0A".
            for (int i = 0; i < Buf.Length; i++)
            {
                result += string.Format("{0:X2}", Buf[i]);
            }

            //ログに出力
            logger.trace("checksum_ALG-SHA256 server:" + hash + " local:" + result );
            // The comparison is ordinal and case-sensitive, so an expected hash in lowercase hex
            // never matches.
            if (hash == result)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
