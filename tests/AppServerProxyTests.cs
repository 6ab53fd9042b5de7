/*
 * Drives AppServerProxy through its COM-facing methods against AppServerStub, hosted in-process on
 * one loopback port picked once for the whole class. Each test instance starts its own host and
 * proxy in field initializers, and Dispose tears both down so the same port is free for the next
 * test. The stub keeps user, company and program per session, so Login must follow every
 * Set_Appserver, while its provider table is static and outlives restarts and other tests. The
 * stub builds its replies from its inputs, so each expected string is the input traced through it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using AppServerBridge.ServiceReference;
using Microsoft.VisualBasic;
using Xunit;

namespace AppServerBridge.Tests
{
    /// <summary>
    /// Each test calls AppServerProxy as a COM client does, against the stand-in server from stubs/
    /// started on a loopback port of its own.
    /// </summary>
    public class AppServerProxyTests : IDisposable
    {
        /// <summary>
        /// Static, so every test and every Restart reuse this port number.
        /// </summary>
        static readonly string Port = FreePort();
        /// <summary>
        /// Not readonly because Restart swaps in a new host on the same port.
        /// </summary>
        ServiceHost server = AppServerStub.Program.Start("127.0.0.1", Port);
        readonly AppServerProxy proxy = new AppServerProxy();

        /// <summary>Runs AS_ApplyUpdates and EjecutarSQL, then drops the connection instead of answering.</summary>
        public class UnansweredService : AppServerStub.AppServerService, IAppServerService
        {
            /// <summary>
            /// Static and never reset, so it counts calls across every host; only the reconnection
            /// test uses this service and expects exactly 2.
            /// </summary>
            public static int Calls;

            public new object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
            {
                Calls++;
                // Redeclaring IAppServerService maps the operation to this method rather than the
                // base one; aborting first lets the base still run while the client never receives
                // a reply.
                OperationContext.Current.Channel.Abort();
                return base.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            }

            public new int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
            {
                Calls++;
                OperationContext.Current.Channel.Abort();
                return base.EjecutarSQL(pDataIN, out pDataOUT, out pStError);
            }
        }

        static string FreePort()
        {
            // Port 0 makes the OS pick any free port, which LocalEndpoint reports once Start has
            // bound it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port.ToString();
        }

        public void Dispose()
        {
            proxy.Dispose();
            // Abort also copes with a host that a test has already aborted, as the server-gone
            // test leaves it.
            server.Abort();
        }

        void Login(string user = "ana")
        {
            // Each Set_Appserver opens a new session, so the login below is what gives the stub
            // its user for the calls that follow.
            proxy.Set_Appserver("127.0.0.1", Port);
            object dataOut;
            string error;
            Assert.Equal(0, proxy.ProgramLogin(new object[] { user, "clave" }, out dataOut, out error));
        }

        void Restart(Type service = null)
        {
            // The new host creates fresh per-session instances, so user, company and program start
            // as null, but the static provider table keeps what was applied earlier.
            server.Abort();
            server = AppServerStub.Program.Start("127.0.0.1", Port, service);
        }

        void Apply(string provider, string data)
        {
            int errorCount;
            object ownerData = null;
            // The stub returns null; the proxy must hand the COM client DBNull.Value instead.
            Assert.Same(DBNull.Value, proxy.AS_ApplyUpdates(provider, Encoding.UTF8.GetBytes(data), -1, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
        }

        /// <summary>The records read back, RecsOut, then what the server saw: user|CommandText|Params.</summary>
        string Records(string provider, string commandText, object param)
        {
            int recsOut;
            object ownerData = null;
            object records = proxy.AS_GetRecords(provider, -1, out recsOut, 0, commandText, ref param, ref ownerData);
            // The stub never writes Params back, so this empty string comes from the proxy.
            Assert.Equal("", param);
            // Example: data "1;Ana", text "x", param 1 gives "1;Ana|5|ana|x|1:1", since five UTF-8
            // bytes make RecsOut 5 and the scalar 1 arrives as a one-element array.
            return Encoding.UTF8.GetString((byte[])records) + "|" + recsOut + "|" + ownerData;
        }

        [Fact]
        public void IsCreatedByItsProgId()
        {
            Assert.IsType<AppServerProxy>(Interaction.CreateObject("KNmCerbpBD.KNmCerbp"));
        }

        [Fact]
        public void SetAppserverOpensANewSessionThatNeedsItsOwnLogin()
        {
            Login();
            proxy.Set_Appserver("127.0.0.1", Port);
            object ownerData = null;
            proxy.AS_GetParams("clientes", ref ownerData);
            // The second Set_Appserver dropped the logged-in session; the stub's new instance has
            // no user, company or program, hence three nulls.
            Assert.Equal("null|null|null", ownerData);
        }

        [Fact]
        public void ProgramLoginReturnsTheServersAnswer()
        {
            proxy.Set_Appserver("127.0.0.1", Port);
            object dataOut;
            string error;
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal(1, proxy.ProgramLogin(new object[] { "", "clave" }, out dataOut, out error));
            Assert.Equal("Usuario no valido", error);
        }

        [Fact]
        public void ProgramLoginReturnsZeroAndTheErrorWhenTheServerIsGone()
        {
            Login();
            server.Abort();
            object dataOut;
            string error;
            // With the host gone, the failure shows only in error and in dataOut becoming 0; the
            // return value stays 0, as on success.
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(0, dataOut);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void ApplyUpdatesStoresTheDeltaAndAnswersDBNull()
        {
            Login();
            Apply("clientes", "1;Ana");
            Assert.Equal("1;Ana|5|ana|x|1:1", Records("clientes", "x", 1));
        }

        [Fact]
        public void GetRecordsSendsCommandTextAndParamsAsTheContractNeeds()
        {
            Login();
            Apply("pedidos", "p");
            // An object[] is sent as is (2:1,x) and a scalar is wrapped in one element (1:5); in
            // the last call a null CommandText arrives as an empty string and DBNull as one empty
            // string, giving "ana||1:".
            Assert.Equal("p|1|ana|select|2:1,x", Records("pedidos", "select", new object[] { 1, "x" }));
            Assert.Equal("p|1|ana|select|1:5", Records("pedidos", "select", 5));
            Assert.Equal("p|1|ana||1:", Records("pedidos", null, DBNull.Value));
        }

        [Fact]
        public void DataRequestSendsDBNullAsOneEmptyString()
        {
            Login();
            Assert.Equal("clientes|2:a,b", proxy.AS_DataRequest("clientes", new object[] { "a", "b" }));
            // DBNull.Value stands for the whole array: the stub receives one empty string, so Join
            // gives "1:".
            Assert.Equal("clientes|1:", proxy.AS_DataRequest("clientes", DBNull.Value));
        }

        [Fact]
        public void GetProviderNamesListsTheAppliedProviders()
        {
            Login();
            Apply("proveedores", "x");
            // Other tests add providers to the same static table, so only membership is checked,
            // not the whole list.
            Assert.Contains("proveedores", ((string)proxy.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void GetParamsAnswersForTheProvider()
        {
            Login();
            Apply("empleados", "e");
            object ownerData = null;
            Assert.Equal("empleados|True", proxy.AS_GetParams("empleados", ref ownerData));
            // OwnerData is the stub's session string user|company|program, with only the user set
            // by Login.
            Assert.Equal("ana|null|null", ownerData);
        }

        [Fact]
        public void RowRequestSendsTheRow()
        {
            Login();
            object ownerData = null;
            Assert.Equal("clientes|7|2", proxy.AS_RowRequest("clientes", 7, 2, ref ownerData));
        }

        [Fact]
        public void ExecuteSendsItsArgumentsAndGetsTheParamsBack()
        {
            Login();
            object param = "x", ownerData = null;
            proxy.AS_Execute("clientes", "update", ref param, ref ownerData);
            // The stub writes its answer into the ref Params, and the proxy must copy it back into
            // the caller's variable.
            Assert.Equal("clientes|update|x", param);
            Assert.Equal("ana|null|null", ownerData);
        }

        [Fact]
        public void GenericSendsDBNullAsOneEmptyString()
        {
            Login();
            object dataOut;
            Assert.Equal(2, proxy.Generic(new object[] { "a", 1 }, out dataOut));
            Assert.Equal(new object[] { "2:a,1", "ana|null|null" }, dataOut);
            // DBNull again becomes a single empty string, so the stub counts one value.
            Assert.Equal(1, proxy.Generic(DBNull.Value, out dataOut));
            Assert.Equal("1:", ((object[])dataOut)[0]);
        }

        [Fact]
        public void GenericMethodForwardsItsData()
        {
            Login();
            object dataOut;
            string error;
            Assert.Equal(1, proxy.GenericMethod(new object[] { "a" }, out dataOut, out error));
            Assert.Equal(new object[] { "1:a", "ana|null|null" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void BuscarFechaServidorAnswersTheServersDate()
        {
            Login();
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasRecordsTheProgramForTheSession()
        {
            Login();
            proxy.ActualizarSalidas("NM001");
            object dataOut;
            // Generic is called only to read the session string, which the stub puts second in
            // dataOut.
            proxy.Generic(DBNull.Value, out dataOut);
            Assert.Equal("ana|null|NM001", ((object[])dataOut)[1]);
        }

        [Fact]
        public void AsignaEmpresaKeepsTheCompanyForTheSession()
        {
            Login();
            proxy.AsignaEmpresa(new object[] { "EMP1" });
            object dataOut;
            proxy.Generic(DBNull.Value, out dataOut);
            Assert.Equal("ana|EMP1|null", ((object[])dataOut)[1]);
        }

        [Fact]
        public void BuscarPathProgramaArregloForwardsItsArguments()
        {
            Login();
            object dataOut;
            proxy.BuscarPathProgramaArreglo(new object[] { "NM001" }, "p", "A", "ana", out dataOut);
            Assert.Equal(new object[] { "1:NM001", "p|A|ana" }, dataOut);
        }

        [Fact]
        public void GenerarRMTAnswersTheServersResult()
        {
            Login();
            // The stub answers with the number of elements it received.
            Assert.Equal(3, proxy.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQLForwardsItsData()
        {
            Login();
            object dataOut;
            string error;
            Assert.Equal(1, proxy.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "1:select 1", "ana|null|null" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void ALostConnectionIsRebuiltWithTheLastLoginOnlyWhereTheCodeReconnects()
        {
            Login("luis");
            Apply("reconexion", "r");
            Restart();
            // The restarted host had no session, yet the stub still sees user luis, so
            // AS_GetRecords rebuilt the channel and replayed the last login; the data "r" survived
            // in the static table.
            Assert.Equal("r|1|luis|select|1:1", Records("reconexion", "select", 1));
            Restart();
            object param = "x", ownerData = null;
            // AS_Execute does not reconnect, so the lost session surfaces as a COMException.
            Assert.Throws<COMException>(() => proxy.AS_Execute("reconexion", "update", ref param, ref ownerData));

            // A call the server ran but never answered times out and is not run a second time.
            Restart(typeof(UnansweredService));
            // Each unanswered call follows a fresh login so it reaches the server on a live
            // session; Calls ending at 2 shows neither call was sent again after its drop.
            Login("luis");
            int errorCount;
            Assert.Throws<COMException>(() => proxy.AS_ApplyUpdates("reconexion", "r", -1, out errorCount, ref ownerData));
            Login("luis");
            object dataOut;
            string error;
            Assert.Throws<COMException>(() => proxy.EjecutarSQL(new object[] { "insert" }, out dataOut, out error));
            Assert.Equal(2, UnansweredService.Calls);
        }

        [Fact]
        public void ErrorsReachTheClientAsComExceptions()
        {
            object dataOut;
            // Before Set_Appserver there is no channel, and that failure also has to reach the
            // client as a COMException.
            Assert.Throws<COMException>(() => proxy.Generic(DBNull.Value, out dataOut));
            Login();
            COMException fault = Assert.Throws<COMException>(() => Records("desconocido", "", 1));
            // The FaultException text thrown by the stub for an unknown provider becomes the
            // COMException message unchanged.
            Assert.Equal("Proveedor desconocido: desconocido", fault.Message);
        }

        [Fact]
        public void DisposeClosesTheChannelAndDoesNothingBeforeSetAppserver()
        {
            // Dispose before any Set_Appserver must not throw.
            proxy.Dispose();
            Login();
            proxy.Dispose();
            // After Dispose, a call fails with ObjectDisposedException, and the name of that
            // exception shows up in the COMException message.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => proxy.BuscarFechaServidor()).Message);
        }
    }
}
