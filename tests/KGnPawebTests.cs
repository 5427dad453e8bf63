/*
 * Runs each KGnPaweb call against the KGnPawebWCF service, hosted in this process over net.tcp,
 * and checks both the server's answers and how the client converts inputs, results and faults.
 * xUnit makes a new instance for every test, so the constructor opens a fresh host on a free port
 * and Dispose aborts it. The server's provider store is static and outlives every host, so each
 * test applies packets under its own provider name. DropSession makes the server lose all
 * sessions; the later tests use it to sort the calls that log in again by replaying the last
 * ProgramLogin from the calls that fail.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KGnPawebBD;
using Xunit;

namespace KGnPawebBD.Tests
{
    // Drives KGnPaweb as the Delphi client does, against the stand-in server opened on a free
    // loopback port for each test.
    public class KGnPawebTests : IDisposable
    {
        /// <summary>
        /// Text the tests expect in the COMException of a call that fails once its session is gone
        /// and is not retried.
        /// </summary>
        private const string Inactivity = "El tiempo de inactividad ha sido superado";
        private readonly int port;
        private ServiceHost host;
        private readonly KGnPaweb server = new KGnPaweb();
        /// <summary>
        /// Shared by every AS_ call of one test; a fresh instance starts it at null, which the
        /// AS_Execute check near the end relies on.
        /// </summary>
        private object ownerData;

        public KGnPawebTests()
        {
            // Port 0 makes the OS pick a free loopback port; the listener is stopped so the host
            // can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = KGnPawebWCF.Program.Open(port);
        }

        public void Dispose()
        {
            host.Abort();
        }

        /// <summary>
        /// The user is always "ana", so a test chooses only the password; an empty one is refused
        /// by the server.
        /// </summary>
        private int Login(string password, out object dataOut, out string error)
        {
            return server.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
        }

        private void SetAppserver()
        {
            server.Set_Appserver("localhost:" + port, "KGnPawebWCF");
        }

        private void Connect()
        {
            SetAppserver();
            object dataOut;
            string error;
            Assert.Equal(0, Login("clave", out dataOut, out error));
        }

        // The server drops every session: the host is aborted and opened again on the same port.
        private void DropSession()
        {
            host.Abort();
            host = KGnPawebWCF.Program.Open(port);
        }

        private object Apply(string provider, string packet)
        {
            int errorCount;
            object result = server.AS_ApplyUpdates(provider, Encoding.UTF8.GetBytes(packet), 0, out errorCount, ref ownerData);
            Assert.Equal(0, errorCount);
            return result;
        }

        private object GetRecords(string provider, object parameters, string commandText)
        {
            int recsOut;
            // Count -1 comes back unchanged as RecsOut, because the server copies Count into it.
            object records = server.AS_GetRecords(provider, -1, out recsOut, 0, commandText, ref parameters, ref ownerData);
            Assert.Equal(-1, recsOut);
            // The server never writes Params, so whatever is sent, the client is expected to hand
            // back an empty string.
            Assert.Equal("", parameters);
            return records;
        }

        private static string Text(object packet)
        {
            return Encoding.UTF8.GetString((byte[])packet);
        }

        [Fact]
        public void SetAppserverAndProgramLogin_OpenASession()
        {
            SetAppserver();
            object dataOut;
            string error;
            Assert.Equal(0, Login("clave", out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, (object[])dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void AS_ApplyUpdates_SendsTheDeltaAndTurnsANullAnswerIntoDBNull()
        {
            Connect();
            // The server answers null, and the client is expected to give DBNull.Value in its
            // place.
            Assert.Same(DBNull.Value, Apply("dspApply", "delta"));
            Assert.Equal("delta", Text(GetRecords("dspApply", new object[] { 1 }, "SELECT")));
            // The stand-in's store is held, so the server applies the delta only after the call has
            // timed out: the timeout is reported and the delta is not sent again.
            var channel = (IContextChannel)typeof(KGnPaweb).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            // The client's private "com" field is read by reflection so the timeout can be cut to
            // one second.
            channel.OperationTimeout = TimeSpan.FromSeconds(1);
            // The host runs in this process, so holding the static Providers dictionary blocks the
            // server's AS_ApplyUpdates, which locks the same object, until the call has timed out.
            lock (typeof(KGnPawebWCF.KGnPawebWCF).GetField("Providers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
                Assert.Contains(Inactivity, Assert.Throws<COMException>(() => Apply("dspApply", "tarde")).Message);
        }

        [Fact]
        public void AS_GetRecords_AnswersThePacketAndResetsParams()
        {
            Connect();
            Apply("dspRecords", "registros");
            Assert.Equal("registros", Text(GetRecords("dspRecords", new object[] { "p1", 2 }, "SELECT 1")));
        }

        [Fact]
        public void AS_DataRequestGetParamsRowRequestAndExecute_ReachTheProvider()
        {
            Connect();
            Apply("dspRow", "fila");
            // The server joins Data with commas, so { "a", 1 } gives "a,1".
            Assert.Equal("a,1", server.AS_DataRequest("dspRow", new object[] { "a", 1 }));
            // The server answers AS_GetParams with the provider name itself.
            Assert.Equal("dspRow", server.AS_GetParams("dspRow", ref ownerData));
            // The row request returns the packet stored by Apply, still UTF-8 bytes.
            Assert.Equal("fila", Text(server.AS_RowRequest("dspRow", 7, 1, ref ownerData)));
            object parameters = "x";
            server.AS_Execute("dspRow", "UPDATE T", ref parameters, ref ownerData);
            // The server copies CommandText into OwnerData, and the client is expected to carry it
            // back through the ref argument.
            Assert.Equal("UPDATE T", ownerData);
        }

        [Fact]
        public void AS_GetProviderNames_ListsTheAppliedProviders()
        {
            Connect();
            Apply("dspNames", "n");
            // The store is shared by every test, so the list is split and searched rather than
            // compared whole.
            Assert.Contains("dspNames", ((string)server.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void Generic_AnswersTheServersOutput()
        {
            Connect();
            object dataOut;
            // The server returns the input's length, 2, and echoes the input as pDataOUT.
            Assert.Equal(2, server.Generic(new object[] { "SALUDO", 3 }, out dataOut));
            Assert.Equal(new object[] { "SALUDO", 3 }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_AnswersTheServersClock()
        {
            Connect();
            // Server and test share one machine clock, so a window of one minute either side is
            // enough.
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_ReachesTheServer()
        {
            SetAppserver();
            // Before login, the server's fault names ProgramLogin, and the client is expected to
            // raise it as a COMException.
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => server.ActualizarSalidas("KNmEmple")).Message);
            Connect();
            server.ActualizarSalidas("KNmEmple");
        }

        [Fact]
        public void BuscarPathProgramaArreglo_AnswersAPathForEachProgram()
        {
            Connect();
            object dataOut;
            server.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "?x", "A", "ana", out dataOut);
            // The server builds type/user/program followed by the params text: "A" + "/" + "ana" +
            // "/" + "P1" + "?x" gives "A/ana/P1?x".
            Assert.Equal(new object[] { "A/ana/P1?x", "A/ana/P2?x" }, (object[])dataOut);
        }

        [Fact]
        public void GenerarRMT_AnswersTheServersResult()
        {
            Connect();
            // The server returns the input's length, here 3.
            Assert.Equal(3, server.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void AsignaEmpresa_ReachesTheServer()
        {
            SetAppserver();
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => server.AsignaEmpresa(new object[] { "01" })).Message);
            Connect();
            server.AsignaEmpresa(new object[] { "01" });
        }

        [Fact]
        public void EjecutarSQL_AnswersTheRowsAndError()
        {
            Connect();
            object dataOut;
            string error;
            // The server returns the input's length, 1, echoes the input and sends an empty error.
            Assert.Equal(1, server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            // Disposing a client that never connected must not throw; disposing a connected one
            // must make later calls fail.
            server.Dispose();
            Connect();
            server.Dispose();
            Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        }

        [Fact]
        public void Conversions_DBNullAndNonArrayInputsAndNullCommandText()
        {
            Connect();
            Apply("dspConv", "c");
            // A null CommandText is expected to reach the server as "", which the server echoes
            // into OwnerData.
            Assert.Equal("c", Text(GetRecords("dspConv", DBNull.Value, null)));
            Assert.Equal("", ownerData);
            // A Params value that is not an array is accepted as well.
            Assert.Equal("c", Text(GetRecords("dspConv", "uno", null)));
            // The server joins Data, so "" means DBNull arrives as an empty element, as the
            // Generic case below shows.
            Assert.Equal("", server.AS_DataRequest("dspConv", DBNull.Value));
            object dataOut;
            // DBNull is expected to become the one-element array { "" }, so the server's length
            // answer is 1.
            Assert.Equal(1, server.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, (object[])dataOut);
        }

        [Fact]
        public void ServerFaults_ReachTheCallerAsCOMExceptionWithTheirText()
        {
            SetAppserver();
            Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => server.BuscarFechaServidor()).Message);
            Connect();
            // dspNone was never applied, so the server's lookup fails with a fault that names it.
            Assert.Contains("dspNone", Assert.Throws<COMException>(() => GetRecords("dspNone", DBNull.Value, "")).Message);
        }

        [Fact]
        public void AfterADroppedSession_TheASCallsAndEjecutarSQLLogInAgainAndAnswer()
        {
            Connect();
            Apply("dspAgain", "otra vez");
            DropSession();
            // The packet survives the drop because the store is static; the call succeeds only if
            // the client logs in again first.
            Assert.Equal("otra vez", Text(GetRecords("dspAgain", DBNull.Value, "")));
            DropSession();
            Assert.Same(DBNull.Value, Apply("dspAgain", "de nuevo"));
            DropSession();
            Assert.Equal("a", server.AS_DataRequest("dspAgain", new object[] { "a" }));
            DropSession();
            Assert.Contains("dspAgain", ((string)server.AS_GetProviderNames()).Split(','));
            DropSession();
            Assert.Equal("dspAgain", server.AS_GetParams("dspAgain", ref ownerData));
            DropSession();
            Assert.Equal("de nuevo", Text(server.AS_RowRequest("dspAgain", 1, 1, ref ownerData)));
            DropSession();
            object dataOut;
            string error;
            Assert.Equal(1, server.EjecutarSQL(new object[] { "SELECT 2" }, out dataOut, out error));
            Assert.Equal(new object[] { "SELECT 2" }, (object[])dataOut);
        }

        [Fact]
        public void AfterADroppedSession_TheOtherCallsReportInactivityAndAS_ExecuteReports()
        {
            Connect();
            object dataOut;
            var calls = new Action[]
            {
                () => server.Generic(new object[] { "a" }, out dataOut),
                () => server.BuscarFechaServidor(),
                () => server.ActualizarSalidas("P"),
                () => server.BuscarPathProgramaArreglo(new object[] { "P" }, "", "A", "ana", out dataOut),
                () => server.GenerarRMT(new object[] { "a" }),
                () => server.AsignaEmpresa(new object[] { "01" }),
            };
            // Each call gets its own dropped session, since a failed call leaves the client
            // without one.
            foreach (var call in calls)
            {
                DropSession();
                Assert.Contains(Inactivity, Assert.Throws<COMException>(call).Message);
            }
            // A new login is needed after the loop, so that AS_Execute also meets a session
            // dropped after a good login.
            Connect();
            DropSession();
            object parameters = "";
            var e = Assert.Throws<COMException>(() => server.AS_Execute("dspExec", "UPDATE T", ref parameters, ref ownerData));
            Assert.DoesNotContain(Inactivity, e.Message);
            // The field was null at the start of this test, and the failed call must leave it
            // null.
            Assert.Null(ownerData);
        }

        [Fact]
        public void ProgramLogin_WithNoServerReturnsOneAndAReplayedRefusedLoginThrows()
        {
            Connect();
            host.Abort();
            object dataOut;
            string error;
            // With the host aborted, the login is expected to return 1 with the error text filled
            // in and dataOut set to 0, not to throw.
            Assert.Equal(1, Login("clave", out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.False(string.IsNullOrEmpty(error));

            host = KGnPawebWCF.Program.Open(port);
            Connect();
            // The server refuses an empty password and returns 1.
            Assert.Equal(1, Login("", out dataOut, out error));
            DropSession();
            // The replayed login is the last one, which was refused, so the exact refusal text
            // comes back as a COMException.
            Assert.Equal("Usuario o clave no validos", Assert.Throws<COMException>(() => server.AS_GetProviderNames()).Message);
        }
    }
}
