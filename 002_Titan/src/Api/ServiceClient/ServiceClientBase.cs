// The wire between the app's Api.ServiceClient.* classes and the company server (stubs/Server stands in for it):
// every call is `POST {Settings.ApiEndPoint}/{Class}/{Method}/{arg}/{arg}...`, where Class is the client class name
// (Attachment, Income, Login, Generally, Public...) and Method the client method name (GetByID, CreateHead...).
// Simple arguments are path segments in the method's parameter order, each escaped with Uri.EscapeDataString:
// strings as they are (an empty string is an empty segment, e.g. `/Login/Authorize/CID///CARD/false`), null as a bare
// "-" (NullMarker; a string "-" or "."/".." goes as %2D/%2E, and the client sends the path uncanonicalised), numbers
// in invariant culture, enums as their number, bools `true|false`, dates `yyyy-MM-ddTHH:mm:ss` (local time, whole
// seconds). So the server splits the raw, undecoded path (Kestrel: IHttpRequestFeature.RawTarget) on '/' keeping
// empty segments, reads a raw "-" as null and Uri.UnescapeDataString's every other segment.
// The one DTO, array or list argument (or byte[]) is the request body: JSON written by Api.Serializer
// (DataContractJsonSerializer: dates "\/Date(ms+zzzz)\/", byte[] as a number array), content type application/json;
// no body when there is no such argument or it is null. Once logged in, each request carries the header
// `Authorization: Bearer {Login.auth_token}` (absent before login). Success is 200 with the JSON of the return value
// (read with Api.Serializer; a void method's reply body is ignored). A failure is a non-2xx status, thrown to the
// caller as Api.Class.ServiceException(status); a client timeout is thrown as 408 RequestTimeout; no connection is a
// plain exception, and so is an empty ApiEndPoint (no server to call).
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;

namespace Api.ServiceClient
{
    public abstract class ServiceClientBase
    {
        public const string NullMarker = "-";

        private static readonly HttpClient Http = new HttpClient();

        protected T Call<T>(string method, object body, params object[] args)
        {
            return (T)Serializer.Deserialize(Send(method, body, args), typeof(T));
        }

        protected string Send(string method, object body, params object[] args)
        {
            string endpoint = Dependency.ApiCustomEndpoint;
            if (String.IsNullOrEmpty(endpoint)) throw new Exception("Nie je nastavená adresa servera (ApiEndPoint).");

            StringBuilder url = new StringBuilder(endpoint.TrimEnd('/')).Append('/').Append(GetType().Name).Append('/').Append(method);
            foreach (object arg in args) url.Append('/').Append(Segment(arg));

            Uri uri = new Uri(url.ToString(), new UriCreationOptions { DangerousDisablePathAndQueryCanonicalization = true });
            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri))
            {
                string token = Titan.App.Instance?.Logged?.auth_token;
                if (!String.IsNullOrEmpty(token)) request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + token);
                if (body != null) request.Content = new StringContent(Serializer.Serialize(body), Encoding.UTF8, "application/json");

                HttpResponseMessage response;
                try { response = Http.Send(request); }
                catch (OperationCanceledException) { throw new Class.ServiceException(HttpStatusCode.RequestTimeout); }

                using (response)
                {
                    if (!response.IsSuccessStatusCode) throw new Class.ServiceException(response.StatusCode);
                    using (StreamReader reader = new StreamReader(response.Content.ReadAsStream())) return reader.ReadToEnd();
                }
            }
        }

        private static string Segment(object arg)
        {
            if (arg == null) return NullMarker;
            if (arg is bool) return (bool)arg ? "true" : "false";
            if (arg is Enum) arg = Convert.ToInt64(arg);
            string text = Uri.EscapeDataString(arg is DateTime ? ((DateTime)arg).ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture) : Convert.ToString(arg, CultureInfo.InvariantCulture));
            return text == NullMarker || text.Trim('.').Length == 0 ? text.Replace("-", "%2D").Replace(".", "%2E") : text;
        }
    }
}
