// Stand-in for the host program's JSON client helpers: reads a web response body into a data contract.
using System;
using System.Net;
using System.Runtime.Serialization.Json;

namespace TeltaTro.MiPro.MiLiApiClient
{
    public static class JsonRequestFactory
    {
        public static T GetJsonResponse<T>(WebResponse response, DataContractJsonSerializerSettings settings) where T : class
        {
            var serializer = new DataContractJsonSerializer(typeof(T), settings ?? new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });
            using (var stream = response.GetResponseStream())
            {
                return (T)serializer.ReadObject(stream);
            }
        }
    }

    public class LiApiException : Exception
    {
    }
}
