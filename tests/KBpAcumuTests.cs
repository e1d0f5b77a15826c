/*
 * Every test shares one server process and its SQLite file through the class fixture, so each test
 * creates tables under names of its own. Conecta opens a fresh KBpAcumu per test, pointed at that
 * server's port and logged in. Expira makes a call time out on purpose by having a second session
 * hold the database with a slow write. The tests then count rows to check that a call that timed
 * out is carried out once and not sent again. The last test restarts the server to end every
 * session, and checks which calls reconnect and replay the login.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace KBpAcumuBD.Tests
{
    /// <summary>
    /// Each job of KBpAcumu, called as a client program calls it, against the stand-in server.
    /// </summary>
    public class KBpAcumuTests : IClassFixture<Servidor>
    {
        /// <summary>
        /// A COMException from a timed-out call, or from a lost session that is not restored, ends
        /// its message with this text.
        /// </summary>
        const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        readonly Servidor servidor;
        object owner = null;

        public KBpAcumuTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// The login result is not checked, so Conecta("") gives a client whose login failed, which
        /// the last test relies on.
        /// </summary>
        KBpAcumu Conecta(string usuario = "ana")
        {
            var acumu = new KBpAcumu();
            acumu.Set_Appserver("localhost", servidor.Puerto);
            acumu.ProgramLogin(new object[] { usuario }, out object salida, out string error);
            return acumu;
        }

        /// <summary>
        /// Always three rows, A 1, B 2 and C 3, with rowids 1 to 3; later asserts depend on these
        /// values and counts.
        /// </summary>
        static void CreaTabla(KBpAcumu acumu, string tabla)
        {
            acumu.EjecutarSQL(new object[] { "create table " + tabla + " (codigo text, valor integer)" }, out object salida, out string error);
            acumu.EjecutarSQL(new object[] { "insert into " + tabla + " values ('A', 1), ('B', 2), ('C', 3)" }, out salida, out error);
        }

        /// <summary>
        /// Makes llamada on acumu with a one-second call timeout while another session keeps the
        /// database locked by a slow write, so that the call times out before the server carries
        /// it out. Gives what the call threw, once the server is done with it.
        /// </summary>
        Exception Expira(KBpAcumu acumu, Action llamada)
        {
            // Reaches KBpAcumu's channel through its non-public instance field com, so this helper
            // works only while the channel is kept there.
            var canal = (IContextChannel)typeof(KBpAcumu).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(acumu);
            canal.OperationTimeout = TimeSpan.FromSeconds(1);
            // A second session, so the slow write and the timed call really contend for the
            // database.
            using var otra = Conecta();
            // Counting to 16 million inside a create table keeps SQLite's write lock long enough
            // to stall the timed call; the Guid suffix gives a new table name each time, so the
            // create never fails on a name that already exists.
            var lenta = Task.Run(() => otra.EjecutarSQL(new object[] { "create table lenta" + Guid.NewGuid().ToString("N") + " as with recursive n(x) as (select 1 union all select x + 1 from n where x < 16000000) select count(*) from n" }, out object salida, out string error));
            // Gives the slow write half a second to start and take the lock before the timed call
            // is made.
            Thread.Sleep(500);
            // Record.Exception gives what llamada threw, or null if it threw nothing.
            var error = Record.Exception(llamada);
            lenta.Wait();
            // The server still carries out the stalled call once the lock is released; this pause
            // lets it finish, so the row counts that follow include it.
            Thread.Sleep(1000);
            return error;
        }

        [Fact]
        public void DisposeClosesTheChannel()
        {
            var acumu = Conecta();
            acumu.Dispose();
            // Any call after Dispose fails, here as a COMException.
            Assert.Throws<COMException>(() => acumu.BuscarFechaServidor());
        }

        [Fact]
        public void ProgramLoginGivesTheUserOrTheError()
        {
            using var acumu = new KBpAcumu();
            acumu.Set_Appserver("localhost", servidor.Puerto);
            Assert.Equal(0, acumu.ProgramLogin(new object[] { "ana" }, out object salida, out string error));
            Assert.Equal(new object[] { "ana" }, salida);
            // An empty user gives 1, with the server's error text in the out string.
            Assert.Equal(1, acumu.ProgramLogin(new object[] { "" }, out salida, out error));
            Assert.Equal("Falta el usuario", error);
        }

        [Fact]
        public void BuscarFechaServidorGivesTheServerDate()
        {
            using var acumu = Conecta();
            // The server runs on the same machine, so its clock must fall within a minute of the
            // local one.
            Assert.InRange(acumu.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void GenericSendsItemsAndDBNullAsOneEmptyString()
        {
            using var acumu = Conecta();
            Assert.Equal(2, acumu.Generic(new object[] { "x", 5 }, out object salida));
            Assert.Equal(new object[] { "x", 5 }, salida);
            // DBNull.Value goes out as the one-item array {""}, so the count is 1.
            Assert.Equal(1, acumu.Generic(DBNull.Value, out salida));
            Assert.Equal(new object[] { "" }, salida);
        }

        [Fact]
        public void EjecutarSQLRunsStatementsWithParameters()
        {
            using var acumu = Conecta();
            Assert.Equal(0, acumu.EjecutarSQL(new object[] { "create table sql5 (codigo text, valor integer)" }, out object salida, out string error));
            Assert.Equal(0, acumu.EjecutarSQL(new object[] { "insert into sql5 values (?, ?)", "A", 7 }, out salida, out error));
            // A statement that is not a query gives { rows affected }.
            Assert.Equal(new object[] { 1 }, salida);
            acumu.EjecutarSQL(new object[] { "select codigo, valor from sql5 where valor = ?", 7 }, out salida, out error);
            // SQLite integers come back as long, hence 7L.
            Assert.Equal(new object[] { new object[] { "A", 7L } }, salida);
            // The misspelled keyword makes SQLite fail; the call gives 1 and passes SQLite's
            // message on in error.
            Assert.Equal(1, acumu.EjecutarSQL(new object[] { "selec 1" }, out salida, out error));
            Assert.Contains("syntax error", error);

            // A statement whose call times out is not run a second time.
            var tiempo = Expira(acumu, () => acumu.EjecutarSQL(new object[] { "insert into sql5 values ('B', 8)" }, out salida, out error));
            Assert.EndsWith(Inactividad, Assert.IsType<COMException>(tiempo).Message);
            acumu.EjecutarSQL(new object[] { "select count(*) from sql5" }, out salida, out error);
            // 2 means A, plus B carried out exactly once.
            Assert.Equal(new object[] { new object[] { 2L } }, salida);
        }

        [Fact]
        public void AsignaEmpresaReachesTheServer()
        {
            using var acumu = Conecta();
            acumu.AsignaEmpresa(new object[] { "EMP6" });
            // Espera waits up to 30 seconds for this text to appear in the server's output.
            Assert.True(servidor.Espera("empresa EMP6"));
        }

        [Fact]
        public void ActualizarSalidasReachesTheServer()
        {
            using var acumu = Conecta("luis");
            acumu.ActualizarSalidas("PRG7");
            // The server prints the user it kept from this session's login, which shows that
            // "luis" reached the same session.
            Assert.True(servidor.Espera("programa PRG7, usuario luis"));
        }

        [Fact]
        public void BuscarPathProgramaArregloGivesOnePathEachAndWantsAnArray()
        {
            using var acumu = Conecta();
            acumu.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "", "", "", out object salida);
            var rutas = (object[])salida;
            Assert.Equal(2, rutas.Length);
            Assert.EndsWith("P2.exe", (string)rutas[1]);
            // A lone string where an array is expected fails as a COMException.
            Assert.Throws<COMException>(() => acumu.BuscarPathProgramaArreglo("P1", "", "", "", out salida));
        }

        [Fact]
        public void GenerarRMTGivesTheCount()
        {
            using var acumu = Conecta();
            Assert.Equal(3, acumu.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void AS_GetProviderNamesListsTheTables()
        {
            using var acumu = Conecta();
            CreaTabla(acumu, "nombres10");
            // The names come back as one comma-separated string.
            Assert.Contains("nombres10", ((string)acumu.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void AS_GetRecordsHonoursCountAndParams()
        {
            using var acumu = Conecta();
            CreaTabla(acumu, "registros11");
            object parametros = DBNull.Value;
            // Count 2 cuts the three rows down to two; an empty command text reads the whole
            // table.
            var filas = (object[])acumu.AS_GetRecords("registros11", 2, out int leidas, 0, "", ref parametros, ref owner);
            Assert.Equal(2, leidas);
            Assert.Equal(new object[] { "A", 1L }, filas[0]);
            // A single value stands for one parameter.
            parametros = "B";
            filas = (object[])acumu.AS_GetRecords("registros11", -1, out leidas, 0, "select valor from registros11 where codigo = ?", ref parametros, ref owner);
            Assert.Equal(new object[] { new object[] { 2L } }, filas);
            // An object[] fills several placeholders in order.
            parametros = new object[] { 1, 3 };
            acumu.AS_GetRecords("registros11", -1, out leidas, 0, "select * from registros11 where valor in (?, ?)", ref parametros, ref owner);
            Assert.Equal(2, leidas);
        }

        [Fact]
        public void AS_ApplyUpdatesStoresTheRows()
        {
            using var acumu = Conecta();
            CreaTabla(acumu, "cambios12");
            object filas = new object[] { new object[] { "D", 4 }, new object[] { "E", 5 } };
            // A batch with no errors comes back as DBNull.Value, not null.
            Assert.Equal(DBNull.Value, acumu.AS_ApplyUpdates("cambios12", filas, 0, out int errores, ref owner));
            Assert.Equal(0, errores);
            acumu.EjecutarSQL(new object[] { "select count(*) from cambios12" }, out object salida, out string error);
            // 5 is the 3 rows from CreaTabla plus the 2 just applied.
            Assert.Equal(new object[] { new object[] { 5L } }, salida);

            // A delta whose call times out is not sent a second time.
            var tiempo = Expira(acumu, () => acumu.AS_ApplyUpdates("cambios12", new object[] { new object[] { "F", 6 } }, 0, out errores, ref owner));
            Assert.EndsWith(Inactividad, Assert.IsType<COMException>(tiempo).Message);
            acumu.EjecutarSQL(new object[] { "select count(*) from cambios12" }, out salida, out error);
            // 6 means row F was stored exactly once, although its call timed out.
            Assert.Equal(new object[] { new object[] { 6L } }, salida);
        }

        [Fact]
        public void AS_ExecuteRunsWithParamsAndHandsOnServerErrors()
        {
            using var acumu = Conecta();
            CreaTabla(acumu, "ejecuta13");
            object parametros = new object[] { 9, "A" };
            acumu.AS_Execute("ejecuta13", "update ejecuta13 set valor = ? where codigo = ?", ref parametros, ref owner);
            // Params comes back holding the rows affected: only row A matches.
            Assert.Equal(1, parametros);
            var error = Assert.Throws<COMException>(() => acumu.AS_Execute("ejecuta13", "delete from nada13", ref parametros, ref owner));
            // The server's SQL error text is carried in the COMException message.
            Assert.Contains("no such table: nada13", error.Message);
        }

        [Fact]
        public void AS_GetParamsGivesTheColumns()
        {
            using var acumu = Conecta();
            CreaTabla(acumu, "columnas14");
            // Column names come back in table order.
            Assert.Equal(new object[] { "codigo", "valor" }, acumu.AS_GetParams("columnas14", ref owner));
        }

        [Fact]
        public void AS_RowRequestGivesTheRow()
        {
            using var acumu = Conecta();
            CreaTabla(acumu, "fila15");
            // Rowid 2 is the second row inserted, B 2.
            Assert.Equal(new object[] { "B", 2L }, acumu.AS_RowRequest("fila15", 2, 0, ref owner));
        }

        [Fact]
        public void AS_DataRequestSendsDBNullAsOneEmptyString()
        {
            using var acumu = Conecta();
            Assert.Equal(new object[] { "a", 1 }, acumu.AS_DataRequest("", new object[] { "a", 1 }));
            // DBNull.Value is sent as {""}, which this server echoes back.
            Assert.Equal(new object[] { "" }, acumu.AS_DataRequest("", DBNull.Value));
        }

        [Fact]
        public void LostSessionMakesANewChannelAndReplaysTheLogin()
        {
            var acumu = Conecta();
            CreaTabla(acumu, "sesion17");
            object parametros = DBNull.Value;
            // The restart ends the session; 3 rows still come back, so the client opened a new
            // channel and logged in again.
            servidor.Reinicia();
            acumu.AS_GetRecords("sesion17", -1, out int leidas, 0, "", ref parametros, ref owner);
            Assert.Equal(3, leidas);
            servidor.Reinicia();
            // EjecutarSQL recovers from a restart the same way.
            Assert.Equal(0, acumu.EjecutarSQL(new object[] { "select count(*) from sesion17" }, out object salida, out string error));
            servidor.Reinicia();
            // Generic is not retried; its second failed call leaves the channel faulted, which
            // Dispose aborts.
            for (int i = 0; i < 2; i++)
            {
                Assert.EndsWith(Inactividad, Assert.Throws<COMException>(() => acumu.Generic(new object[] { 1 }, out salida)).Message);
            }
            acumu.Dispose();

            // This client's login failed, so replaying it after the restart fails too.
            using var sinUsuario = Conecta("");
            servidor.Reinicia();
            var login = Assert.Throws<COMException>(() => sinUsuario.AS_GetRecords("sesion17", -1, out leidas, 0, "", ref parametros, ref owner));
            // The message is only the login error text, without the timeout text.
            Assert.Equal("Falta el usuario", login.Message);
        }
    }
}
