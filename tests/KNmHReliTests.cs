/*
 * Runs each operation of KNmHReli the way a client would, against the ReliService host that the
 * test itself opens on localhost:8091. xUnit builds a new instance of the class for each test, so
 * the field initializer opens a fresh host before every test and Dispose aborts it afterwards,
 * which frees the address for the next test. The SQLite database is a static field of ReliService,
 * so its tables and rows outlive each host and persist for the whole run. That is why the tests
 * use their own table names (t7, t8, t10) and user names, and never assume a table is empty.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmHReliBD;
using ReliServer;
using Xunit;

namespace KNmHReliBD.Tests
{
    // Cada trabajo de KNmHReli, llamado como lo hace un cliente, contra el servidor sustituto alojado aqui.
    // Una sola clase: las pruebas no corren en paralelo sobre la unica base.
    public class KNmHReliTests : IDisposable
    {
        const string Servidor = "localhost:8091", Servicio = "KNmHReliWCF";
        /// <summary>
        /// Opened here rather than in the test body, so every test, including those that call Abort
        /// and reopen, starts with a listening host.
        /// </summary>
        ServiceHost g_host = ReliService.Open(Servidor, Servicio);
        object g_owner = "";

        public void Dispose()
        {
            this.g_host.Abort();
        }

        /// <summary>
        /// Asserts a successful login, so a broken connection fails the test here rather than in a
        /// later call.
        /// </summary>
        KNmHReli Conectar(string pStUsuario)
        {
            object lDataOUT;
            string lStError;
            KNmHReli lReli = new KNmHReli();
            lReli.Set_Appserver(Servidor, Servicio);
            Assert.Equal(0, lReli.ProgramLogin(new object[] { pStUsuario }, out lDataOUT, out lStError));
            return lReli;
        }

        /// <summary>
        /// The first element is the SQL and the rest fill its "?" marks in order. Each returned row
        /// is one string with its values joined by tabs.
        /// </summary>
        object[] Sql(KNmHReli pReli, params object[] pDataIN)
        {
            object lDataOUT;
            string lStError;
            Assert.Equal(0, pReli.EjecutarSQL(pDataIN, out lDataOUT, out lStError));
            return (object[])lDataOUT;
        }

        [Fact]
        public void ProgramLogin_RechazaUsuarioVacioYDevuelveElUsuario()
        {
            object lDataOUT;
            string lStError;
            KNmHReli lReli = new KNmHReli();
            lReli.Set_Appserver(Servidor, Servicio);
            // An empty user makes the server answer 1 with its own message, without opening a
            // session.
            Assert.Equal(1, lReli.ProgramLogin(new object[] { "" }, out lDataOUT, out lStError));
            Assert.Equal("Usuario no informado", lStError);
            Assert.Equal(0, lReli.ProgramLogin(new object[] { "ana" }, out lDataOUT, out lStError));
            Assert.Equal(new object[] { "ana" }, lDataOUT);
            // With the host gone, the test expects KNmHReli to report the transport failure as a
            // return of 1 with some error text, not as an exception.
            this.g_host.Abort();
            Assert.Equal(1, lReli.ProgramLogin(new object[] { "ana" }, out lDataOUT, out lStError));
            Assert.NotEqual("", lStError);
        }

        [Fact]
        public void Generic_LlevaUsuarioEmpresaYDatos()
        {
            object lDataOUT;
            KNmHReli lReli = this.Conectar("ana");
            lReli.AsignaEmpresa(new object[] { "EMP01" });
            Assert.Equal(0, lReli.Generic(new object[] { "a", 7 }, out lDataOUT));
            // The server puts the session's user and company ahead of the input: {"a", 7} becomes
            // {"ana", "EMP01", "a", 7}.
            Assert.Equal(new object[] { "ana", "EMP01", "a", 7 }, lDataOUT);
            lReli.Generic(DBNull.Value, out lDataOUT);
            // The expected trailing "" shows that a DBNull input reaches the server as one empty
            // element.
            Assert.Equal(new object[] { "ana", "EMP01", "" }, lDataOUT);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            // Server and test share the machine clock; the one-minute margin only absorbs call
            // delay.
            Assert.InRange(this.Conectar("ana").BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_GuardaProgramaYUsuario()
        {
            // The salidas table is shared by all tests, so a user name used nowhere else lets the
            // query below find only this test's row.
            KNmHReli lReli = this.Conectar("salidas4");
            lReli.ActualizarSalidas("PROG4");
            Assert.Equal(new object[] { "PROG4\tsalidas4" }, this.Sql(lReli, "select * from salidas where usuario = ?", "salidas4"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_UnaRutaPorPrograma()
        {
            object lDataOUT;
            this.Conectar("ana").BuscarPathProgramaArreglo(new object[] { "KNMA", "KNMB" }, "/p", "A", "ana", out lDataOUT);
            // Each code becomes code + ".exe " + pStParams; the expected values show that "A" and
            // "ana" do not affect the result.
            Assert.Equal(new object[] { "KNMA.exe /p", "KNMB.exe /p" }, lDataOUT);
        }

        [Fact]
        public void GenerarRMT_NumerosSucesivos()
        {
            KNmHReli lReli = this.Conectar("ana");
            int lPrimero = lReli.GenerarRMT(new object[] { "RMT", 1 });
            // The insert and last_insert_rowid run under the same lock on the server, so two calls
            // in a row give consecutive numbers whatever earlier tests inserted.
            Assert.Equal(lPrimero + 1, lReli.GenerarRMT(new object[] { "RMT", 2 }));
        }

        [Fact]
        public void EjecutarSQL_FilasConValorYErrorDeSQLite()
        {
            object lDataOUT;
            string lStError;
            KNmHReli lReli = this.Conectar("ana");
            // There is no "if not exists", so this table can be created only once per test run,
            // because the database outlives the host.
            this.Sql(lReli, "create table t7 (a, b)");
            this.Sql(lReli, "insert into t7 values (1, 'x'), (2, 'y'), (2, 'z')");
            Assert.Equal(new object[] { "y", "z" }, this.Sql(lReli, "select b from t7 where a = ?", 2));
            // The misspelled keyword produces a SQLite syntax error, which EjecutarSQL returns as
            // 1 plus the message, without throwing.
            Assert.Equal(1, lReli.EjecutarSQL(new object[] { "selec 1" }, out lDataOUT, out lStError));
            Assert.Contains("syntax error", lStError);
        }

        [Fact]
        public void IAppServer_LlamadasSobreUnaTabla()
        {
            int lErrores, lRegistros;
            object lParams = DBNull.Value;
            KNmHReli lReli = this.Conectar("ana");
            this.Sql(lReli, "create table t8 (codigo integer primary key, nombre)");
            // Rows 1 and 2 are inserted. Row "3" has one value for two columns, so its insert
            // fails, and the rejected row comes back as the packet "3" with ErrorCount 1.
            // MaxErrors 10 is never exceeded, so no row is skipped.
            Assert.Equal("3", lReli.AS_ApplyUpdates("t8", "1\tAna\n2\tLuis\n3", 10, out lErrores, ref this.g_owner));
            Assert.Equal(1, lErrores);
            // When no row is rejected the server returns null, and the test expects KNmHReli to
            // hand the client DBNull.Value instead.
            Assert.Equal(DBNull.Value, lReli.AS_ApplyUpdates("t8", "4\tEva", 0, out lErrores, ref this.g_owner));
            Assert.Equal(0, lErrores);
            // The table holds codes 1, 2 and 4, and Count 2 keeps the first two. A null
            // CommandText is expected to give the default query over the whole table.
            Assert.Equal("1\tAna\n2\tLuis", lReli.AS_GetRecords("t8", 2, out lRegistros, 0, null, ref lParams, ref this.g_owner));
            Assert.Equal(2, lRegistros);
            lParams = 4;
            Assert.Equal("Eva", lReli.AS_GetRecords("t8", -1, out lRegistros, 0, "select nombre from t8 where codigo = ?", ref lParams, ref this.g_owner));
            Assert.Contains("t8", ((string)lReli.AS_GetProviderNames()).Split('\n'));
            Assert.Equal("codigo\nnombre", lReli.AS_GetParams("t8", ref this.g_owner));
            // codigo is an INTEGER PRIMARY KEY, which SQLite uses as the rowid, so row 2 is the
            // one with codigo 2.
            Assert.Equal("2\tLuis", lReli.AS_RowRequest("t8", 2, 0, ref this.g_owner));
            // SQLite's count(*) arrives as a long: three rows after the failed insert of 3.
            Assert.Equal(3L, lReli.AS_DataRequest("t8", DBNull.Value));
            lParams = 2;
            lReli.AS_Execute("t8", "update t8 set nombre = upper(nombre) where codigo = ?", ref lParams, ref this.g_owner);
            lParams = DBNull.Value;
            Assert.Equal("2\tLUIS", lReli.AS_GetRecords("t8", -1, out lRegistros, 0, "select * from t8 where codigo = 2", ref lParams, ref this.g_owner));
        }

        [Fact]
        public void AS_Execute_ErrorDelServidorComoCOMException()
        {
            // An empty string as Params means the command has no values to bind.
            object lParams = "";
            KNmHReli lReli = this.Conectar("ana");
            // t9 is never created. The command fails on its syntax, and the server fault is
            // expected to reach the client as a COMException carrying the message.
            COMException lError = Assert.Throws<COMException>(() => lReli.AS_Execute("t9", "selec 1", ref lParams, ref this.g_owner));
            Assert.Contains("syntax error", lError.Message);
        }

        [Fact]
        public void AS_GetRecords_ReconectaTrasPerderLaSesion()
        {
            int lRegistros;
            object lDataOUT, lParams = DBNull.Value;
            KNmHReli lReli = this.Conectar("reconecta");
            lReli.AsignaEmpresa(new object[] { "EMP10" });
            this.Sql(lReli, "create table t10 (a)");
            this.Sql(lReli, "insert into t10 values ('fila')");
            // Aborting and reopening loses the session, with its user and company, but not the
            // data, because the database is static.
            this.g_host.Abort();
            this.g_host = ReliService.Open(Servidor, Servicio);
            Assert.Equal("fila", lReli.AS_GetRecords("t10", -1, out lRegistros, 0, "", ref lParams, ref this.g_owner));
            lReli.Generic(new object[] { "x" }, out lDataOUT);
            // After the automatic reconnection the user is back but the company is "", so only the
            // login is expected to be repeated, not AsignaEmpresa.
            Assert.Equal(new object[] { "reconecta", "", "x" }, lDataOUT);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            object lDataOUT;
            KNmHReli lReli = this.Conectar("ana");
            lReli.Dispose();
            // After Dispose, any call is expected to fail as a COMException rather than reconnect.
            Assert.Throws<COMException>(() => lReli.Generic(DBNull.Value, out lDataOUT));
        }
    }
}
