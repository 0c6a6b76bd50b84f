/*
 * Fetches version information, release notes and module binaries from a configured server over
 * HTTP. Every public method goes through doRequest, which prefixes the given path with the base
 * URL from the shared AgentConfigSetting instance, applies proxy and API key settings, and returns
 * the response body as text. That text is parsed by Json into a dynamic object. For modules, the
 * object's checksum field is checked against its data field before the Base64 data is decoded into
 * bytes. rmodule repeats this over lettered chunk paths and joins the pieces in request order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;

namespace brarezo
{
    /// <summary>
    /// 取得先サーバ通信クラス
    /// </summary>
    class GateHttpService
    {
        /// <summary>
        /// HTTPリクエストメソッド
        /// </summary>
        private enum METHOD
        {
            GET,
            POST,
            PUT,
            DELETE
        }

        /// <summary>
        /// コンテントタイプ(リクエストパラメータにJSON使用）
        /// </summary>
        private static string contentType = "application/json";

        /// <summary>
        /// dictionary of METHOD
        /// </summary>
        private Dictionary<METHOD, string> method2string;
        /// <summary>
        /// Shared logger obtained once in the constructor and used for trace output of outgoing
        /// requests.
        /// </summary>
        private Logger logger;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GateHttpService()
        {
            // doRequest looks up request.Method here, so every METHOD value needs an entry or the
            // indexer throws KeyNotFoundException.
            method2string = new Dictionary<METHOD, string>();
            method2string.Add(METHOD.GET, "GET");
            method2string.Add(METHOD.POST, "POST");
            method2string.Add(METHOD.PUT, "PUT");
            method2string.Add(METHOD.DELETE, "DELETE");

            logger = Logger.getInstance();
        }

        /// <summary>
        /// バージョン取得要求
        /// </summary>
        /// <param name="url">接続URL</param>
        /// <param name="requestBody">リクエストボディ(JSON形式)</param>
        /// <returns>指定サーバ情報(JSON形式)</returns>        
        public dynamic version(string url, string requestBody = null)
        {
            string responseBody = null;

            //リクエストを行い、レスポンスが返って来る。
            try
            {
                logger.trace("version dorequest");
                // Sent as GET with no body. A WebException from the connection or an error status
                // reaches the caller.
                responseBody = doRequest(METHOD.GET, url, null);
            }
            catch (WebException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }

            //返ってきたJSONをパースする
            Json json = new Json();
            try
            {
                // The parsed object is returned as dynamic, so callers read its fields by name at
                // run time, and parse failures go straight to the caller.
                return json.parse(responseBody);
            }
            catch (XmlException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public byte[] rmodule()
        {
            try
            {
                // Chunk letters start at 'A' (65) and are lowercased, so the first request goes to
                // /update/releaseModule/a, the second to /update/releaseModule/b, and so on.
                int serial = 65; //A
                List<byte> moduleBody = new List<byte>();

                Checksum checksum = new Checksum();
                Json json = new Json();
                Base64 base64 = new Base64();
                while (true)
                {
                    // The path is relative; doRequest prepends config.baseURL. Each response must
                    // carry checksum, data and end fields, which are read dynamically below.
                    string resJsonText = doRequest(METHOD.GET, "/update/releaseModule/" + ((char)serial).ToString().ToLower(), null);
                    dynamic jObject = json.parse(resJsonText);

                    //チェックサムが異なる場合はエラー
                    if (!checksum.Check(jObject.checksum, jObject.data)) { throw new Exception(""); }

                    //リクエストから取得したBase64形式の文字列を、バイト配列にデコードしてモジュールに連結する。
                    moduleBody.AddRange(base64.decode((string)jObject.data));
                    // The loop ends only through the end-flag check that follows or through an
                    // exception, such as a checksum mismatch or a failed request.
                    serial++;

                    //未変換データが残っていれば次のSerialでリクエスト
                    if (jObject.end != 0) { break; }
                }

                // Chunks are joined in the order they were fetched, so the bytes from chunk a come
                // first.
                return moduleBody.ToArray();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// モジュールのバイナリ取得要求
        /// </summary>
        /// <param name="url">接続URL</param>
        /// <param name="requestBody">リクエストボディ(JSON形式)</param>
        /// <returns>モジュールのバイナリ</returns>        
        public byte[] module(string url, string requestBody = null)
        {
            string responseBody = null;
            //リクエストを行い、レスポンスが返って来る。
            try
            {
                responseBody = doRequest(METHOD.GET, url, null);
            }
            catch (WebException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }

            //返ってきたJSONをパースする
            Json json = new Json();
            dynamic jObject = null;
            try
            {
                jObject = json.parse(responseBody);
            }
            catch (XmlException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }

            //respDataからモジュールバイナリを取得する            
            Checksum checksum = new Checksum();

            // ハッシュ値が異なる場合は例外
            if (!checksum.Check(jObject.checksum, jObject.data))
            {
                // A checksum mismatch aborts before any decoding, with an Exception whose message
                // is empty.
                throw new Exception("");
            }

            Base64 base64 = new Base64();
            try
            {
                // Malformed Base64 in data surfaces as a FormatException to the caller.
                return base64.decode((string)jObject.data);
            }
            catch (FormatException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// リリースノート取得要求
        /// </summary>
        /// <param name="url">接続URL</param>
        /// <param name="requestBody">リクエストボディ(JSON形式)</param>
        /// <returns>リリースノート情報(JSON形式)</returns>        
        public dynamic releasenote(string url, string requestBody = null)
        {
            string responseBody = null;

            //リクエストを行い、レスポンスが返って来る。
            try
            {
                responseBody = doRequest(METHOD.GET, url, null);
            }
            catch (WebException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }

            //返ってきたJSONをパースする
            Json json = new Json();
            try
            {
                return json.parse(responseBody);
            }
            catch (XmlException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// サーバにリクエストを送信してレスポンスを受け取る
        /// </summary>
        /// <param name="method">リクエストメソッド</param>
        /// <param name="url">URL</param>
        /// <param name="requestBody">リクエストボディ</param>
        /// <returns>レスポンス</returns>
        private string doRequest(METHOD method, string url, string requestBody)
        {
            HttpWebResponse response = null;
            try
            {
                AgentConfigSetting config = AgentConfigSetting.getInstance();

                // リクエストを作成
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(config.baseURL + url);
                // The enum value is mapped to its verb string, for example METHOD.GET becomes
                // "GET".
                request.Method = method2string[method];
                request.ContentType = contentType;

                //プロキシの設定を確認して必要であれば、設定する
                if (config.proxyHost != null && config.proxyHost.Length > 0)
                {
                    // The proxy address is built as "host:port", so host "proxy" with port 8080
                    // gives "proxy:8080". A proxy is set only when proxyHost is non-empty.
                    IWebProxy proxy = new WebProxy(config.proxyHost + ":" + config.proxyPort);
                    if (config.proxyUser != null && config.proxyUser.Length > 0)
                    {
                        // Credentials are attached only when a proxy user is configured; the
                        // password is passed as configured.
                        proxy.Credentials = new NetworkCredential(config.proxyUser, config.proxyPass);
                    }
                    request.Proxy = proxy;
                }

                // APIkeyが設定されていた場合はリクエストヘッダーにセットする
                if (
                        config.apiKey != null
                                &&
                        config.apiKey != ""
                    )
                {
                    // The API key header is added only when the key is neither null nor empty.
                    request.Headers.Add("x-qanatuniverse-apikey", config.apiKey);
                }

                // リクエストボディをセット。
                if (method == METHOD.POST)
                {
                    // A body is written only for POST, and it has to be written before GetResponse
                    // is called. For GET, PUT and DELETE, requestBody is sent nowhere but still
                    // appears in the log line.
                    using (StreamWriter sw = new StreamWriter(request.GetRequestStream()))
                    {
                        sw.Write(requestBody);
                        sw.Flush();
                        sw.Close();
                    }
                }

                // The log line records the relative path, not the full URL. A null body is logged
                // as empty text.
                logger.trace(method.ToString() + "リクエスト送信 targetUrl=" + url + ", requestBody=" + requestBody);

                // 取得対象にリクエスト送信
                response = (HttpWebResponse)request.GetResponse();

                //レスポンスボディを変数に格納して返す
                string responseBody = "";
                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    // The whole body is read into one string, which the callers then parse as
                    // JSON.
                    responseBody = sr.ReadToEnd();
                }
                return responseBody;
            }
            catch (WebException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // The response is closed on both success and failure. It stays null when an
                // exception occurs before GetResponse returns.
                if (response != null)
                {
                    response.Close();
                }
            }
        }
    }
}
