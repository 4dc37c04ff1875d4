/*
 * Wraps a device's JSON-over-HTTP .fcgi interface. LoginAsync obtains a session string, and every
 * other call needs that session, which PostAsync sends as a cookie. Each operation has an async
 * form and a blocking form; the blocking form runs the async one on the thread pool and waits for
 * it. Every request is a POST of a serialized anonymous object, and each call returns the raw
 * response body as text for the caller to parse.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace FendaRio
{
    public class ControlIdClient : IDisposable
    {
        private readonly HttpClient _http;
        private string _session;

        public ControlIdClient(string deviceIp, int timeoutSeconds = 10)
        {
            _http = new HttpClient
            {
                BaseAddress = new Uri($"http://{deviceIp}/"),
                Timeout = TimeSpan.FromSeconds(timeoutSeconds)
            };
        }

        public bool IsLoggedIn => !string.IsNullOrEmpty(_session);

        public async Task LoginAsync(string user, string password)
        {
            var body = new { login = user, password = password };
            var response = await PostAsync("login.fcgi", body, useSession: false);
            dynamic obj = JsonConvert.DeserializeObject(response);
            // The session is read from the reply's session property; IsLoggedIn turns true only
            // when that yields a non-empty string.
            _session = obj.session;
        }

        /// <summary>
        /// Task.Run moves the awaits onto the thread pool, so blocking here does not wait on the
        /// caller's synchronization context.
        /// </summary>
        public void Login(string user, string password) => Task.Run(() => LoginAsync(user, password)).GetAwaiter().GetResult();

        public async Task<string> LoadObjectsAsync(string objectName)
        {
            EnsureSession();
            // @object lets the C# keyword serve as a property name, and it serializes as "object".
            return await PostAsync("load_objects.fcgi", new { @object = objectName });
        }

        public string LoadObjects(string objectName) => Task.Run(() => LoadObjectsAsync(objectName)).GetAwaiter().GetResult();

        public async Task<string> CreateObjectsAsync(string objectName, object[] values)
        {
            EnsureSession();
            return await PostAsync("create_objects.fcgi", new { @object = objectName, values });
        }

        public string CreateObjects(string objectName, object[] values) => Task.Run(() => CreateObjectsAsync(objectName, values)).GetAwaiter().GetResult();

        public async Task<string> ModifyObjectsAsync(string objectName, object[] values)
        {
            EnsureSession();
            return await PostAsync("modify_objects.fcgi", new { @object = objectName, values });
        }

        public string ModifyObjects(string objectName, object[] values) => Task.Run(() => ModifyObjectsAsync(objectName, values)).GetAwaiter().GetResult();

        public async Task<string> DestroyObjectsAsync(string objectName, int[] ids)
        {
            EnsureSession();
            // For ids 3 and 7 the body is {"object":name,"where":{"id":[3,7]}}.
            return await PostAsync("destroy_objects.fcgi", new { @object = objectName, where = new { id = ids } });
        }

        public string DestroyObjects(string objectName, int[] ids) => Task.Run(() => DestroyObjectsAsync(objectName, ids)).GetAwaiter().GetResult();

        public async Task<string> OpenDoorAsync(int doorNumber = 1)
        {
            EnsureSession();
            // With the default door 1 the body is
            // {"actions":[{"action":"door","parameters":"door=1"}]}.
            return await PostAsync("execute_actions.fcgi", new
            {
                actions = new[] { new { action = "door", parameters = $"door={doorNumber}" } }
            });
        }

        public string OpenDoor(int doorNumber = 1) => Task.Run(() => OpenDoorAsync(doorNumber)).GetAwaiter().GetResult();

        private async Task<string> PostAsync(string endpoint, object body, bool useSession = true)
        {
            string json = JsonConvert.SerializeObject(body);
            var content = new StringContent(json, Encoding.UTF8, "application/json");
            var request = new HttpRequestMessage(HttpMethod.Post, endpoint)
            {
                Content = content
            };
            if (useSession) request.Headers.Add("Cookie", $"session={_session}");
            var response = await _http.SendAsync(request);
            // Any non-2xx status becomes an HttpRequestException that carries only the numeric
            // code, such as HTTP 401, and the body of an error reply is not read.
            if (!response.IsSuccessStatusCode) throw new HttpRequestException($"HTTP {(int)response.StatusCode}");
            return await response.Content.ReadAsStringAsync();
        }

        private void EnsureSession()
        {
            if (!IsLoggedIn) throw new InvalidOperationException("Not logged in.");
        }

        public void Dispose()
        {
            _http?.Dispose();
        }
    }
}
