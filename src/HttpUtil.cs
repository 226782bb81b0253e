/*
 * Posts form-encoded key/value pairs to a URL and returns the response body decoded as UTF-8.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace EvveLia
{
    class HttpUtil
    {
        public static string doPost(string url, Dictionary<string, string> parametros)
        {
            NameValueCollection datos = new NameValueCollection();
            foreach (KeyValuePair<string, string> p in parametros)
            {
                datos.Add(p.Key, p.Value);
            }
            using (WebClient client = new WebClient())
            {
                // UploadValues blocks until the whole reply arrives, and an error status or
                // unreachable server is thrown to the caller as a WebException.
                return Encoding.UTF8.GetString(client.UploadValues(url, "POST", datos));
            }
        }
    }
}
