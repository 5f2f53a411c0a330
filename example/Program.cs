// Does the COM client's part (there is no COM here, so it creates AppServerProxy directly):
// dotnet run --project example -- HOST PORT USER PASSWORD
using System;
using ClientGateway;

var proxy = new AppServerProxy();
proxy.Set_Appserver(args[0], args[1]);
if (proxy.ProgramLogin(new object[] { args[2], args[3] }, out object data, out string error) == 1)
{
    Console.WriteLine(error);
    return 1;
}
proxy.EjecutarSQL(new object[] { "CREATE TABLE IF NOT EXISTS clientes (codigo, nombre)" }, out data, out error);
object ownerData = null;
object delta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
proxy.AS_ApplyUpdates("clientes", delta, -1, out int errorCount, ref ownerData);
object parameters = DBNull.Value;
var rows = (object[])proxy.AS_GetRecords("clientes", -1, out int recsOut, 0, "", ref parameters, ref ownerData);
foreach (object[] row in rows)
    Console.WriteLine(string.Join(" ", row));
Console.WriteLine(proxy.BuscarFechaServidor());
proxy.Dispose();
return 0;
