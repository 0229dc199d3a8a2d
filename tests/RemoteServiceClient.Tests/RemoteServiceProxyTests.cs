/*
 * Exercises RemoteServiceProxy against a KactusServer process that the Servidor fixture starts
 * once for the whole class, so server state carries over between tests. That is why each test uses
 * its own provider name: rows added by one test never show up in another test's reads. Most tests
 * log in through Servidor.Conectar and then check values the server echoes back from its input and
 * session. Some read the server's printed log through Servidor.Linea to see exactly which
 * arguments arrived. Errors from the server and calls on a closed channel are expected as
 * COMException.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace RemoteServiceClient.Tests
{
    public class RemoteServiceProxyTests : IClassFixture<Servidor>
    {
        private readonly Servidor servidor;
        /// <summary>
        /// Passed by ref to every call that takes OwnerData; no test checks what comes back in it.
        /// </summary>
        private Object ownerData = null;

        public RemoteServiceProxyTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// Reads all rows (Count -1) and checks two things: the params passed by ref must come back
        /// as an empty string, and RecsOut must equal the number of rows returned.
        /// </summary>
        private Object[] Leer(RemoteServiceProxy proxy, String provider, Object parametros, String commandText = "")
        {
            Int32 recsOut;
            Object[] filas = (Object[])proxy.AS_GetRecords(provider, -1, out recsOut, 0, commandText, ref parametros, ref ownerData);
            Assert.Equal("", parametros);
            Assert.Equal(filas.Length, recsOut);
            return filas;
        }

        /// <summary>
        /// Sends the rows (1, Ana) and (2, Luis) as the delta; the error count is ignored.
        /// </summary>
        private Object Aplicar(RemoteServiceProxy proxy, String provider)
        {
            Int32 errores;
            return proxy.AS_ApplyUpdates(provider, new Object[] { new Object[] { 1, "Ana" }, new Object[] { 2, "Luis" } }, 0, out errores, ref ownerData);
        }

        [Fact]
        public void ProgramLogin()
        {
            using RemoteServiceProxy proxy = new RemoteServiceProxy();
            proxy.Set_Appserver("localhost", servidor.Puerto);
            Object dataOut;
            String txtError;

            // A successful login returns 0, and the server echoes the user name as the output
            // data.
            Assert.Equal(0, proxy.ProgramLogin(new Object[] { "marta" }, out dataOut, out txtError));
            Assert.Equal(new Object[] { "marta" }, dataOut);

            using RemoteServiceProxy sinServidor = new RemoteServiceProxy();
            // A connection failure on port 1 is expected to come back as code 1, not as an
            // exception.
            sinServidor.Set_Appserver("localhost", "1");
            Assert.Equal(1, sinServidor.ProgramLogin(new Object[] { "marta" }, out dataOut, out txtError));
        }

        [Fact]
        public void AS_ApplyUpdatesAndAS_GetRecords()
        {
            using RemoteServiceProxy proxy = servidor.Conectar("ana");

            // The server returns null here, and the proxy is expected to hand that to the caller
            // as DBNull.Value.
            Assert.Same(DBNull.Value, Aplicar(proxy, "Empleados"));
            // The rows come back in the order they were applied.
            Assert.Equal(new Object[] { new Object[] { 1, "Ana" }, new Object[] { 2, "Luis" } }, Leer(proxy, "Empleados", DBNull.Value));
        }

        [Fact]
        public void AS_DataRequest()
        {
            using RemoteServiceProxy proxy = servidor.Conectar("ana");
            Object[] respuesta = (Object[])proxy.AS_DataRequest("Nomina", new Object[] { "mes", 3 });

            // The server answers with the provider name followed by the data it received.
            Assert.Equal(new Object[] { "Nomina", new Object[] { "mes", 3 } }, respuesta);
        }

        [Fact]
        public void AS_GetProviderNames()
        {
            using RemoteServiceProxy proxy = servidor.Conectar("ana");
            Aplicar(proxy, "Cargos");

            // The server returns one comma-joined string of the providers that hold rows. Contains
            // is used because other tests add their own providers on the same server.
            Assert.Contains("Cargos", ((String)proxy.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_GetParamsHoldsASingleParamsSentAsOneItemArray()
        {
            using RemoteServiceProxy proxy = servidor.Conectar("ana");
            // The lone string "codigo" is expected to arrive as a one-item array, which the
            // session stores per provider for AS_GetParams.
            Leer(proxy, "Sedes", "codigo");

            Assert.Equal(new Object[] { "codigo" }, proxy.AS_GetParams("Sedes", ref ownerData));
        }

        [Fact]
        public void AS_RowRequest()
        {
            using RemoteServiceProxy proxy = servidor.Conectar("ana");
            Aplicar(proxy, "Areas");

            // Row 1 is a zero-based index into the provider's rows, so it selects the second row
            // applied: (2, Luis).
            Assert.Equal(new Object[] { 2, "Luis" }, proxy.AS_RowRequest("Areas", 1, 0, ref ownerData));
        }

        [Fact]
        public void AS_Execute()
        {
            Object parametros = "activo";
            using RemoteServiceProxy proxy = servidor.Conectar("ana");
            proxy.AS_Execute("Contratos", "cerrar", ref parametros, ref ownerData);

            // The server sets Params to provider, command text and the params it received;
            // "activo" is expected as a plain item.
            Assert.Equal(new Object[] { "Contratos", "cerrar", "activo" }, parametros);
        }

        [Fact]
        public void GenericAndAsignaEmpresa()
        {
            using RemoteServiceProxy proxy = servidor.Conectar("luis");
            Object dataOut;
            Assert.Equal(0, proxy.Generic(new Object[] { "consulta", 7 }, out dataOut));
            // The output is the session's user, then its company (null until AsignaEmpresa sets
            // it), then the input.
            Assert.Equal(new Object[] { "luis", null, "consulta", 7 }, dataOut);

            proxy.AsignaEmpresa(new Object[] { "ACME" });
            proxy.Generic(new Object[] { "otra" }, out dataOut);

            Assert.Equal(new Object[] { "luis", "ACME", "otra" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor()
        {
            using RemoteServiceProxy proxy = servidor.Conectar("ana");
            DateTime fecha = proxy.BuscarFechaServidor();

            // The server answers with its own DateTime.Now on this same machine, so the value must
            // fall within a minute of the test's clock.
            Assert.InRange(fecha, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas()
        {
            using RemoteServiceProxy proxy = servidor.Conectar("pedro");
            proxy.ActualizarSalidas("NMPROG01");

            // The server prints each call as operation, user and bracketed arguments, so this line
            // shows the call ran in pedro's session.
            Assert.Equal("ActualizarSalidas usuario=pedro [NMPROG01]", servidor.Linea("NMPROG01"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo()
        {
            using RemoteServiceProxy proxy = servidor.Conectar("ana");
            Object dataOut;
            proxy.BuscarPathProgramaArreglo(new Object[] { "NM01", "NM02" }, "p", "A", "ana", out dataOut);

            // The server builds one row per program code, each followed by the other three
            // arguments.
            Assert.Equal(new Object[] { new Object[] { "NM01", "p", "A", "ana" }, new Object[] { "NM02", "p", "A", "ana" } }, dataOut);
        }

        [Fact]
        public void GenerarRMT()
        {
            using RemoteServiceProxy proxy = servidor.Conectar("ana");
            // The server returns the input's length: 3 for three items.
            Assert.Equal(3, proxy.GenerarRMT(new Object[] { "a", "b", "c" }));
        }

        [Fact]
        public void EjecutarSQL()
        {
            using RemoteServiceProxy proxy = servidor.Conectar("sara");
            Object dataOut;
            String error;

            Assert.Equal(0, proxy.EjecutarSQL(new Object[] { "select 1" }, out dataOut, out error));
            // Shows user sara, a null company (none assigned) and the statement.
            Assert.Equal(new Object[] { "sara", null, "select 1" }, dataOut);
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            RemoteServiceProxy proxy = servidor.Conectar("ana");
            proxy.Dispose();

            // After Dispose, any further call is expected to throw COMException.
            Assert.Throws<COMException>(() => proxy.GenerarRMT(new Object[] { 1 }));
        }

        [Fact]
        public void DBNullAndNullAreSentAsTheCOMCallerMeansThem()
        {
            using RemoteServiceProxy proxy = servidor.Conectar("ana");
            Leer(proxy, "Turnos", DBNull.Value, null);
            // Texto prints null as "null", so the empty slot means the null commandText arrived as
            // "". The trailing [] is the one-item array [""] that DBNull params became, and
            // AS_GetParams then returns that array.
            Assert.Equal("AS_GetRecords usuario=ana [Turnos, -1, 0, , []]", servidor.Linea("Turnos"));
            Assert.Equal(new Object[] { "" }, proxy.AS_GetParams("Turnos", ref ownerData));

            // DBNull sent as Data also arrives as [""].
            Assert.Equal(new Object[] { "Turnos", new Object[] { "" } }, proxy.AS_DataRequest("Turnos", DBNull.Value));
            Object dataOut;
            proxy.Generic(DBNull.Value, out dataOut);
            Assert.Equal(new Object[] { "ana", null, "" }, dataOut);
        }

        [Fact]
        public void ServerErrorsReachTheCaller()
        {
            using RemoteServiceProxy proxy = new RemoteServiceProxy();
            proxy.Set_Appserver("localhost", servidor.Puerto);
            // Before ProgramLogin the server rejects the call with a fault, and its reason is
            // expected as the COMException message.
            Assert.Equal("La sesion no ha ingresado: llame primero a ProgramLogin", Assert.Throws<COMException>(() => proxy.GenerarRMT(new Object[] { 1 })).Message);

            Object dataOut;
            String error;
            // An empty user name is refused with code 1 and the server's text, not with an
            // exception.
            Assert.Equal(1, proxy.ProgramLogin(new Object[] { "" }, out dataOut, out error));
            Assert.Equal("Usuario no valido", error);

            proxy.ProgramLogin(new Object[] { "ana" }, out dataOut, out error);
            // An empty statement gives code 1 and the server's error text.
            Assert.Equal(1, proxy.EjecutarSQL(new Object[] { "" }, out dataOut, out error));
            Assert.Equal("La sentencia SQL esta vacia", error);
        }
    }
}
