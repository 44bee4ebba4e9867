using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using KactusComBridge;
using Xunit;

namespace ComBridge.Tests
{
    /// <summary>
    /// Drives the real ComServiceProxy, as the desktop client does, against the application-server
    /// stand-in hosted in this process on a loopback port.
    /// </summary>
    public class ComServiceProxyTests : IDisposable
    {
        /// <summary>
        /// Collects everything written to Console, including the in-process server's prints; it is
        /// wrapped in TextWriter.Synchronized because service calls can print from other threads.
        /// </summary>
        private readonly StringWriter printed = new StringWriter();
        /// <summary>
        /// Kept so the dropped-connection test can host a new server on the same address the proxy
        /// already uses.
        /// </summary>
        private readonly int port;
        /// <summary>
        /// Not readonly because the dropped-connection test replaces the host with a fresh one.
        /// </summary>
        private ServiceHost host;
        private readonly ComServiceProxy proxy = new ComServiceProxy();
        /// <summary>
        /// Hold the out values of the last ProgramLogin made through Login.
        /// </summary>
        private object data;
        private string error;

        public ComServiceProxyTests()
        {
            Console.SetOut(TextWriter.Synchronized(printed));
            // Binding to port 0 lets the OS pick a free port; the listener is stopped so the
            // service host can bind that port right after.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = AppServer.AppServer.Host(port, "EMPLEADOS", "CARGOS");
            proxy.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            // The proxy is disposed before the host is aborted, so its session is ended while the
            // server still exists.
            proxy.Dispose();
            host.Abort();
        }

        private int Login(string user)
        {
            return proxy.ProgramLogin(new object[] { user }, out data, out error);
        }

        private void AssertPrinted(string line)
        {
            // The server may print after the proxy call has returned, so this polls up to 50 times
            // at 100 ms, about 5 seconds, before the final assertion.
            for (int i = 0; i < 50 && !printed.ToString().Contains(line); i++)
                Thread.Sleep(100);
            Assert.Contains(line, printed.ToString());
        }

        [Fact]
        public void ProgramLogin_ReturnsZeroAndDataForUser_OneAndErrorForEmptyUser()
        {
            Assert.Equal(0, Login("ana"));
            Assert.Equal(new object[] { "ana" }, data);
            Assert.Equal("", error);
            // An empty user gives result 1 and the server's message, while data is not checked
            // here.
            Assert.Equal(1, Login(""));
            Assert.Equal("Falta el usuario", error);
        }

        [Fact]
        public void Faults_BecomeComExceptionsWithServerText()
        {
            Assert.Contains("no esta iniciada", Assert.Throws<COMException>(() => proxy.AS_GetProviderNames()).Message);
            Login("ana");
            object ownerData = null;
            // OTRO is not one of the hosted providers, so the fault names it.
            Assert.Contains("OTRO", Assert.Throws<COMException>(() => proxy.AS_GetParams("OTRO", ref ownerData)).Message);
        }

        [Fact]
        public void AS_GetRecords_SendsParamsAsArrayAndClearsThem()
        {
            Login("ana");
            object ownerData = null;
            object parameters = new object[] { 7, "x" };
            // The server echoes what it received: the array {7, "x"} shows as [7,"x"], and its
            // length, 2, comes back as recsOut.
            Assert.Equal("EMPLEADOS \"SELECT\" [7,\"x\"]", proxy.AS_GetRecords("EMPLEADOS", -1, out int recsOut, 0, "SELECT", ref parameters, ref ownerData));
            Assert.Equal(2, recsOut);
            // The server put a new array into Params, yet the caller gets an empty string back.
            Assert.Equal("", parameters);
            parameters = 5;
            // A scalar 5 arrives wrapped as the one-element array [5], and a null command text
            // arrives as an empty string rather than null.
            Assert.Equal("EMPLEADOS \"\" [5]", proxy.AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal(1, recsOut);
            parameters = DBNull.Value;
            // DBNull.Value arrives as an array holding one empty string.
            Assert.Equal("EMPLEADOS \"\" [\"\"]", proxy.AS_GetRecords("EMPLEADOS", -1, out recsOut, 0, "", ref parameters, ref ownerData));
        }

        [Fact]
        public void AS_ApplyUpdates_TurnsNullIntoDBNull()
        {
            Login("ana");
            object ownerData = null;
            Assert.Equal(DBNull.Value, proxy.AS_ApplyUpdates("EMPLEADOS", "delta", 0, out int errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
        }

        [Fact]
        public void AS_DataRequest_SendsDBNullAsEmptyStringAndArraysAsTheyAre()
        {
            Login("ana");
            // DBNull.Value reaches the server as [""], while an object array below passes through
            // element by element.
            Assert.Equal("EMPLEADOS [\"\"]", proxy.AS_DataRequest("EMPLEADOS", DBNull.Value));
            Assert.Equal("CARGOS [\"a\",2]", proxy.AS_DataRequest("CARGOS", new object[] { "a", 2 }));
        }

        [Fact]
        public void AS_GetProviderNames_ReturnsServerProviders()
        {
            Login("ana");
            Assert.Equal("EMPLEADOS;CARGOS", proxy.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetParams_ReturnsOwnerData()
        {
            Login("ana");
            object ownerData = "propio";
            Assert.Equal("CARGOS params", proxy.AS_GetParams("CARGOS", ref ownerData));
            // OwnerData comes back unchanged as "propio".
            Assert.Equal("propio", ownerData);
        }

        [Fact]
        public void AS_RowRequest_ForwardsRowAndRequestType()
        {
            Login("ana");
            object ownerData = null;
            Assert.Equal("EMPLEADOS \"fila\" 3", proxy.AS_RowRequest("EMPLEADOS", "fila", 3, ref ownerData));
        }

        [Fact]
        public void AS_Execute_ReturnsServerParams()
        {
            Login("ana");
            object parameters = "p", ownerData = null;
            proxy.AS_Execute("EMPLEADOS", "BORRAR", ref parameters, ref ownerData);
            Assert.Equal("executed BORRAR", parameters);
        }

        [Fact]
        public void Generic_ReturnsServerDataAndResult()
        {
            Login("ana");
            Assert.Equal(2, proxy.Generic(new object[] { "a", "b" }, out object dataOut));
            Assert.Equal(new object[] { "b", "a" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerDate()
        {
            Login("ana");
            // Client and server share this machine's clock, so one minute either way is enough
            // tolerance.
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_ReachesServer()
        {
            Login("ana");
            proxy.ActualizarSalidas("P01");
            AssertPrinted("ActualizarSalidas(\"P01\")");
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsOnePathPerProgram()
        {
            Login("ana");
            proxy.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "x", "t", "c", out object dataOut);
            // One joined string per program: "P1" with "x", "t", "c" gives "P1 x t c".
            Assert.Equal(new object[] { "P1 x t c", "P2 x t c" }, dataOut);
        }

        [Fact]
        public void GenerarRMT_ReturnsServerResult()
        {
            Login("ana");
            Assert.Equal(3, proxy.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_ReachesServer()
        {
            Login("ana");
            proxy.AsignaEmpresa(new object[] { "E1" });
            AssertPrinted("AsignaEmpresa([\"E1\"])");
        }

        [Fact]
        public void EjecutarSQL_ReturnsServerDataAndError()
        {
            Login("ana");
            Assert.Equal(0, proxy.EjecutarSQL(new object[] { "SELECT 1" }, out object dataOut, out string sqlError));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            Assert.Equal("", sqlError);
        }

        [Fact]
        public void DroppedConnection_ReconnectsAndLogsInAgain_WithoutResendingUpdatesOrSql()
        {
            Login("ana");
            object ownerData = null, parameters = "";
            // Replacing the host drops the proxy's session; the new server knows only EMPLEADOS
            // and has no logged-in user.
            host.Abort();
            host = AppServer.AppServer.Host(port, "EMPLEADOS");
            // This succeeds only because the proxy reconnects and logs in again with the stored
            // user before the call reaches the server.
            Assert.NotNull(proxy.AS_GetRecords("EMPLEADOS", -1, out int recsOut, 0, "", ref parameters, ref ownerData));
            // Updates and SQL may already have run when the connection drops, so they fail rather
            // than run again, and the next call goes through the new session.
            foreach (var call in new Action[] {
                () => proxy.AS_ApplyUpdates("EMPLEADOS", "delta", 0, out int errorCount, ref ownerData),
                () => proxy.EjecutarSQL(new object[] { "UPDATE" }, out object dataOut, out string sqlError) })
            {
                host.Abort();
                host = AppServer.AppServer.Host(port, "EMPLEADOS");
                // The interrupted update or SQL call fails with a COMException and, as the
                // assertions at the end check, is never seen by the server.
                Assert.Throws<COMException>(call);
                // Returning "EMPLEADOS" alone shows this call reached the new host with a session.
                Assert.Equal("EMPLEADOS", proxy.AS_GetProviderNames());
            }
            // Four logins in all: the first one, the reconnect for AS_GetRecords and one for each
            // of the two loop passes; Split gives one more piece than there are matches.
            Assert.Equal(4, printed.ToString().Split(new[] { "ProgramLogin([\"ana\"])" }, StringSplitOptions.None).Length - 1);
            Assert.DoesNotContain("AS_ApplyUpdates(", printed.ToString());
            Assert.DoesNotContain("EjecutarSQL(", printed.ToString());
        }

        [Fact]
        public void Dispose_EndsServerSession()
        {
            Login("ana");
            // Closing the proxy ends its session, so the server disposes its per-session instance
            // and prints the user it had.
            proxy.Dispose();
            AssertPrinted("Session ended: \"ana\"");
        }
    }
}
