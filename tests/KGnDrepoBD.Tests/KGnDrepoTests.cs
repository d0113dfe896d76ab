/*
 * Tests KGnDrepo end to end against the in-process stub server. Each test gets a fresh free port,
 * a stub host listening on it, and a KGnDrepo pointed there and logged in as "ana". The stub keeps
 * one static in-memory SQLite database for the whole process, so every host opened here shares it.
 * The tests therefore create tables with distinct names and filter the shared SALIDAS and RMT
 * tables by the values they wrote. Several tests close and reopen the host to check how KGnDrepo
 * behaves across restarts.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KGnDrepoBD.Stubs;
using Xunit;

namespace KGnDrepoBD.Tests
{
    public class KGnDrepoTests : IDisposable
    {
        /// <summary>
        /// Field initialisers run before the constructor, so the port is chosen before Abrir binds
        /// it.
        /// </summary>
        int Puerto = PuertoLibre();
        ServiceHost Host;
        KGnDrepo Repo = new KGnDrepo();
        /// <summary>
        /// Left null and passed by ref to every AS_ call as a placeholder argument.
        /// </summary>
        object OwnerData;

        public KGnDrepoTests()
        {
            // Opening the host first lets the login reach the stub, which keeps "ana" as its
            // session user. The SALIDAS and RMT tests expect that user.
            Host = KGnDrepoWCF.Abrir(Puerto);
            Repo.Set_Appserver("localhost", Puerto.ToString());
            Assert.Equal(0, Login("ana"));
        }

        public void Dispose()
        {
            // Abort ends the host at once, without the wait Close does for open sessions, so the
            // session Repo still holds does not delay teardown.
            Host.Abort();
        }

        static int PuertoLibre()
        {
            // Port 0 makes the OS pick a free loopback port. The listener is stopped right away so
            // the stub host can bind that port.
            TcpListener Escucha = new TcpListener(IPAddress.Loopback, 0);
            Escucha.Start();
            int Puerto = ((IPEndPoint)Escucha.LocalEndpoint).Port;
            Escucha.Stop();
            return Puerto;
        }

        int Login(string Usuario)
        {
            object Datos;
            string Error;
            return Repo.ProgramLogin(new object[] { Usuario }, out Datos, out Error);
        }

        /// <summary>
        /// Fails the test unless EjecutarSQL returns 0. The stub flattens every row into one array
        /// in row order, so two rows of two columns come back as four values.
        /// </summary>
        object[] Sql(string Texto)
        {
            object Datos;
            string Error;
            Assert.Equal(0, Repo.EjecutarSQL(new object[] { Texto }, out Datos, out Error));
            return (object[])Datos;
        }

        /// <summary>
        /// Data packets are DataTable XML written by the stub, so reading them into a DataSet and
        /// taking its first table gives back the rows.
        /// </summary>
        static DataTable Filas(object Paquete)
        {
            DataSet Datos = new DataSet();
            Datos.ReadXml(new MemoryStream((byte[])Paquete));
            return Datos.Tables[0];
        }

        void CreaTabla(string Nombre)
        {
            object Params = null;
            // A single multi-statement command creates the table with rows 1 'uno', 2 'dos' and 3
            // 'tres'. The later counts and lookups rely on these rows.
            Repo.AS_Execute(Nombre, "create table " + Nombre + " (ID integer, NOMBRE text); insert into " + Nombre + " values (1, 'uno'), (2, 'dos'), (3, 'tres')", ref Params, ref OwnerData);
        }

        [Fact]
        public void ProgramLoginDevuelveElUsuarioYRechazaElVacio()
        {
            object Datos;
            string Error;
            // A named user is echoed back in the output array. An empty name gets return code 1
            // and the stub's message.
            Assert.Equal(0, Repo.ProgramLogin(new object[] { "luis" }, out Datos, out Error));
            Assert.Equal(new object[] { "luis" }, (object[])Datos);
            Assert.Equal(1, Repo.ProgramLogin(new object[] { "" }, out Datos, out Error));
            Assert.Equal("El usuario es obligatorio", Error);
        }

        [Fact]
        public void AS_GetRecordsDevuelveHastaCountFilas()
        {
            CreaTabla("REGISTROS");
            int RecsOut;
            object Params = new object[] { "x" };
            // With Count 2 on three rows, the stub removes the row at index 2 while more than two
            // remain, which leaves 'uno' and 'dos'.
            object Paquete = Repo.AS_GetRecords("REGISTROS", 2, out RecsOut, 0, "", ref Params, ref OwnerData);
            Assert.Equal(2, RecsOut);
            Assert.Equal("dos", Filas(Paquete).Rows[1]["NOMBRE"]);
            // Count -1 skips trimming. A non-empty CommandText replaces the default select, so
            // only IDs 2 and 3 come back.
            Repo.AS_GetRecords("REGISTROS", -1, out RecsOut, 0, "select * from REGISTROS where ID > 1", ref Params, ref OwnerData);
            Assert.Equal(2, RecsOut);
        }

        [Fact]
        public void AS_ApplyUpdatesInsertaElDeltaYDevuelveDBNull()
        {
            CreaTabla("CAMBIOS");
            // The columns are untyped strings, so ID is sent as "7". SQLite's integer affinity on
            // the ID column stores it as 7, which the later where clause matches.
            DataTable Delta = new DataTable("CAMBIOS");
            Delta.Columns.Add("ID");
            Delta.Columns.Add("NOMBRE");
            Delta.Rows.Add("7", "siete");
            MemoryStream Paquete = new MemoryStream();
            Delta.WriteXml(Paquete);
            int Errores;
            // The stub returns null when no row failed, and the test expects KGnDrepo to hand that
            // back as DBNull.Value.
            Assert.Equal(DBNull.Value, Repo.AS_ApplyUpdates("CAMBIOS", Paquete.ToArray(), -1, out Errores, ref OwnerData));
            Assert.Equal(0, Errores);
            Assert.Equal(new object[] { "siete" }, Sql("select NOMBRE from CAMBIOS where ID = 7"));
            // The same delta against a missing table makes its one row fail, so ErrorCount is 1
            // and the result is SQLite's message as a string.
            object Resultado = Repo.AS_ApplyUpdates("NOEXISTE", Paquete.ToArray(), -1, out Errores, ref OwnerData);
            Assert.Equal(1, Errores);
            Assert.Contains("no such table", (string)Resultado);
        }

        [Fact]
        public void AS_GetProviderNamesListaLasTablas()
        {
            // Tables from other tests may appear in the list, so only the two tables the stub
            // creates at startup are checked.
            string[] Tablas = ((string)Repo.AS_GetProviderNames()).Split(',');
            Assert.Contains("RMT", Tablas);
            Assert.Contains("SALIDAS", Tablas);
        }

        [Fact]
        public void AS_GetParamsListaLasColumnas()
        {
            // The names follow the column order of the stub's create table for SALIDAS.
            Assert.Equal("PROGRAMA,USUARIO,EMPRESA,FECHA", Repo.AS_GetParams("SALIDAS", ref OwnerData));
        }

        [Fact]
        public void AS_RowRequestDevuelveLaFilaDeLaClave()
        {
            CreaTabla("FILAS");
            // The stub uses the table's first column, ID, as the key, so Row 3 selects the single
            // row 'tres'.
            DataTable Datos = Filas(Repo.AS_RowRequest("FILAS", 3, 0, ref OwnerData));
            Assert.Equal(1, Datos.Rows.Count);
            Assert.Equal("tres", Datos.Rows[0]["NOMBRE"]);
        }

        [Fact]
        public void AS_DataRequestCuentaConElFiltroYSinEl()
        {
            CreaTabla("CUENTA");
            // The filter 'ID = 2' becomes a where clause and counts one row, while an empty filter
            // counts all three. SQLite's count arrives as a long, hence 1L and 3L.
            Assert.Equal(1L, Repo.AS_DataRequest("CUENTA", new object[] { "ID = 2" }));
            Assert.Equal(3L, Repo.AS_DataRequest("CUENTA", new object[] { "" }));
        }

        [Fact]
        public void AS_ExecuteDevuelveLasFilasAfectadas()
        {
            CreaTabla("EJECUTA");
            object Params = null;
            // This deletes IDs 1 and 2, and the stub writes the affected row count, 2, back into
            // Params.
            Repo.AS_Execute("EJECUTA", "delete from EJECUTA where ID < 3", ref Params, ref OwnerData);
            Assert.Equal(2, Params);
        }

        [Fact]
        public void GenericDevuelveLoRecibido()
        {
            object Datos;
            // The stub echoes the array and returns its length, so the call checks the round trip
            // of mixed values.
            Assert.Equal(2, Repo.Generic(new object[] { "a", 5 }, out Datos));
            Assert.Equal(new object[] { "a", 5 }, (object[])Datos);
        }

        [Fact]
        public void BuscarFechaServidorDevuelveLaHoraDelServidor()
        {
            // The stub and the test run in the same process, so the server time should fall within
            // a minute of the local clock.
            Assert.InRange(Repo.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidasGuardaUsuarioYEmpresa()
        {
            // AsignaEmpresa and the constructor's login fill the session's company and user, which
            // ActualizarSalidas writes next to the program code.
            Repo.AsignaEmpresa(new object[] { "ACME" });
            Repo.ActualizarSalidas("NOMINA");
            Assert.Equal(new object[] { "ana", "ACME" }, Sql("select USUARIO, EMPRESA from SALIDAS where PROGRAMA = 'NOMINA'"));
        }

        [Fact]
        public void GenerarRMTInsertaCadaValor()
        {
            // Two values give two inserts and a return of 2. The where clause keeps rows from
            // other tests out, and each row carries the logged-in user.
            Assert.Equal(2, Repo.GenerarRMT(new object[] { "r1", "r2" }));
            Assert.Equal(new object[] { "r1", "ana", "r2", "ana" }, Sql("select * from RMT where VALOR in ('r1', 'r2') order by VALOR"));
        }

        [Fact]
        public void BuscarPathProgramaArregloDevuelveUnaRutaPorPrograma()
        {
            object Datos;
            Repo.BuscarPathProgramaArreglo(new object[] { "NOMINA" }, "", "", "", out Datos);
            // The stub joins its own base directory with the program name plus .exe. Running
            // in-process, that is the test's base directory.
            Assert.Equal(new object[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NOMINA.exe") }, (object[])Datos);
        }

        [Fact]
        public void EjecutarSQLDevuelveValoresOElError()
        {
            // SQLite integers arrive as Int64, hence 1L.
            Assert.Equal(new object[] { 1L, "a" }, Sql("select 1, 'a'"));
            object Datos;
            string Error;
            // A failing statement returns 1 with SQLite's message instead of throwing.
            Assert.Equal(1, Repo.EjecutarSQL(new object[] { "select * from NOEXISTE" }, out Datos, out Error));
            Assert.Contains("no such table: NOEXISTE", Error);
        }

        [Fact]
        public void DisposeCierraLaConexion()
        {
            // After Dispose, any further call is expected to raise COMException.
            Repo.Dispose();
            Assert.Throws<COMException>(() => Repo.BuscarFechaServidor());
        }

        [Fact]
        public void DBNullSeEnviaComoCadenaVacia()
        {
            CreaTabla("NULOS");
            int RecsOut;
            object Params = DBNull.Value;
            // The stub builds its default select only when CommandText is empty, so getting 3 rows
            // from a null CommandText shows that KGnDrepo sent an empty string.
            Repo.AS_GetRecords("NULOS", -1, out RecsOut, 0, null, ref Params, ref OwnerData);
            Assert.Equal(3, RecsOut);
            Assert.Equal(3L, Repo.AS_DataRequest("NULOS", DBNull.Value));
            object Datos;
            // Generic echoes its input, which shows what KGnDrepo sent for DBNull: an array
            // holding one empty string.
            Repo.Generic(DBNull.Value, out Datos);
            Assert.Equal(new object[] { "" }, (object[])Datos);
        }

        [Fact]
        public void ErrorDelServidorLlegaComoCOMException()
        {
            // A fault from the stub, here SQLite failing on an unknown table, is expected to
            // arrive as a COMException carrying the stub's message.
            COMException ex = Assert.Throws<COMException>(() => Repo.AS_GetParams("NOEXISTE", ref OwnerData));
            Assert.Equal("SQLite error\nno such table: NOEXISTE", ex.Message);
            // The session must still work after the fault.
            Assert.Equal(new object[] { "uno" }, Sql("select 'uno'"));
        }

        [Fact]
        public void ReconectaYVuelveAIngresarConElPrimerLogin()
        {
            // Reopening the host on the same port drops Repo's session, yet the next calls must
            // still succeed.
            Host.Close();
            Host = KGnDrepoWCF.Abrir(Puerto);
            Assert.Equal(new object[] { 1L }, Sql("select 1"));
            // A new stub session starts with no user. Finding 'ana' in SALIDAS therefore shows
            // that KGnDrepo logged in again with the constructor's login data.
            Repo.ActualizarSalidas("RECONEXION");
            Assert.Equal(new object[] { "ana" }, Sql("select USUARIO from SALIDAS where PROGRAMA = 'RECONEXION'"));
        }

        [Fact]
        public void ReconexionConLoginRechazadoLanzaCOMException()
        {
            // The empty login is rejected after 'ana' succeeded. After the restart, the next call
            // is expected to fail with the empty login's message as a COMException.
            Assert.Equal(1, Login(""));
            Host.Close();
            Host = KGnDrepoWCF.Abrir(Puerto);
            object Params = DBNull.Value;
            int RecsOut;
            COMException ex = Assert.Throws<COMException>(() => Repo.AS_GetRecords("RMT", -1, out RecsOut, 0, "", ref Params, ref OwnerData));
            Assert.Equal("El usuario es obligatorio", ex.Message);
        }

        [Fact]
        public void ProgramLoginSinServidorDevuelveCeroConElError()
        {
            // With no host listening, ProgramLogin is expected to return 0 and still put a message
            // in Error.
            Host.Close();
            object Datos;
            string Error;
            Assert.Equal(0, Repo.ProgramLogin(new object[] { "ana" }, out Datos, out Error));
            Assert.NotEmpty(Error);
        }
    }
}
