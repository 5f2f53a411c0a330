using System;
using System.Runtime.InteropServices;
using Xunit;

namespace ClientGateway.Tests
{
    public class AppServerProxyTests
    {
        /// <summary>
        /// EjecutarSQL takes the SQL text first and binds the remaining items to its '?' marks in
        /// order. This helper fails the test unless the status is 0, then returns the rows as an
        /// array of row arrays.
        /// </summary>
        private static object[] Sql(AppServerProxy proxy, params object[] dataIn)
        {
            Assert.Equal(0, proxy.EjecutarSQL(dataIn, out object rows, out string error));
            return (object[])rows;
        }

        [Fact]
        public void ConnectsAndReleasesTheChannel()
        {
            // A proxy that was never given a server must fail with COMException, and disposing it
            // must not throw.
            Assert.Throws<COMException>(() => new AppServerProxy().BuscarFechaServidor());
            new AppServerProxy().Dispose();
            using var server = new Server();
            var proxy = server.Login();
            proxy.Dispose();
            // The server is still running here, so the failure can only come from the disposed
            // proxy.
            Assert.Throws<COMException>(() => proxy.Generic(DBNull.Value, out _));
        }

        [Fact]
        public void LogsIn()
        {
            using var server = new Server();
            var proxy = server.Connect();
            // These credentials match what Server passes to AppServer.exe, and the stub echoes the
            // user back as the data.
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "admin", "secreto" }, out object data, out string error));
            Assert.Equal(new object[] { "admin" }, data);
            Assert.Equal(1, proxy.ProgramLogin(new object[] { "admin", "mala" }, out data, out error));
            Assert.Equal("Usuario o clave inválidos", error);
            // A single string instead of an object array must be rejected with COMException.
            Assert.Throws<COMException>(() => proxy.ProgramLogin("admin", out data, out error));
        }

        [Fact]
        public void LoginWithoutServerReturnsZeroAndTheMessage()
        {
            var proxy = new AppServerProxy();
            // FreePort returns a port with nothing listening on it. A failed connection is
            // expected to give status 0, data 0 and a non-empty error, not status 1.
            proxy.Set_Appserver("localhost", Server.FreePort());
            Assert.Equal(0, proxy.ProgramLogin(new object[] { "admin", "secreto" }, out object data, out string error));
            Assert.Equal(0, data);
            Assert.NotEmpty(error);
        }

        [Fact]
        public void ReadsThroughAProvider()
        {
            using var server = new Server();
            var proxy = server.Login();
            Sql(proxy, "CREATE TABLE clientes (codigo, nombre)");
            Sql(proxy, "INSERT INTO clientes VALUES (1, 'Ana'), (2, 'Luis'), ('', 'Nadie')");
            object owner = null, parameters = DBNull.Value;
            // A null command text is expected to return the whole table.
            var rows = (object[])proxy.AS_GetRecords("clientes", -1, out int count, 0, null, ref parameters, ref owner);
            Assert.Equal(3, count);
            // SQLite returns integers as Int64, so the 1 that was inserted reads back as 1L.
            Assert.Equal(new object[] { 1L, "Ana" }, rows[0]);
            Assert.Equal("", parameters);
            // The DBNull.Value sent as parameters is stored for the provider as a one-element
            // array holding an empty string, and the ref argument itself comes back as an empty
            // string.
            Assert.Equal(new object[] { "" }, proxy.AS_GetParams("clientes", ref owner));
            parameters = 2;
            rows = (object[])proxy.AS_GetRecords("clientes", -1, out count, 0, "SELECT nombre FROM clientes WHERE codigo = ?", ref parameters, ref owner);
            Assert.Equal(new object[] { new object[] { "Luis" } }, rows);
            Assert.Equal("", parameters);
            // The scalar 2 bound to '?' selects Luis, and it replaces the stored parameters as { 2
            // }.
            Assert.Equal(new object[] { 2 }, proxy.AS_GetParams("clientes", ref owner));
            Assert.Contains("clientes", (string)proxy.AS_GetProviderNames());
            // The stub matches rows on the table's first column, so 1 finds codigo 1.
            Assert.Equal(new object[] { 1L, "Ana" }, proxy.AS_RowRequest("clientes", 1, 0, ref owner));
            // DBNull.Value arrives as { "" }, just as at AS_GetParams. It therefore selects only
            // the row whose codigo is ''.
            Assert.Equal(new object[] { new object[] { "", "Nadie" } }, proxy.AS_DataRequest("clientes", DBNull.Value));
        }

        [Fact]
        public void WritesThroughAProvider()
        {
            using var server = new Server();
            var proxy = server.Login();
            // The primary key makes the later insert of codigo 1 fail.
            Sql(proxy, "CREATE TABLE clientes (codigo PRIMARY KEY, nombre)");
            object owner = null, parameters = new object[] { 3, "Eva" };
            object delta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
            // Success is expected to return DBNull.Value with an error count of 0.
            Assert.Equal(DBNull.Value, proxy.AS_ApplyUpdates("clientes", delta, -1, out int errors, ref owner));
            Assert.Equal(0, errors);
            // Row errors do not throw. They come back as the count and as an array of SQLite
            // messages.
            var result = (object[])proxy.AS_ApplyUpdates("clientes", new object[] { new object[] { 1, "Otra" } }, -1, out errors, ref owner);
            Assert.Equal(1, errors);
            Assert.Contains("UNIQUE", (string)result[0]);
            proxy.AS_Execute("clientes", "INSERT INTO clientes VALUES (?, ?)", ref parameters, ref owner);
            // Three rows: Ana and Luis from the first batch, plus Eva from AS_Execute.
            Assert.Equal(new object[] { new object[] { 3L } }, Sql(proxy, "SELECT COUNT(*) FROM clientes"));
            // Unlike a failed row in AS_ApplyUpdates, a failing AS_Execute throws, and the SQLite
            // text is kept in the message.
            var ex = Assert.Throws<COMException>(() => proxy.AS_Execute("clientes", "DELETE FROM nada", ref parameters, ref owner));
            Assert.Contains("no such table: nada", ex.Message);
            using var relay = new Relay(server.Port);
            var lossy = server.Login(relay.Port);
            relay.LoseNextReply = true;
            Assert.Throws<COMException>(() => lossy.AS_ApplyUpdates("clientes", new object[] { new object[] { 4, "Ivan" } }, -1, out errors, ref owner));
            // The reply is lost, but the insert still reached the server. The count of 4 shows it
            // was applied once, and that the same proxy works again afterwards.
            Assert.Equal(new object[] { new object[] { 4L } }, Sql(lossy, "SELECT COUNT(*) FROM clientes"));
        }

        [Fact]
        public void RunsSql()
        {
            using var server = new Server();
            var proxy = server.Login();
            // 41 is bound to the '?' mark, giving 42 as an Int64.
            Assert.Equal(new object[] { new object[] { 42L } }, Sql(proxy, "SELECT ? + 1", 41));
            // A failing statement gives status 1 and the error text instead of an exception.
            Assert.Equal(1, proxy.EjecutarSQL(new object[] { "SELECT * FROM nada" }, out object rows, out string error));
            Assert.Contains("no such table: nada", error);
            Sql(proxy, "CREATE TABLE notas (texto)");
            using var relay = new Relay(server.Port);
            var lossy = server.Login(relay.Port);
            relay.LoseNextReply = true;
            Assert.Throws<COMException>(() => lossy.EjecutarSQL(new object[] { "INSERT INTO notas VALUES ('hola')" }, out rows, out error));
            // notas has no key, so a second run of the insert would show a count of 2. The
            // expected count of 1 means the insert ran exactly once.
            Assert.Equal(new object[] { new object[] { 1L } }, Sql(lossy, "SELECT COUNT(*) FROM notas"));
        }

        [Fact]
        public void KeepsProgramAndCompanyRecords()
        {
            using var server = new Server();
            var proxy = server.Login();
            // The server runs on the same machine, so its clock must fall within a minute of the
            // test's clock.
            Assert.InRange(proxy.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            proxy.ActualizarSalidas("NM001");
            proxy.AsignaEmpresa(new object[] { "EMP1" });
            Assert.Equal(1, proxy.GenerarRMT(new object[] { "a", "b" }));
            // Each of the three tables holds one row, so their cross join yields exactly one row.
            Assert.Equal(new object[] { new object[] { "NM001", "EMP1", "a|b" } }, Sql(proxy, "SELECT programa, empresa, datos FROM salidas, empresas, rmt"));
            Sql(proxy, "INSERT INTO programas VALUES ('NM001', '/opt/nm001')");
            proxy.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "", "", "", out object paths);
            // NM002 has no row in programas, so its path comes back as an empty string.
            Assert.Equal(new object[] { "/opt/nm001", "" }, paths);
            Assert.Equal(1, proxy.Generic(DBNull.Value, out object data));
            // Generic echoes its input and returns its length. DBNull.Value therefore arrives as
            // the one-element { "" }.
            Assert.Equal(new object[] { "" }, data);
        }

        [Fact]
        public void ReconnectsAndReplaysTheLogin()
        {
            using var server = new Server();
            var proxy = server.Login();
            // The restart clears the session. The read is expected to succeed anyway, which
            // requires the proxy to log in again with the credentials from its first login.
            server.Restart("secreto");
            Assert.Contains("salidas", (string)proxy.AS_GetProviderNames());
            server.Restart("secreto");
            // After a restart, the SQL call and AS_Execute are expected to fail with COMException
            // rather than succeed.
            Assert.Throws<COMException>(() => Sql(proxy, "SELECT 1"));
            server.Restart("secreto");
            object owner = null, parameters = DBNull.Value;
            Assert.Throws<COMException>(() => proxy.AS_Execute("salidas", "DELETE FROM salidas", ref parameters, ref owner));
            // Once the server's password no longer matches, the repeated login fails, and the
            // server's message surfaces as the exception text.
            server.Restart("otra");
            var ex = Assert.Throws<COMException>(() => proxy.AS_GetProviderNames());
            Assert.Equal("Usuario o clave inválidos", ex.Message);
        }

        [Fact]
        public void ServerFaultsBecomeComExceptions()
        {
            using var server = new Server();
            var ex = Assert.Throws<COMException>(() => server.Connect().AS_GetProviderNames());
            // The session check in the stub faults on a connection that has not logged in, and its
            // text reaches the caller unchanged.
            Assert.Equal("Sesión no iniciada", ex.Message);
        }
    }
}
