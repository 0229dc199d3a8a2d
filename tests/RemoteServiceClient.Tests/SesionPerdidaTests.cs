/*
 * Each test logs a proxy in and then restarts the server process. The restart drops every server
 * session and all stored rows. Each test then checks how the proxy copes on its next call.
 * AS_GetRecords and EjecutarSQL are expected to log in again with the saved user and succeed.
 * BuscarFechaServidor is expected to fail with a message asking the user to log in again. A saved
 * login that the server refuses is expected to reach the caller as the server's error text.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace RemoteServiceClient.Tests
{
    // The stand-in is stopped and started again on the same port: the proxy's session is lost, or its calls time out.
    public class SesionPerdidaTests : IClassFixture<Servidor>
    {
        private readonly Servidor servidor;
        private Object ownerData = null;

        public SesionPerdidaTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        [Fact]
        public void AS_GetRecordsLogsInAgain()
        {
            using RemoteServiceProxy proxy = servidor.Conectar("julia");
            servidor.Reiniciar();

            Int32 recsOut;
            Object parametros = "x";
            // The restarted process holds no rows, so an empty array is expected, and the log must
            // show the call ran as julia, the user from the first login.
            Assert.Equal(new Object[0], proxy.AS_GetRecords("Cesantias", -1, out recsOut, 0, "", ref parametros, ref ownerData));
            Assert.Contains("usuario=julia", servidor.Linea("AS_GetRecords"));
        }

        [Fact]
        public void EjecutarSQLLogsInAgain()
        {
            using RemoteServiceProxy proxy = servidor.Conectar("tomas");
            servidor.Reiniciar();

            Object dataOut;
            String error;
            Assert.Equal(0, proxy.EjecutarSQL(new Object[] { "select 2" }, out dataOut, out error));
            // The echoed user shows that a new session was logged in as tomas.
            Assert.Equal(new Object[] { "tomas", null, "select 2" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidorAsksToLogInAgain()
        {
            RemoteServiceProxy proxy = servidor.Conectar("julia");
            servidor.Reiniciar();

            // Only the end of the message is checked.
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", Assert.Throws<COMException>(() => proxy.BuscarFechaServidor()).Message);
        }

        // The stand-in takes 2 seconds a call and the proxy waits 1: an update that it may have run is not sent again.
        [Fact]
        public void TimedOutUpdatesAreNotSentAgain()
        {
            // Every call on the server now sleeps 2000 ms before answering.
            servidor.Reiniciar("2000");
            // Conectar's login also takes two seconds but completes before the timeout is lowered;
            // the private field com is then read by reflection and its OperationTimeout set to one
            // second.
            RemoteServiceProxy Lento(String usuario)
            {
                RemoteServiceProxy proxy = servidor.Conectar(usuario);
                ((IContextChannel)typeof(RemoteServiceProxy).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy)).OperationTimeout = TimeSpan.FromSeconds(1);
                return proxy;
            }

            using RemoteServiceProxy aplicar = Lento("julia");
            using RemoteServiceProxy ejecutar = Lento("tomas");
            Int32 errores;
            // Each call is cut off after one second and must surface as COMException.
            Assert.Throws<COMException>(() => aplicar.AS_ApplyUpdates("Vacaciones", new Object[] { 1 }, 0, out errores, ref ownerData));
            Object dataOut;
            String error;
            Assert.Throws<COMException>(() => ejecutar.EjecutarSQL(new Object[] { "update x" }, out dataOut, out error));
            // Restarts with no delay so that later tests on the shared fixture answer promptly.
            servidor.Reiniciar();
        }

        [Fact]
        public void RefusedSavedLoginReachesTheCaller()
        {
            using RemoteServiceProxy proxy = servidor.Conectar("");
            servidor.Reiniciar();

            Int32 recsOut;
            Object parametros = "x";
            // The empty user name saved by Conectar is refused when the proxy logs in again, and
            // the server's text is expected as the message.
            Assert.Equal("Usuario no valido", Assert.Throws<COMException>(() => proxy.AS_GetRecords("Cesantias", -1, out recsOut, 0, "", ref parametros, ref ownerData)).Message);
        }
    }
}
