/*
 * Adds PATCH support to HttpClient. The string and Uri overloads, with or without a cancellation
 * token, all lead into one method, which builds an HttpRequestMessage with the PATCH verb and the
 * given content and hands it to SendAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;

namespace Cyrotor.Services {
    public static class HttpClientExtensions {
        public static Task<HttpResponseMessage> PatchAsync(this HttpClient client, String requestUri, HttpContent content) {
            return client.PatchAsync(HttpClientExtensions.CreateUri(requestUri), content);
        }

        public static Task<HttpResponseMessage> PatchAsync(this HttpClient client, Uri requestUri, HttpContent content) {
            return client.PatchAsync(requestUri, content, CancellationToken.None);
        }

        public static Task<HttpResponseMessage> PatchAsync(this HttpClient client, String requestUri, HttpContent content, CancellationToken cancellationToken) {
            return client.PatchAsync(HttpClientExtensions.CreateUri(requestUri), content, cancellationToken);
        }

        public static Task<HttpResponseMessage> PatchAsync(this HttpClient client, Uri requestUri, HttpContent content, CancellationToken cancellationToken) {
            HttpRequestMessage httpRequestMessage = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) {
                Content = content
            };

            return client.SendAsync(httpRequestMessage, cancellationToken);
        }

        /// <summary>
        /// Relative strings are allowed and resolve against the client's BaseAddress; a null or
        /// empty string yields a null Uri, which leaves HttpClient to use the BaseAddress itself.
        /// </summary>
        private static Uri CreateUri(String uri) {
            if (String.IsNullOrEmpty(uri))
                return null;

            return new Uri(uri, UriKind.RelativeOrAbsolute);
        }
    }
}
