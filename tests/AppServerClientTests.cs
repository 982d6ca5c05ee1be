using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using DataAccess;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataAccess.Tests
{
    /// <summary>
    /// Drives AppServerClient as a COM caller does, against the stand-in server hosted in-process.
    /// </summary>
    public class AppServerClientTests
    {
        /// <summary>
        /// The expected text after the exception name when a call on a session that was open before
        /// the restart fails.
        /// </summary>
        const string Inactivity = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Static initializers run in textual order, so Port is set before host starts. If these
        /// two lines were swapped, the server would be started with port 0.
        /// </summary>
        static readonly int Port = FreePort();
        static ServiceHost host = AppServer.Program.Start(Port);

        /// <summary>
        /// Binding to port 0 lets the system pick a free port. The port is read and then released
        /// for the server to take.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// loginOut is {user, counter}, and the counter is the server's static login count.
        /// loginCount is therefore this login's number among all logins since the process started.
        /// </summary>
        static AppServerClient Connect(out int loginCount)
        {
            var client = new AppServerClient();
            IAppServerClient server = client;
            server.Set_Appserver("localhost", Port.ToString());
            object loginOut;
            string error;
            Assert.Equal(0, server.ProgramLogin(new object[] { "ADMIN" }, out loginOut, out error));
            loginCount = (int)((object[])loginOut)[1];
            return client;
        }

        static AppServerClient Connect()
        {
            int loginCount;
            return Connect(out loginCount);
        }

        /// <summary>
        /// params gathers the rows into one object[], and that array is sent as Delta. The stub
        /// appends each element to the provider's list, and a MaxErrors of -1 sets no limit.
        /// </summary>
        static void ApplyRows(Midas.IAppServer midas, string provider, params object[] rows)
        {
            int errorCount;
            object ownerData = null;
            midas.AS_ApplyUpdates(provider, rows, -1, out errorCount, ref ownerData);
        }

        [Fact]
        public void ProgramLogin_AcceptsAUserAndRejectsAnEmptyOneWithTheServersText()
        {
            IAppServerClient server = new AppServerClient();
            server.Set_Appserver("localhost", Port.ToString());
            object loginOut;
            string error;
            Assert.Equal(0, server.ProgramLogin(new object[] { "ANA" }, out loginOut, out error));
            Assert.Equal("ANA", ((object[])loginOut)[0]);
            // The stub answers an empty user with code 1 and its own text, and the client passes
            // both through unchanged.
            Assert.Equal(1, server.ProgramLogin(new object[] { "" }, out loginOut, out error));
            Assert.Equal("Falta el usuario", error);
        }

        [Fact]
        public void ApplyUpdates_ReturnsDBNullForTheServersNullResult()
        {
            Midas.IAppServer midas = Connect();
            int errorCount;
            object ownerData = null;
            // The stub returns null, but the caller receives DBNull.Value.
            Assert.Equal(DBNull.Value, midas.AS_ApplyUpdates("Aplicar", new object[] { "fila" }, -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
        }

        [Fact]
        public void GetRecords_ReturnsTheRowsAndSendsNullTextAndDBNullParamsAsTheCodeShapesThem()
        {
            Midas.IAppServer midas = Connect();
            ApplyRows(midas, "Clientes", new object[] { 1, "Ana" }, new object[] { 2, "Luis" });
            int recsOut;
            object parameters = DBNull.Value, ownerData = null;
            // A Count of 1 makes the stub take only the first of the two rows.
            var records = (object[])midas.AS_GetRecords("Clientes", 1, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(1, recsOut);
            Assert.Equal(new object[] { 1, "Ana" }, records[0]);
            // The stub echoes {CommandText, Params} into OwnerData. This shows a null CommandText
            // arrives as "" and DBNull params arrive as {""}.
            Assert.Equal(new object[] { "", new object[] { "" } }, ownerData);
            // The ref argument that was sent as DBNull comes back as an empty string.
            Assert.Equal("", parameters);
        }

        [Fact]
        public void GetRecords_SendsAScalarParamAsAOneElementArray()
        {
            Midas.IAppServer midas = Connect();
            ApplyRows(midas, "Escalar", "fila");
            int recsOut;
            object parameters = 5, ownerData = null;
            midas.AS_GetRecords("Escalar", -1, out recsOut, 0, "SELECT", ref parameters, ref ownerData);
            // The scalar 5 reaches the server as the one-element array {5}.
            Assert.Equal(new object[] { "SELECT", new object[] { 5 } }, ownerData);
        }

        [Fact]
        public void GetProviderNames_ListsTheProvidersThatHoldRows()
        {
            Midas.IAppServer midas = Connect();
            ApplyRows(midas, "Proveedores", "fila");
            // The test uses Contains rather than Equal because other tests add providers to the
            // same static dictionary.
            Assert.Contains("Proveedores", ((string)midas.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void ExecuteThenGetParams_ReturnsTheParamsKept()
        {
            Midas.IAppServer midas = Connect();
            object parameters = new object[] { "p1", 7 }, ownerData = null;
            midas.AS_Execute("Ejecutar", "UPDATE", ref parameters, ref ownerData);
            // The stub keeps Params per provider name on AS_Execute, and AS_GetParams returns what
            // was kept.
            Assert.Equal(new object[] { "p1", 7 }, midas.AS_GetParams("Ejecutar", ref ownerData));
        }

        [Fact]
        public void DataRequestSendsDBNullAsOneEmptyString_RowRequestReturnsTheRow()
        {
            Midas.IAppServer midas = Connect();
            // DBNull data reaches the server as {""}, which the stub sends back.
            Assert.Equal(new object[] { "" }, midas.AS_DataRequest("Datos", DBNull.Value));
            object ownerData = null;
            Assert.Equal(new object[] { 3, "x" }, midas.AS_RowRequest("Datos", new object[] { 3, "x" }, 0, ref ownerData));
        }

        [Fact]
        public void Generic_ReturnsTheServersOutput()
        {
            IAppServerClient server = Connect();
            object output;
            // The stub returns the input's length, 2, and echoes the input, nested array included.
            Assert.Equal(2, server.Generic(new object[] { "a", new object[] { 1, 2 } }, out output));
            Assert.Equal(new object[] { "a", new object[] { 1, 2 } }, output);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServersDate()
        {
            IAppServerClient server = Connect();
            // The server runs in this process, so its clock is the test's clock and a minute's
            // margin is enough.
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_ReachesTheServer()
        {
            IAppServerClient server = Connect();
            // The test passes if the call throws nothing.
            server.ActualizarSalidas("PROG01");
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsAPathForEachProgram()
        {
            IAppServerClient server = Connect();
            object output;
            server.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "modo=1", "A", "ADMIN", out output);
            // The stub builds each entry as "/" + user code + "/" + program + "?" + params, for
            // example "/ADMIN/P1?modo=1".
            Assert.Equal(new object[] { "/ADMIN/P1?modo=1", "/ADMIN/P2?modo=1" }, output);
        }

        [Fact]
        public void GenerarRMT_ReturnsTheServersCount()
        {
            IAppServerClient server = Connect();
            Assert.Equal(3, server.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AsignaEmpresa_SetsTheCompanyOfTheSession()
        {
            IAppServerClient server = Connect();
            server.AsignaEmpresa(new object[] { "EMP1" });
            object output;
            string error;
            server.EjecutarSQL(new object[] { "SELECT 1" }, out output, out error);
            // company is an instance field and the service is PerSession. The company set here
            // therefore shows up at index 1 of EjecutarSQL's output only on this same client.
            Assert.Equal("EMP1", ((object[])output)[1]);
        }

        [Fact]
        public void EjecutarSQL_ReturnsTheServersCodeAndOutput()
        {
            IAppServerClient server = Connect();
            object output;
            string error;
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 2" }, out output, out error));
            Assert.Equal("SELECT 2", ((object[])output)[0]);
        }

        [Fact]
        public void Errors_ReachTheCallerAsCOMExceptionsWithTheTextsTheCodeBuilds()
        {
            var client = Connect();
            int recsOut;
            object parameters = DBNull.Value, ownerData = null;
            // The FaultException text thrown by the stub becomes the COMException message word for
            // word.
            var fault = Assert.Throws<COMException>(() => client.AS_GetRecords("SinFilas", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal("El proveedor SinFilas no tiene registros", fault.Message);
            object loginOut;
            string error;
            // This calls the class directly with a string where the interface passes an array, and
            // a COMException is thrown.
            Assert.Throws<COMException>(() => client.ProgramLogin("ADMIN", out loginOut, out error));
            // This client never called Set_Appserver. The message starts with the exception's type
            // name followed by two spaces.
            var notSet = Assert.Throws<COMException>(() => new AppServerClient().GenerarRMT(new object[0]));
            Assert.StartsWith("System.NullReferenceException  ", notSet.Message);
        }

        [Fact]
        public void Dispose_ReleasesTheChannel()
        {
            var client = Connect();
            client.Dispose();
            // After Dispose, any call fails with a message naming ObjectDisposedException.
            Assert.StartsWith("System.ObjectDisposedException", Assert.Throws<COMException>(() => client.GenerarRMT(new object[0])).Message);
        }

        [Fact]
        public void AfterARestart_TimedOutCallsAreRetriedThroughANewLoginWhereTheCodeRetries()
        {
            // Each of these six clients logs in before the restart and later makes one kind of
            // call on its stale session.
            var execute = Connect();
            var generic = Connect();
            var date = Connect();
            var apply = Connect();
            var sql = Connect();
            int loginCount;
            var retried = Connect(out loginCount);
            ApplyRows(retried, "Reconexion", "fila");
            // Closing the host drops every session. The static rows remain because the process
            // keeps running.
            host.Close();
            host = AppServer.Program.Start(Port);

            int recsOut;
            object parameters = DBNull.Value, ownerData = null, output;
            // This call succeeds on a stale session and still sees the row stored before the
            // restart.
            Assert.Equal(new object[] { "fila" }, retried.AS_GetRecords("Reconexion", -1, out recsOut, 0, null, ref parameters, ref ownerData));
            string error;
            retried.ProgramLogin(new object[] { "ADMIN" }, out output, out error);
            // With loginCount n, the new login during the retried GetRecords is n+1 and this
            // explicit login is n+2.
            Assert.Equal(loginCount + 2, ((object[])output)[1]);

            // The exact messages differ by member. This one has no space between the exception
            // name and the text, while BuscarFechaServidor and EjecutarSQL put two spaces there.
            Assert.Equal("System.TimeoutException" + Inactivity,
                Assert.Throws<COMException>(() => execute.AS_Execute("Reconexion", "", ref parameters, ref ownerData)).Message);
            Assert.Equal("System.TimeoutException" + Inactivity,
                Assert.Throws<COMException>(() => generic.Generic(new object[] { 1 }, out output)).Message);
            Assert.Equal("System.TimeoutException  " + Inactivity,
                Assert.Throws<COMException>(() => date.BuscarFechaServidor()).Message);

            // Calls that change data reconnect but are not sent again: the server may have run them.
            Assert.Equal("System.TimeoutException" + Inactivity,
                Assert.Throws<COMException>(() => ApplyRows(apply, "Reconexion", "otra")).Message);
            Assert.Equal("System.TimeoutException  " + Inactivity,
                Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "UPDATE" }, out output, out error)).Message);
            // The failed attempt left this client reconnected, so the same call now goes through.
            ApplyRows(apply, "Reconexion", "otra");
            // "otra" appears only once, which shows the failed AS_ApplyUpdates was not sent again.
            Assert.Equal(new object[] { "fila", "otra" }, retried.AS_GetRecords("Reconexion", -1, out recsOut, 0, null, ref parameters, ref ownerData));
        }
    }
}
