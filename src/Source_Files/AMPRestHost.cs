using System;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Net;
using System.IO;
using System.Net.Security;
using MelsaNix.Models;
using System.Net.Http;
using Newtonsoft.Json;

namespace MelsaNix.Source_Files
{
   public class AMPRestHost
    {
        public string CallRestApi(HttpWebRequest request)
        {           
            return Post(request);
        }
        public string Post(HttpWebRequest request)
        {
            string strJson = null;
            ExceptionError error = new ExceptionError();
            error.error.ErrorCode = 0;
            error.error.ErrorMessage = string.Empty;
            try
            {
                // GetResponse throws WebException for non-success status codes too, so those
                // return the error JSON rather than a body.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    Stream data = response.GetResponseStream();
                    using (var reader = new StreamReader(data))
                    {
                        strJson = reader.ReadToEnd();
                    }
                }

                // On success the raw response text is returned unchanged. Only the failure path
                // produces serialized ExceptionError JSON.
                return strJson;
            }

            catch (System.Net.WebException we)
            {
                strJson = null;
                error.error.ErrorCode = -1;
                error.error.ErrorMessage = we.Message;
                // A dropped connection is reported to callers as a timeout, keeping ErrorCode -1
                // but with the timeout message.
                if (we.Message.Contains("The underlying connection was closed"))
                {
                    error.error.ErrorMessage = "The operation has timed out.";
                }
            }

            string strError = string.Empty;
            // Exceptions other than WebException are not caught here and propagate to the caller.
            JsonSerializable<ExceptionError>.Serialize(error, ref strError);
            return strError;
        }
        public static Task<string> MakeAsyncRequest(HttpWebRequest request)
        {
            Task<WebResponse> task = Task.Factory.FromAsync(request.BeginGetResponse, asyncResult => request.EndGetResponse(asyncResult), null);

            // t.Result rethrows a failed request as AggregateException, so the returned task
            // faults instead of yielding error JSON.
            return task.ContinueWith(t => ReadStreamFromResponse(t.Result));
        }

        public static string ReadStreamFromResponse(WebResponse response)
        {
            using (Stream responseStream = response.GetResponseStream())
            using (StreamReader sr = new StreamReader(responseStream))
            {
                return sr.ReadToEnd();
            }
        }
        public static void AcceptOnlyValidCertificates()
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptValidCertificate;
        }

        private static bool AcceptValidCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
