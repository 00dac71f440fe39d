using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmMfpreBD;
using KNmMfpreWCF;
using Xunit;

namespace KNmMfpreBD.Tests
{
    /// <summary>
    /// The stand-in application server, opened once for all tests on a loopback port.
    /// </summary>
    public class Servidor : IDisposable
    {
        public const string Direccion = "localhost:8734";
        /// <summary>
        /// Opened when xUnit builds the fixture, before the first test, and closed by Dispose after
        /// the last. The field is writable so a test can swap in a reopened host, which Dispose
        /// then closes.
        /// </summary>
        public ServiceHost Host = ServidorKNmMfpre.Abrir(Direccion);

        public void Dispose()
        {
            Host.Close();
        }
    }

    public class KNmMfpreTests : IClassFixture<Servidor>
    {
        private readonly Servidor servidor;

        public KNmMfpreTests(Servidor servidor)
        {
            this.servidor = servidor;
        }

        /// <summary>
        /// Only points the bridge at the service; no user is signed in, so server members other
        /// than ProgramLogin fault.
        /// </summary>
        private static KNmMfpre Conectar()
        {
            KNmMfpre bridge = new KNmMfpre();
            bridge.Set_Appserver(Servidor.Direccion, "KNmMfpreWCF");
            return bridge;
        }

        private static KNmMfpre Ingresar()
        {
            KNmMfpre bridge = Conectar();
            object data;
            string error;
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "clave" }, out data, out error));
            return bridge;
        }

        /// <summary>
        /// The first element is the SQL text and the rest are its ? values. Asserts success and
        /// returns the rows, or a one-element array holding the rows affected when the statement
        /// gives no columns.
        /// </summary>
        private static object[] Sql(KNmMfpre bridge, params object[] sqlAndValues)
        {
            object rows;
            string error;
            Assert.Equal(0, bridge.EjecutarSQL(sqlAndValues, out rows, out error));
            return (object[])rows;
        }

        [Fact]
        public void ProgramLogin_SignsInOrReturnsTheError()
        {
            KNmMfpre bridge = Conectar();
            object data;
            string error;
            Assert.Equal(0, bridge.ProgramLogin(new object[] { "ana", "clave" }, out data, out error));
            Assert.Equal(new object[] { "ana" }, (object[])data);
            // An empty password gives 1 and the server's message, even on a bridge that signed in
            // a moment before.
            Assert.Equal(1, bridge.ProgramLogin(new object[] { "ana", "" }, out data, out error));
            Assert.Equal("Usuario y clave son obligatorios", error);
        }

        [Fact]
        public void EjecutarSQL_RunsStatementsAndQueries()
        {
            KNmMfpre bridge = Ingresar();
            Sql(bridge, "create table SQL1 (A, B)");
            // The insert has no result columns, so the result is {rows affected}: two, one from
            // the bound values and one literal.
            Assert.Equal(new object[] { 2 }, Sql(bridge, "insert into SQL1 values (?, ?), (2, null)", 1L, "uno"));
            // SQLite gives integers back as long, hence 1L, and a SQL null arrives as null rather
            // than DBNull.
            Assert.Equal(new object[] { new object[] { 1L, "uno" }, new object[] { 2L, null } }, Sql(bridge, "select * from SQL1 order by A"));
            object rows;
            string error;
            // The server catches a SqliteException and returns 1 with SQLite's message instead of
            // faulting.
            Assert.Equal(1, bridge.EjecutarSQL(new object[] { "select * from NINGUNA" }, out rows, out error));
            Assert.Contains("no such table: NINGUNA", error);
        }

        [Fact]
        public void ProviderReads()
        {
            KNmMfpre bridge = Ingresar();
            Sql(bridge, "create table LEER (A, B)");
            Sql(bridge, "insert into LEER values (1, 'x'), (2, 'y'), (3, 'z')");
            Assert.Contains("LEER", ((string)bridge.AS_GetProviderNames()).Split(','));

            int recs;
            object param = new object[0];
            object owner = "dueño";
            // With no command text the rows come from select * on the provider's table. Count 2
            // stops the reader after two rows, RecsOut reports 2, and OwnerData comes back
            // unchanged.
            object rows = bridge.AS_GetRecords("LEER", 2, out recs, 0, null, ref param, ref owner);
            Assert.Equal(new object[] { new object[] { 1L, "x" }, new object[] { 2L, "y" } }, rows);
            Assert.Equal(2, recs);
            Assert.Equal("dueño", owner);
            // A DBNull parameter reaches the query as an empty string, and the ref Params comes
            // back holding that empty string.
            param = DBNull.Value;
            rows = bridge.AS_GetRecords("LEER", -1, out recs, 0, "select ?", ref param, ref owner);
            Assert.Equal(new object[] { new object[] { "" } }, rows);
            Assert.Equal("", param);

            Assert.Equal(new object[] { "A", "B" }, bridge.AS_GetParams("LEER", ref owner));
            // The row is looked up by SQLite rowid, which for a fresh table numbers the inserted
            // rows 1, 2, 3.
            Assert.Equal(new object[] { 3L, "z" }, bridge.AS_RowRequest("LEER", 3, 0, ref owner));
            // AS_DataRequest echoes its data, so the DBNull comes back as {""}.
            Assert.Equal(new object[] { "" }, bridge.AS_DataRequest("LEER", DBNull.Value));
        }

        [Fact]
        public void AS_ApplyUpdates_InsertsAndCountsFailures()
        {
            KNmMfpre bridge = Ingresar();
            // unique on A lets a repeated value fail so the failure path can be counted.
            Sql(bridge, "create table CAMBIOS (A unique)");
            int errores;
            object owner = null;
            // With no failed rows the server returns null, which reaches the caller as
            // DBNull.Value.
            Assert.Equal(DBNull.Value, bridge.AS_ApplyUpdates("CAMBIOS", new object[] { new object[] { 1L }, new object[] { 2L } }, 0, out errores, ref owner));
            Assert.Equal(0, errores);
            // Each row is inserted by its own statement, so 3 goes in while 1 breaks the unique
            // constraint. Only the failed row is returned and counted.
            object fallidas = bridge.AS_ApplyUpdates("CAMBIOS", new object[] { new object[] { 3L }, new object[] { 1L } }, 0, out errores, ref owner);
            Assert.Equal(1, errores);
            Assert.Equal(new object[] { new object[] { 1L } }, fallidas);
            // The count is 3: 1 and 2 from the first call plus 3.
            Assert.Equal(new object[] { new object[] { 3L } }, Sql(bridge, "select count(*) from CAMBIOS"));
        }

        [Fact]
        public void AS_Execute_ChangesRowsOrRaisesCOMException()
        {
            KNmMfpre bridge = Ingresar();
            Sql(bridge, "create table EJECUTAR (A)");
            Sql(bridge, "insert into EJECUTAR values (1), (2)");
            // Params carries the values for the ? placeholders. After the call it holds the first
            // element of the server's result, the rows affected.
            object param = new object[] { 5L };
            object owner = null;
            bridge.AS_Execute("EJECUTAR", "update EJECUTAR set A = ?", ref param, ref owner);
            // Both rows were updated; the count arrives as int, since Equal with a boxed long
            // would fail.
            Assert.Equal(2, param);
            Assert.Equal(new object[] { new object[] { 5L }, new object[] { 5L } }, Sql(bridge, "select A from EJECUTAR"));
            // The server does not catch this SqliteException, so it becomes a fault that the
            // bridge raises as COMException.
            Assert.Throws<COMException>(() => bridge.AS_Execute("EJECUTAR", "update NINGUNA set A = 1", ref param, ref owner));
        }

        [Fact]
        public void KactusMembers()
        {
            KNmMfpre bridge = Ingresar();
            object data;
            // Generic echoes the array and returns its length.
            Assert.Equal(2, bridge.Generic(new object[] { "a", 1 }, out data));
            Assert.Equal(new object[] { "a", 1 }, data);
            Assert.InRange(bridge.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            // The code is stored with the session's user, "ana" from Ingresar.
            bridge.ActualizarSalidas("SAL1");
            Assert.Equal(new object[] { new object[] { "ana" } }, Sql(bridge, "select USUARIO from SALIDAS where PROGRAMA = 'SAL1'"));

            Sql(bridge, "insert into PROGRAMAS values ('P1', '/bin/p1')");
            // A code with no PROGRAMAS row gives null in its place, keeping one result per code.
            bridge.BuscarPathProgramaArreglo(new object[] { "P1", "P9" }, "", "", "", out data);
            Assert.Equal(new object[] { "/bin/p1", null }, data);

            // AsignaEmpresa must come first: every RMT row takes the company held in the server
            // session.
            bridge.AsignaEmpresa(new object[] { "EMP1" });
            Assert.Equal(2, bridge.GenerarRMT(new object[] { "r1", "r2" }));
            Assert.Equal(new object[] { new object[] { "r1" }, new object[] { "r2" } }, Sql(bridge, "select DATO from RMT where EMPRESA = 'EMP1' order by DATO"));
        }

        [Fact]
        public void EjecutarSQL_SignsInAgainWhenTheSessionIsLost()
        {
            KNmMfpre bridge = Ingresar();
            // The restarted host keeps the static database but starts with no sessions. The query
            // can succeed only if the bridge gets a signed-in session again.
            servidor.Host.Close();
            servidor.Host = ServidorKNmMfpre.Abrir(Servidor.Direccion);
            Assert.Equal(new object[] { new object[] { 7L } }, Sql(bridge, "select 7"));
        }

        [Fact]
        public void MemberBeforeProgramLogin_RaisesTheServerFault()
        {
            KNmMfpre bridge = Conectar();
            // Without ProgramLogin the server throws a FaultException, and its message reaches the
            // COMException.
            COMException ex = Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
            Assert.Contains("Debe ingresar con ProgramLogin", ex.Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            KNmMfpre bridge = Ingresar();
            bridge.Dispose();
            Assert.Throws<COMException>(() => bridge.BuscarFechaServidor());
        }
    }
}
