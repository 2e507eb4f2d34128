/*
 * Posts a JSON string to a URL as a UTF-8 HTTP/1.1 POST, with keep-alive off and a 30-second
 * timeout, and reports the outcome as a bool plus an error text. Success means the response was
 * received and read. A WebException yields false and an error text taken from the JSON error body,
 * a socket failure or the exception message, while other exceptions are rethrown.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Briririo.Zalvimex.Prime.Models;

namespace Briririo.Zalvimex.Prime.GaldaLorLMSConfig
{
    public static class HTTPWebHelper
    {
        public static bool ExecuteHttpWebRequest(
          string strUrl,
          string contentData,
          out string errorString)
        {
            bool flag = false;
            errorString = null;
            try
            {
                byte[] bytes = new UTF8Encoding().GetBytes(contentData);
                HttpWebRequest httpWebRequest = WebRequest.Create(new Uri(strUrl)) as HttpWebRequest;
                if (httpWebRequest != null)
                {
                    httpWebRequest.ProtocolVersion = HttpVersion.Version11;
                    httpWebRequest.Method = "POST";
                    httpWebRequest.ContentType = "application/json";
                    httpWebRequest.KeepAlive = false;
                    httpWebRequest.Timeout = 30000;
                    // The length is the encoded byte count, not the character count: "é" is one
                    // char but two UTF-8 bytes, so the header must come from bytes.
                    httpWebRequest.ContentLength = bytes.Length;
                    Stream requestStream = httpWebRequest.GetRequestStream();
                    requestStream.Write(bytes, 0, bytes.Length);
                    requestStream.Close();
                }
                // HttpWebRequest throws WebException for error status codes such as 404 or 500, so
                // reaching the next line means the server accepted the request.
                HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse();
                StreamReader streamReader = new StreamReader(response.GetResponseStream());
                string str1 = "";
                string str2;
                while ((str2 = streamReader.ReadLine()) != null)
                    str1 += str2;
                flag = true;
            }
            catch (WebException ex)
            {
                if (ex.InnerException is SocketException)
                {
                    errorString = "ERROR_LMS_UNREACHABLE";
                }
                // When the server sent a body, its parsed Message replaces whatever was set above,
                // even when that Message is null. In that case ex.Message fills in below. An
                // exception thrown while parsing leaves this catch block and goes to the caller.
                if (ex.Response != null)
                {
                    using (HttpWebResponse response = (HttpWebResponse)ex.Response)
                    {
                        Stream responseStream = ex.Response.GetResponseStream();
                        if (responseStream != null)
                        {
                            LMSErrorString lmsErrorString = JsonConvert.DeserializeObject<LMSErrorString>(new StreamReader(responseStream).ReadToEnd());
                            if (lmsErrorString != null)
                                errorString = lmsErrorString.Message;
                        }
                    }
                }
                if (errorString == null)
                    errorString = ex.Message;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }
    }
}
