/*
 * Drives Class_Connect's static client against loopback peers. Fake servers on port 3700 answer
 * each request with a 4-byte length and then a body, and a TcpClient pushes to Class_Connect's own
 * listener on 3710. Results are read back from Class_Connect's static fields and from the .mdb
 * files it writes under ApplicationDir. Each fake server stops after its last reply, which frees
 * port 3700 for the next test.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ClientConnect;
using Xunit;

public class ClientConnectTests
{
    static ClientConnectTests()
    {
        // Attaches do-nothing handlers to both static events once, before the first test touches
        // Class_Connect.
        Class_Connect.Evn_ReturnServerMessage += () => { };
        Class_Connect.Evn_ReturnDatabase += () => { };
    }

    // Serves one client as ObdaVel does: each request gets a 4-byte length, then the reply's bytes.
    static Task Serve(params byte[][] replies)
    {
        // The listener is started before the task, so the port is already listening when
        // OpenConnection connects.
        var listener = new TcpListener(IPAddress.Loopback, 3700);
        listener.Start();
        return Task.Run(() =>
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                foreach (byte[] reply in replies)
                {
                    // The request's bytes are read and dropped, and one Read is taken as one whole
                    // request.
                    stream.Read(new byte[20000], 0, 20000);
                    // BitConverter writes the length in machine byte order: for "_R001" the length
                    // 5 goes out as 05 00 00 00 on little-endian hardware.
                    stream.Write(BitConverter.GetBytes(reply.Length), 0, 4);
                    stream.Write(reply, 0, reply.Length);
                }
            }
            listener.Stop();
        });
    }

    [Fact]
    public async Task RequestsGetTheServersReplies()
    {
        var table = new DataTable("CARD_DATA");
        table.Columns.Add("CARD_NUMBER");
        table.Rows.Add("12345");
        var xml = new StringWriter();
        table.WriteXml(xml, XmlWriteMode.WriteSchema);
        byte[] mdb = { 1, 2, 3, 4 };
        Task server = Serve(Encoding.ASCII.GetBytes("_R001"), mdb, Encoding.UTF8.GetBytes(xml.ToString()));

        Class_Connect.OpenConnection("127.0.0.1");
        Assert.True(Class_Connect.bool_ServerConnected);
        await Class_Connect.Client_Send_GetReply("T000");
        Assert.Equal("_R001", Class_Connect.returnMessage);
        await Class_Connect.Client_Send_GetReply("T101");
        // T101's reply is the raw .mdb bytes, yet returnMessage becomes R101 and the bytes are
        // written to Access.mdb.
        Assert.Equal("R101", Class_Connect.returnMessage);
        Assert.Equal(mdb, File.ReadAllBytes(Class_Connect.ApplicationDir + @"Database\Access.mdb"));
        await Class_Connect.Client_Send_GetReply("T105");
        Assert.Equal("12345", Class_Connect.tbl_CARD_DATA.Rows[0]["CARD_NUMBER"]);
        await server;
    }

    [Fact]
    public async Task ALengthInPiecesIsReadWholeAndACutReplyIsNotSaved()
    {
        var listener = new TcpListener(IPAddress.Loopback, 3700);
        listener.Start();
        Task server = Task.Run(() =>
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                stream.Read(new byte[20000], 0, 20000);
                // The length 2 (02 00 00 00) arrives in two pieces 300 ms apart, so the client has
                // to keep reading until all four bytes are in.
                stream.Write(new byte[] { 2, 0 }, 0, 2);
                Thread.Sleep(300);
                stream.Write(new byte[] { 0, 0, 7, 8 }, 0, 4);
                stream.Read(new byte[20000], 0, 20000);
                // Announces 10 bytes but sends only 3 and then closes, so the reply is cut short.
                stream.Write(BitConverter.GetBytes(10), 0, 4);
                stream.Write(new byte[] { 1, 2, 3 }, 0, 3);
            }
            listener.Stop();
        });

        Class_Connect.OpenConnection("127.0.0.1");
        string area = Class_Connect.ApplicationDir + @"Database\Area.mdb";
        await Class_Connect.Client_Send_GetReply("T102");
        Assert.Equal(new byte[] { 7, 8 }, File.ReadAllBytes(area));
        // The cut reply has to raise IOException instead of being written over the earlier file.
        await Assert.ThrowsAsync<IOException>(() => Class_Connect.Client_Send_GetReply("T102"));
        Assert.Equal(new byte[] { 7, 8 }, File.ReadAllBytes(area));
        await server;
    }

    [Fact]
    public void PushFromTheServerIsKept()
    {
        Class_Connect.StartClientlistner();
        using (var push = new TcpClient("127.0.0.1", 3710))
        {
            push.GetStream().Write(Encoding.ASCII.GetBytes("T00X"), 0, 4);
            push.ReceiveTimeout = 5000;
            // A zero-byte read means the listener has closed the push connection, and the 5 s
            // timeout turns a hang into an IOException.
            Assert.Equal(0, push.GetStream().Read(new byte[1], 0, 1));
        }
        // The message is stored asynchronously, so this polls up to 50 times at 100 ms each, 5 s
        // in all.
        for (int i = 0; i < 50 && Class_Connect.returnMessage != "T00X"; i++)
            Thread.Sleep(100);
        Assert.Equal("T00X", Class_Connect.returnMessage);
    }
}
