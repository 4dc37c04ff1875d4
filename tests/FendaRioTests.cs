/*
 * Runs FendaRio's reader clients against a fake reader served by HttpListener on a free loopback
 * port, then checks the requests that the fake recorded in the order they arrived. The HID and Hik
 * tests work through Class_References' static fields, which carry the reader address, the login id
 * and the user data into Class_HIDFace, Class_Time and Class_HIKFace. ControlIdClient holds its
 * own session instead. The last test needs no fake, because it only pings loopback and an invalid
 * address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using FendaRio;
using FendaRio.Classes;
using Xunit;

public class FendaRioTests
{
    // Stands for a reader's web interface on loopback: answers each request with reply(path) and
    // keeps the path, body and cookie of each.
    class Reader : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly List<string[]> Requests = new List<string[]>();
        public readonly string Address;

        public Reader(Func<string, string> reply)
        {
            // A free port is taken from the OS and released so HttpListener can use it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Address = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add("http://" + Address + "/");
            listener.Start();
            Task.Run(async () =>
            {
                // Serves requests until Dispose closes the listener; at that point GetContextAsync
                // throws and the task ends.
                while (true)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    string path = context.Request.Url.PathAndQuery;
                    // Each entry holds the path, the body and the Cookie header in that order, and
                    // the tests read them as [0], [1] and [2].
                    Requests.Add(new[] { path, new StreamReader(context.Request.InputStream).ReadToEnd(), context.Request.Headers["Cookie"] });
                    byte[] answer = Encoding.UTF8.GetBytes(reply(path));
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            });
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    [Fact]
    public async Task HidReaderLogsInReadsItsSerialAndTakesAUser()
    {
        // Replies by path prefix: hidlogin.fcgi gives session abc123, system_information.fcgi
        // gives a serial, and anything else gives ids [42].
        using (var reader = new Reader(path => path.StartsWith("/hidlogin.fcgi") ? "{\"session\":\"abc123\"}"
            : path.StartsWith("/system_information.fcgi") ? "{\"serial\":\"0M0200123456\",\"version\":\"5\"}" : "{\"ids\":[42]}"))
        {
            Class_References.CurrentIP = reader.Address;
            await Class_HIDFace.LoginAsync();
            await Class_HIDFace.GetReaderInfo();
            // Request 0 was the login, and its session is carried into later calls as a query
            // parameter.
            Assert.Equal("/system_information.fcgi?session=abc123", reader.Requests[1][0]);
            Assert.Equal("0M0200123456", Class_References.SerialNo);

            Class_References.User_Xref = "42";
            Class_References.Update_FirstName = "Ann";
            Class_References.Update_Name = "Smith";
            await Class_HIDFace.CreateUsersAsync();
            Assert.Equal("/create_objects.fcgi?session=abc123", reader.Requests[2][0]);
            Assert.Contains("\"object\":\"users\"", reader.Requests[2][1]);
            Assert.Contains("\"name\":\"Ann Smith\"", reader.Requests[2][1]);
            // The string User_Xref "42" goes out as a JSON number, and the name joins the first
            // and last names with a space.
            Assert.Contains("\"id\":42", reader.Requests[2][1]);
        }
    }

    [Fact]
    public async Task ControlIdClientCarriesItsSession()
    {
        using (var reader = new Reader(path => path == "/login.fcgi" ? "{\"session\":\"s1\"}" : "{\"users\":[]}"))
        using (var client = new ControlIdClient(reader.Address))
        {
            await client.LoginAsync("admin", "secret");
            Assert.Equal("{\"users\":[]}", await client.LoadObjectsAsync("users"));
            Assert.Contains("\"password\":\"secret\"", reader.Requests[0][1]);
            // ControlIdClient sends its session as a cookie, not in the query as the HID calls do.
            Assert.Equal("session=s1", reader.Requests[1][2]);
            Assert.Equal("{\"object\":\"users\"}", reader.Requests[1][1]);
        }
    }

    [Fact]
    public void HikReadersAreLoggedInForTheTimeAndAFailedDeleteIsReported()
    {
        Class_References.IP_List.Clear();
        Class_References.IP_List.Add("127.0.0.1");
        // m_UserID is -1 before SetAllTime and non-negative after it, which shows that SetAllTime
        // logged in to the listed reader.
        Class_References.m_UserID = -1;
        Class_Time.SetAllTime();
        Assert.True(Class_References.m_UserID >= 0);

        Class_References.load_cardID = 42;
        Assert.True(Class_HIKFace.DelSingelUser());
        Class_References.m_UserID = -1;
        // With the login id reset to -1, the delete reports false.
        Assert.False(Class_HIKFace.DelSingelUser());
    }

    [Fact]
    public async Task PingAnswersForAReachableAddressOnly()
    {
        Assert.True(await Class_PingHelper.IsIpAvailableAsync("127.0.0.1"));
        // 300 is out of range for an IPv4 octet, so this address can't answer.
        Assert.False(await Class_PingHelper.IsIpAvailableAsync("300.1.2.3"));
    }
}
