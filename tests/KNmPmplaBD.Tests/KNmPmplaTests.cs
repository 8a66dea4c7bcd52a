using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text.RegularExpressions;
using Xunit;

namespace KNmPmplaBD.Tests
{
    // Each test gets the stand-in app server on a free loopback port and a KNmPmpla joined to it.
    public class KNmPmplaTests : IDisposable
    {
        /// <summary>
        /// The tests expect a COMException message to end with this text when the connection is
        /// gone and the call is not made again.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        readonly int port;
        readonly ServerLog serverLog = new ServerLog();
        readonly KNmPmpla kn = new KNmPmpla();
        /// <summary>
        /// This field is not readonly because the dropped-connection test closes the host and opens
        /// a new one on the same port.
        /// </summary>
        ServiceHost host;

        public KNmPmplaTests()
        {
            // Port 0 makes the system pick a free port. The listener is stopped again so that the
            // ServiceHost can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // Console.SetOut affects the whole process, so the server's Log lines land in
            // serverLog. Synchronized matters because the server may write from its own threads.
            Console.SetOut(TextWriter.Synchronized(serverLog));
            host = AppServer.AppServer.Open(port);
            kn.Set_Appserver("localhost", port.ToString());
        }

        public void Dispose()
        {
            // Abort ends the host at once, without waiting for open sessions such as kn's to
            // close.
            host.Abort();
        }

        // The server's console. Once it prints a line starting with DropAfter, it drops that
        // session's connection, so the call has run on the server but its answer is lost.
        class ServerLog : StringWriter
        {
            /// <summary>
            /// This holds the name of a call that should trigger a drop. It is cleared when it
            /// fires, so only the first matching line drops a connection.
            /// </summary>
            public string DropAfter;

            public override void WriteLine(string value)
            {
                base.WriteLine(value);
                if (DropAfter != null && value.StartsWith(DropAfter))
                {
                    DropAfter = null;
                    // WriteLine runs inside the server operation that logged the line, so
                    // OperationContext.Current is that session. Aborting its channel loses the
                    // answer.
                    OperationContext.Current.Channel.Abort();
                }
            }
        }

        /// <summary>
        /// The helper logs in first, so a reconnect could log in again, then clears the log and
        /// arms the drop. The regex with "^" and Multiline counts log lines that start with the
        /// call name. Exactly one such line, for example "EjecutarSQL {\"UPDATE nomina\"}
        /// {\"001\"}"... or with null company, shows the server ran the call once.
        /// </summary>
        void AssertRunOnceAndReported(string call, Action run)
        {
            object data;
            string error;
            kn.ProgramLogin(new object[] { "ana", "secreto" }, out data, out error);
            serverLog.GetStringBuilder().Clear();
            serverLog.DropAfter = call;
            var ex = Assert.Throws<COMException>(run);
            Assert.EndsWith(Inactivity, ex.Message);
            Assert.Single(Regex.Matches(serverLog.ToString(), "^" + call, RegexOptions.Multiline));
        }

        [Fact]
        public void ProgramLogin_AcceptsUserAndPassword_RejectsEmptyPassword()
        {
            object data;
            string error;
            Assert.Equal(0, kn.ProgramLogin(new object[] { "ana", "secreto" }, out data, out error));
            Assert.Equal(new object[] { "ana" }, (object[])data);

            Assert.Equal(1, kn.ProgramLogin(new object[] { "ana", "" }, out data, out error));
            Assert.Equal("Usuario o clave vacios", error);

            // With the host closed, ProgramLogin still returns 1 with a non-empty error instead of
            // throwing.
            host.Close();
            Assert.Equal(1, kn.ProgramLogin(new object[] { "ana", "secreto" }, out data, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void Generic_SendsArray_AndDBNullAsEmptyString()
        {
            object data;
            Assert.Equal(0, kn.Generic(new object[] { "eco", 7 }, out data));
            Assert.Equal(new object[] { "eco", 7 }, (object[])data);

            // DBNull reaches the server as {""}, and Generic echoes its input, so data shows what
            // was sent.
            kn.Generic(DBNull.Value, out data);
            Assert.Equal(new object[] { "" }, (object[])data);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerDate()
        {
            // The server runs in this process and uses the same clock, so a one-minute window is
            // enough.
            Assert.InRange(kn.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_AndAsignaEmpresa_ReachTheServer()
        {
            kn.ActualizarSalidas("NMPMPLA");
            kn.AsignaEmpresa(new object[] { "001" });
            // Show wraps strings in quotes, so these are the exact log lines.
            Assert.Contains("ActualizarSalidas \"NMPMPLA\"", serverLog.ToString());
            Assert.Contains("AsignaEmpresa \"001\"", serverLog.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsOnePathPerProgram()
        {
            object data;
            kn.BuscarPathProgramaArreglo(new object[] { "NMPMPLA", "NMLIQUI" }, "", "U", "ana", out data);
            Assert.Equal(new object[] { "Programas\\NMPMPLA.exe", "Programas\\NMLIQUI.exe" }, (object[])data);
        }

        [Fact]
        public void GenerarRMT_ReturnsServerAnswer()
        {
            Assert.Equal(0, kn.GenerarRMT(new object[] { "2026", "12" }));
            // An empty array gives 1 from the server.
            Assert.Equal(1, kn.GenerarRMT(new object[0]));
        }

        [Fact]
        public void EjecutarSQL_ReturnsDataOrError()
        {
            object data;
            string error;
            Assert.Equal(0, kn.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
            Assert.Equal(new object[] { "SELECT 1" }, (object[])data);

            Assert.Equal(1, kn.EjecutarSQL(new object[] { "" }, out data, out error));
            Assert.Equal("SQL vacio", error);

            AssertRunOnceAndReported("EjecutarSQL", () => kn.EjecutarSQL(new object[] { "UPDATE nomina" }, out data, out error));
            // After the dropped call, the next call works again.
            Assert.Equal(0, kn.EjecutarSQL(new object[] { "SELECT 1" }, out data, out error));
        }

        [Fact]
        public void AS_GetProviderNames_ReturnsServerProviders()
        {
            Assert.Equal("dspEmpleados,dspNomina", kn.AS_GetProviderNames());
        }

        [Fact]
        public void AS_GetRecords_SendsDBNullParamsAsOneElement_NullCommandTextAsEmpty_AndClearsParams()
        {
            int recs;
            object parameters = DBNull.Value, owner = "o";
            // Traced through Show: the provider name, then Show("") gives "\"\"", then the DBNull
            // parameters arrive as {""}. This shows that a null CommandText is sent as an empty
            // string.
            Assert.Equal("dspEmpleados \"\" {\"\"}", kn.AS_GetRecords("dspEmpleados", 10, out recs, 0, null, ref parameters, ref owner));
            Assert.Equal(10, recs);

            parameters = 5;
            Assert.Equal("dspEmpleados \"SELECT\" {5}", kn.AS_GetRecords("dspEmpleados", 10, out recs, 0, "SELECT", ref parameters, ref owner));
            // The server never assigns Params, so it returns {5}. The empty string therefore comes
            // from KNmPmpla.
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_ApplyUpdates_NullAnswerBecomesDBNull()
        {
            int errors;
            object owner = "o";
            // The server returns null, and the caller sees DBNull.Value.
            Assert.Same(DBNull.Value, kn.AS_ApplyUpdates("dspEmpleados", "delta", 0, out errors, ref owner));
            Assert.Equal(0, errors);

            AssertRunOnceAndReported("AS_ApplyUpdates", () => kn.AS_ApplyUpdates("dspEmpleados", "delta", 0, out errors, ref owner));
        }

        [Fact]
        public void AS_DataRequest_SendsArray_AndDBNullAsEmptyString()
        {
            Assert.Equal(3, kn.AS_DataRequest("dspEmpleados", new object[] { "a", "b", "c" }));
            // DBNull is sent as the one-element array {""}, so the server counts 1.
            Assert.Equal(1, kn.AS_DataRequest("dspEmpleados", DBNull.Value));
            Assert.Contains("AS_DataRequest \"dspEmpleados\" {\"\"}", serverLog.ToString());
        }

        [Fact]
        public void AS_GetParams_ReturnsServerAnswer()
        {
            object owner = "o";
            Assert.Equal("o", kn.AS_GetParams("dspNomina", ref owner));
        }

        [Fact]
        public void AS_RowRequest_ReturnsServerAnswer()
        {
            object owner = "o";
            Assert.Equal("fila 1", kn.AS_RowRequest("dspNomina", "fila 1", 1, ref owner));
        }

        [Fact]
        public void AS_Execute_ReturnsThroughRefArguments()
        {
            object parameters = 5, owner = "o";
            kn.AS_Execute("dspNomina", "EXEC cierre", ref parameters, ref owner);
            // The server leaves Params unchanged and sets OwnerData to the command text.
            Assert.Equal(5, parameters);
            Assert.Equal("EXEC cierre", owner);
        }

        [Fact]
        public void ServerFault_ReachesCallerAsCOMExceptionWithServerText()
        {
            object owner = "o";
            var ex = Assert.Throws<COMException>(() => kn.AS_GetParams("dspNada", ref owner));
            // The FaultException text from CheckProvider arrives as the COMException message
            // without change.
            Assert.Equal("Provider not found: dspNada", ex.Message);
        }

        [Fact]
        public void DroppedConnection_AS_GetRecordsReconnectsAndLogsInAgain_BuscarFechaServidorDoesNot()
        {
            object data, parameters = DBNull.Value, owner = "o";
            string error;
            int recs;
            // kn logs in, so it has credentials it can send again. The other instance below only
            // opens a session and never logs in.
            kn.ProgramLogin(new object[] { "ana", "secreto" }, out data, out error);
            var other = new KNmPmpla();
            other.Set_Appserver("localhost", port.ToString());
            other.BuscarFechaServidor();
            // Restarting the host ends both sessions.
            host.Close();
            host = AppServer.AppServer.Open(port);
            serverLog.GetStringBuilder().Clear();

            Assert.Equal("dspEmpleados \"SELECT\" {\"\"}", kn.AS_GetRecords("dspEmpleados", 10, out recs, 0, "SELECT", ref parameters, ref owner));
            // The log shows kn logged in again with the saved user and password before it ran
            // AS_GetRecords.
            Assert.Contains("ProgramLogin \"ana\" \"secreto\"", serverLog.ToString());

            // The other instance has no login to repeat, so it gets the inactivity error instead
            // of reconnecting.
            var ex = Assert.Throws<COMException>(() => other.BuscarFechaServidor());
            Assert.EndsWith(Inactivity, ex.Message);
        }

        [Fact]
        public void Dispose_ReleasesTheChannel()
        {
            kn.Dispose();
            Assert.Throws<COMException>(() => kn.BuscarFechaServidor());
        }
    }
}
