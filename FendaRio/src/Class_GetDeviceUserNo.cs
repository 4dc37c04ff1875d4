/*
 * Sends one user search to the access-control device at Class_References.CurrentIP through its
 * ISAPI HTTP interface. It prints either the XML reply or the HTTP status. Main is private,
 * ignores args and reports its result only on the console.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using HttpMethod = System.Net.Http.HttpMethod;

namespace FendaRio
{
    public class Class_GetDeviceUserNo
    {
        private static async Task Main(string[] args)
        {
            string baseUrl = "http://"+Class_References.CurrentIP+""; // Camera/device IP
            string endpoint = "/ISAPI/AccessControl/UserInfo/Search"; // ISAPI endpoint
            string username = "admin";
            string password = Class_References.hik_password;



            // Digest authentication only: the password itself never crosses the network
            var credentials = new CredentialCache { { new Uri(baseUrl), "Digest", new NetworkCredential(username, password) } };
            // The cache entry covers only requests under baseUrl with the Digest scheme, so the
            // handler answers a Digest challenge from that host and no other.
            using (var client = new HttpClient(new HttpClientHandler { Credentials = credentials }))
            {

                // Construct the request body
                string requestBody = "<UserInfoSearchCond><searchID>1</searchID><maxResults>1</maxResults></UserInfoSearchCond>";
                // The body asks for at most one result (maxResults 1) and is sent as UTF-8 XML.
                HttpContent content = new StringContent(requestBody, Encoding.UTF8, "application/xml");

                try
                {
                    // Send the request
                    var response = await client.PostAsync(baseUrl + endpoint, content);

                    // Read and display response
                    if (response.IsSuccessStatusCode)
                    {
                        var responseBody = await response.Content.ReadAsStringAsync();
                        Console.WriteLine("Response: " + responseBody);
                    }
                    else
                    {
                        // A non-success status, such as 401 after rejected credentials, is printed
                        // rather than thrown; only transport errors reach the catch.
                        Console.WriteLine($"Error: {response.StatusCode} - {response.ReasonPhrase}");
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception: " + ex.Message);
                }
            }
        }
    }
}
