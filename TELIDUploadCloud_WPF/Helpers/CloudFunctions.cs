/*
 * Makes three calls to the cloud service at BaseURL, which must be set first. Login posts an email
 * and password as JSON, structure is fetched with a bearer token, and upload-data posts a given
 * JSON with a bearer token. Each call uses its own HttpClient. It times the span from sending
 * until the body is read, and logs that time through UploadTimeLogger only after a success status.
 * On an HttpRequestException, login rethrows, while the other two print the message and return an
 * empty string.
 */
using GlobalSettings; 
using Microsoft.IdentityModel.JsonWebTokens;
using caltatra.DevTools.Converter;
using caltatra.DevTools.Serializer;
using System;
using System.Text.Json.Serialization;
using System.Text;
using System.Threading.Tasks;
using System.Text.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using caltatra.DevTools;
using TELIDProtocol;

namespace TELIDUploadCloud_WPF.Helpers
{
    internal class CloudFunctions
    {
        /// <summary>
        /// Endpoint names are appended directly, so the base must end with "/"; a base ending in
        /// "/api/" gives ".../api/login".
        /// </summary>
        internal static string BaseURL;

        internal static async Task<string> CloudPerformLogInAsync(string _username, string _password)
        {
            using (var client = new HttpClient())
            {
                // Define the API URL and request payload
                string url = BaseURL + "login";
                // Sends a body of the form {"email":...,"password":...}, built from an anonymous
                // object.
                var accountInfo = new StringContent(JsonSerializer.Serialize(new { email = _username, password = _password }), Encoding.UTF8, "application/json");

                try
                {
                    // Send the POST request
                    var start = DateTime.Now;
                    HttpResponseMessage response = await client.PostAsync(url, accountInfo);

                    // Ensure the request was successful
                    response.EnsureSuccessStatusCode();

                    // Read the response content
                    string responseBody = await response.Content.ReadAsStringAsync();
                    // The measured time includes reading the response body.
                    var end = DateTime.Now - start;
                    // No request body is passed to the log here, unlike in the upload call.
                    GlobalSettings.UploadTimeLogger.LogTime(url, end.TotalMilliseconds.ToString(), "");

                    return responseBody;
                }
                catch (HttpRequestException ex)
                {
                    Console.WriteLine($"Request error: {ex.Message}");
                    // Callers of login see a failure as an exception, not as an empty result.
                    throw ex;
                }
            }
        }

        internal static async Task<string> CloudPerformGetStructure(string token)
        {
            using (var client = new HttpClient())
            {
                // Define the API URL
                string url = BaseURL + "structure";
                // The token is set only on this client's headers, so each call must be given it
                // again.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                try
                {
                    // Send the GET request
                    var start = DateTime.Now;
                    HttpResponseMessage response = await client.GetAsync(url);

                    // Ensure the request was successful
                    response.EnsureSuccessStatusCode();

                    // Read the response content
                    string responseBody = await response.Content.ReadAsStringAsync();
                    var end = DateTime.Now - start;
                    GlobalSettings.UploadTimeLogger.LogTime(url, end.TotalMilliseconds.ToString(), "");

                    Console.WriteLine(responseBody);
                    return responseBody;
                }
                catch (HttpRequestException ex)
                {
                    Console.WriteLine($"Request error: {ex.Message}");
                }
                // Reached only after an HttpRequestException; callers must treat an empty string
                // as a failed request.
                return "";
            }
        }

        internal static async Task<string> CloudPerformPostUploadData(string token, string json)
        {
            using (var client = new HttpClient())
            {
                // Define the API URL and request payload
                string url = BaseURL + "upload-data";
                var stringContent = new StringContent(json, Encoding.UTF8, "application/json");
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                try
                {
                    // Send the POST request
                    var start = DateTime.Now;
                    HttpResponseMessage response = await client.PostAsync(url, stringContent);

                    // Ensure the request was successful
                    response.EnsureSuccessStatusCode();

                    // Read the response content
                    string responseBody = await response.Content.ReadAsStringAsync();
                    var end = DateTime.Now - start;
                    // The full upload JSON is logged together with the time.
                    GlobalSettings.UploadTimeLogger.LogTime(url, end.TotalMilliseconds.ToString(), json);

                    Console.WriteLine(responseBody);
                    return responseBody;
                }
                catch (HttpRequestException ex)
                {
                    Console.WriteLine($"Request error: {ex.Message}");
                }
                // An empty string here means the upload failed with an HttpRequestException.
                return "";
            }
        }
    }
}
