// Stand-in for the device library's web service helper: calls one method of a SOAP 1.1 web service
// (namespace http://tempuri.org/) over HTTP and gives back the method's result element.
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace CalrivioPodLib.Transfer.Util
{
    public static class WebServicesHelper
    {
        private const string ServiceNamespace = "http://tempuri.org/";

        /// <summary>
        /// Posts methodName with the given parameters (name to value, may be null) to the service
        /// at url; returns a document whose root is the method's result element, or null when the
        /// answer holds none. Network and HTTP errors are thrown to the caller.
        /// </summary>
        public static XmlDocument QuerySoapWebService(string url, string methodName, Hashtable pars)
        {
            StringBuilder body = new StringBuilder();
            body.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            body.Append("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>");
            body.AppendFormat("<{0} xmlns=\"{1}\">", methodName, ServiceNamespace);
            if (pars != null)
            {
                foreach (DictionaryEntry par in pars)
                {
                    body.AppendFormat("<{0}>{1}</{0}>", par.Key, SecurityElementEscape(Convert.ToString(par.Value)));
                }
            }
            body.AppendFormat("</{0}></soap:Body></soap:Envelope>", methodName);
            byte[] data = Encoding.UTF8.GetBytes(body.ToString());

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers.Add("SOAPAction", "\"" + ServiceNamespace + methodName + "\"");
            request.Timeout = 10000;
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            XmlDocument answer = new XmlDocument();
            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                answer.Load(stream);
            }
            XmlNodeList results = answer.GetElementsByTagName(methodName + "Result", ServiceNamespace);
            if (results.Count == 0)
            {
                return null;
            }
            XmlDocument result = new XmlDocument();
            result.AppendChild(result.ImportNode(results[0], true));
            return result;
        }

        private static string SecurityElementEscape(string text)
        {
            return System.Security.SecurityElement.Escape(text ?? "");
        }
    }
}
