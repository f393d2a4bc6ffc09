// Stands in for the Azure Mobile Apps client (Microsoft.Azure.Mobile.Client): a small HTTP client
// for the app's backend. LoginAsync posts to {url}/.auth/login/aad, InvokeApiAsync calls
// {url}/api/{name} with the parameters as query and the body as JSON, and the session token goes in
// X-ZUMO-AUTH.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    public enum MobileServiceAuthenticationProvider
    {
        WindowsAzureActiveDirectory
    }

    public class MobileServiceUser
    {
        public MobileServiceUser(string userId)
        {
            UserId = userId;
        }

        public string UserId { get; }

        public string MobileServiceAuthenticationToken { get; set; }
    }

    /// <summary>Thrown when the backend answers with a non-success status.</summary>
    public class MobileServiceInvalidOperationException : InvalidOperationException
    {
        /// <summary>
        /// Only the response is kept here, while the Azure Mobile Apps client's exception also
        /// carries the request that failed.
        /// </summary>
        public MobileServiceInvalidOperationException(string message, HttpResponseMessage response) : base(message)
        {
            Response = response;
        }

        public HttpResponseMessage Response { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class UpdatedAtAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class VersionAttribute : Attribute
    {
    }

    public class MobileServiceClient
    {
        readonly string url;
        readonly HttpClient http = new HttpClient();
        readonly Push push;

        public MobileServiceClient(string mobileAppUri)
        {
            url = mobileAppUri.TrimEnd('/');
            push = new Push(this);
        }

        public MobileServiceUser CurrentUser { get; set; }

        public Push GetPush() => push;

        /// <summary>Signs in with the identity provider's token; the backend's answer becomes CurrentUser.</summary>
        public async Task<MobileServiceUser> LoginAsync(MobileServiceAuthenticationProvider provider, JObject token)
        {
            // WindowsAzureActiveDirectory, the only provider, is served at /.auth/login/aad.
            var answer = JObject.Parse(await SendAsync(HttpMethod.Post, "/.auth/login/aad", token).ConfigureAwait(false));
            return CurrentUser = new MobileServiceUser((string)answer["user"]["userId"])
            {
                MobileServiceAuthenticationToken = (string)answer["authenticationToken"]
            };
        }

        public Task LogoutAsync()
        {
            CurrentUser = null;
            return Task.CompletedTask;
        }

        public Task<JToken> InvokeApiAsync(string apiName, HttpMethod method, IDictionary<string, string> parameters) =>
            InvokeApiAsync<JToken>(apiName, method, parameters);

        public Task<T> InvokeApiAsync<T>(string apiName, HttpMethod method, IDictionary<string, string> parameters) =>
            InvokeApiAsync<object, T>(apiName, null, method, parameters);

        public async Task<U> InvokeApiAsync<T, U>(string apiName, T body, HttpMethod method, IDictionary<string, string> parameters)
        {
            var query = parameters == null || parameters.Count == 0 ? "" :
                "?" + string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            var text = await SendAsync(method, "/api/" + apiName + query, body).ConfigureAwait(false);
            return string.IsNullOrEmpty(text) ? default : JsonConvert.DeserializeObject<U>(text);
        }

        /// <summary>Sends one request to the backend and returns the answer's body; non-success answers throw.</summary>
        internal async Task<string> SendAsync(HttpMethod method, string path, object body)
        {
            using (var request = new HttpRequestMessage(method, url + path))
            {
                // Only the session token header is added here, while the Azure Mobile Apps client
                // also sends its ZUMO-API-VERSION header on each request.
                if (CurrentUser?.MobileServiceAuthenticationToken != null)
                    request.Headers.Add("X-ZUMO-AUTH", CurrentUser.MobileServiceAuthenticationToken);
                if (body != null)
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                var response = await http.SendAsync(request).ConfigureAwait(false);
                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    throw new MobileServiceInvalidOperationException(
                        $"{method} {path} failed: {(int)response.StatusCode} {response.ReasonPhrase} {text}".TrimEnd(), response);
                return text;
            }
        }
    }
}
