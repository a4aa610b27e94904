/*
 * Calls the API server over HTTP with JSON. Each method builds the address with Url, sends one
 * request through the shared client and passes the answer to ReadAsync, which checks the status
 * and deserializes the body. Fetch is the blocking form of FetchAsync. The JSON options match
 * names in any case and turn untyped values into plain .NET values.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using JALRATO.BO.Serializer;
using JALRATO.Helper.Extension;

namespace JALRATO.API
{
    /// <summary>
    /// The client of the API server (Ctx.AppConfig.APIServer), the API-mode counterpart of the data portal:
    /// HTTP and JSON on {APIServer}/api/{APICommand} - GET fetches, POST .../create makes a new object, POST saves, DELETE deletes,
    /// POST {APIServer}/api/scalar runs a scalar query. The filter goes in the query string.
    /// </summary>
    public static class RESTDataPortal
    {
        /// <summary>
        /// One client is shared by every call; the class holds no per-call state.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient();

        /// <summary>
        /// Case-insensitive names let "message" fill APIDataReader.Message. The converter handles
        /// object-typed values, such as the values of the Data dictionaries.
        /// </summary>
        private static readonly JsonSerializerOptions _json = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new PlainObjectConverter() }
        };

        /// <summary>
        /// Trailing slashes are trimmed, so a server address with or without one gives a single
        /// slash before "api/". A null filter adds no query string.
        /// </summary>
        private static string Url(string pPath, Dictionary<string, string> pFilter)
            => Ctx.AppConfig.APIServer.TrimEnd('/') + "/api/" + pPath + (pFilter == null ? "" : pFilter.ToParametersString());

        /// <summary>
        /// A non-success status throws HttpRequestException before the body is read.
        /// </summary>
        private static async Task<T> ReadAsync<T>(HttpResponseMessage pResponse, CancellationToken pToken)
        {
            pResponse.EnsureSuccessStatusCode();
            return await pResponse.Content.ReadFromJsonAsync<T>(_json, pToken);
        }

        public static async Task<APIBOReader> CreateAsync(string APICommand, Dictionary<string, string> pFilter, object pData = null, CancellationToken pToken = default)
            => await ReadAsync<APIBOReader>(await _http.PostAsJsonAsync(Url(APICommand + "/create", pFilter), pData, _json, pToken), pToken);

        public static async Task<T> FetchAsync<T>(string APICommand, Dictionary<string, string> pFilter, object pData = null, CancellationToken pToken = default)
            => await ReadAsync<T>(await _http.GetAsync(Url(APICommand, pFilter), pToken), pToken);

        /// <summary>
        /// Runs the async fetch on the thread pool and blocks until it ends. GetResult rethrows the
        /// original exception, not an AggregateException.
        /// </summary>
        public static T Fetch<T>(string APICommand, Dictionary<string, string> pFilter, object pData = null, CancellationToken pToken = default)
            => Task.Run(() => FetchAsync<T>(APICommand, pFilter, pData, pToken)).GetAwaiter().GetResult();

        /// <summary>
        /// The body is the business object's data properties as a dictionary, not the Csla object.
        /// </summary>
        public static async Task<APIBOReader> SaveAsync(string APICommand, Csla.Core.BusinessBase pBO)
            => await ReadAsync<APIBOReader>(await _http.PostAsJsonAsync(Url(APICommand, null), JsonSerialization.GetObjectData(pBO), _json), default);

        public static async Task<APIDataReader> DeleteAsync(string APICommand, Dictionary<string, string> pFilter)
            => await ReadAsync<APIDataReader>(await _http.DeleteAsync(Url(APICommand, pFilter)), default);

        /// <summary>
        /// The SQL goes in the JSON body as the sql property. The answer must be a bare JSON
        /// integer.
        /// </summary>
        public static async Task<int> GetScalarIntegerAsync(string pSQL)
            => await ReadAsync<int>(await _http.PostAsJsonAsync(Url("scalar", null), new { sql = pSQL }, _json), default);

        /// <summary>Reads JSON values into plain .NET values (string, int, long, decimal, bool, dictionaries and lists) instead of JsonElement.</summary>
        private class PlainObjectConverter : JsonConverter<object>
        {
            public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                switch (reader.TokenType)
                {
                    case JsonTokenType.String: return reader.GetString();
                    case JsonTokenType.True: return true;
                    case JsonTokenType.False: return false;
                    case JsonTokenType.Null: return null;
                    // Takes the smallest type that fits: 5 gives int, 3000000000 gives long, 1.5
                    // gives decimal.
                    case JsonTokenType.Number:
                        if (reader.TryGetInt32(out int i)) return i;
                        if (reader.TryGetInt64(out long l)) return l;
                        return reader.GetDecimal();
                    case JsonTokenType.StartArray: return JsonSerializer.Deserialize<List<object>>(ref reader, options);
                    // Objects become dictionaries. Their nested values come back through this
                    // converter.
                    default: return JsonSerializer.Deserialize<Dictionary<string, object>>(ref reader, options);
                }
            }

            /// <summary>
            /// Serializes by the runtime type, so an object-typed value writes its real properties.
            /// Null writes as JSON null.
            /// </summary>
            public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
                => JsonSerializer.Serialize(writer, value, value?.GetType() ?? typeof(object), options);
        }
    }
}
