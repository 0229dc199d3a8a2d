// Does the Delphi caller's part: Caller HOST PORT USER
using System;
using RemoteServiceClient;

RemoteServiceProxy proxy = new RemoteServiceProxy();
// args[0] is the host and args[1] the port, both passed on as strings.
proxy.Set_Appserver(args[0], args[1]);

Object dataOut;
String txtError;
// Logs in with the user name from args[2]; a return of 1 means refusal, and only then is the error
// text printed.
Int32 codigo = proxy.ProgramLogin(new Object[] { args[2] }, out dataOut, out txtError);
Console.WriteLine("ProgramLogin: " + codigo + (codigo == 1 ? " " + txtError : ""));

Int32 errores;
Object ownerData = null;
// Sends two rows to provider Empleados as the delta, with MaxErrors 0.
proxy.AS_ApplyUpdates("Empleados", new Object[] { new Object[] { 1, "Ana" }, new Object[] { 2, "Luis" } }, 0, out errores, ref ownerData);

Int32 recsOut;
Object parametros = DBNull.Value;
// Count -1 asks for every row; each row comes back as its own object array.
Object[] filas = (Object[])proxy.AS_GetRecords("Empleados", -1, out recsOut, 0, null, ref parametros, ref ownerData);
foreach (Object[] fila in filas)
{
    Console.WriteLine("Fila: " + String.Join(", ", fila));
}

Console.WriteLine("BuscarFechaServidor: " + proxy.BuscarFechaServidor());
proxy.Dispose();
