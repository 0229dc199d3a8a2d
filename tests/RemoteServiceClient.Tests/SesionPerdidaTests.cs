using System;
using System.Runtime.InteropServices;
using Xunit;

namespace RemoteServiceClient.Tests
{
    // The stand-in is stopped and started again on the same port: the proxy's session is lost.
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
            Assert.Equal(new Object[] { "tomas", null, "select 2" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidorAsksToLogInAgain()
        {
            RemoteServiceProxy proxy = servidor.Conectar("julia");
            servidor.Reiniciar();

            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", Assert.Throws<COMException>(() => proxy.BuscarFechaServidor()).Message);
        }

        [Fact]
        public void RefusedSavedLoginReachesTheCaller()
        {
            using RemoteServiceProxy proxy = servidor.Conectar("");
            servidor.Reiniciar();

            Int32 recsOut;
            Object parametros = "x";
            Assert.Equal("Usuario no valido", Assert.Throws<COMException>(() => proxy.AS_GetRecords("Cesantias", -1, out recsOut, 0, "", ref parametros, ref ownerData)).Message);
        }
    }
}
