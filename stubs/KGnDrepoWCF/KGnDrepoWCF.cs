// Stand-in for the Kactus application server: serves IKGnDrepoWCF over net.tcp from one
// in-memory SQLite database, so that KGnDrepo can be run and tested without the real server.
// SQL errors reach the client as faults carrying SQLite's message (IncludeExceptionDetailInFaults).
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Mono.Data.Sqlite;
using KGnDrepoBD.ServiceReference;

namespace KGnDrepoBD.Stubs
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KGnDrepoWCF : IKGnDrepoWCF
    {
        static SqliteConnection Conexion = AbreBase();
        string Usuario;
        string Empresa;

        static void Main(string[] args)
        {
            ServiceHost Host = Abrir(int.Parse(args[0]));
            Console.WriteLine("Escuchando en " + Host.Description.Endpoints[0].Address);
            Console.ReadLine();
            Host.Close();
        }

        public static ServiceHost Abrir(int Puerto)
        {
            ServiceHost Host = new ServiceHost(typeof(KGnDrepoWCF));
            Host.AddServiceEndpoint(typeof(IKGnDrepoWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + Puerto + "/");
            Host.Open();
            return Host;
        }

        static SqliteConnection AbreBase()
        {
            SqliteConnection Base = new SqliteConnection("Data Source=:memory:");
            Base.Open();
            new SqliteCommand("create table SALIDAS (PROGRAMA text, USUARIO text, EMPRESA text, FECHA datetime); create table RMT (VALOR text, USUARIO text)", Base).ExecuteNonQuery();
            return Base;
        }

        static T Sql<T>(string Texto, object[] Valores, Func<SqliteCommand, T> Accion)
        {
            lock (Conexion)
            {
                using (SqliteCommand Comando = new SqliteCommand(Texto, Conexion))
                {
                    for (int i = 0; i < Valores.Length; i++)
                        Comando.Parameters.AddWithValue("@p" + i, Valores[i]);
                    return Accion(Comando);
                }
            }
        }

        static int Ejecuta(string Texto, params object[] Valores)
        {
            return Sql(Texto, Valores, c => c.ExecuteNonQuery());
        }

        static DataTable Tabla(string Texto, string Nombre, params object[] Valores)
        {
            return Sql(Texto, Valores, c =>
            {
                DataTable Datos = new DataTable(Nombre);
                using (SqliteDataReader Lector = c.ExecuteReader())
                    Datos.Load(Lector);
                return Datos;
            });
        }

        static byte[] Paquete(DataTable Datos)
        {
            MemoryStream Salida = new MemoryStream();
            Datos.WriteXml(Salida);
            return Salida.ToArray();
        }

        static string[] Nombres(DataTable Datos)
        {
            return Datos.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
        }

        static string[] Columnas(string ProviderName)
        {
            return Nombres(Tabla("select * from " + ProviderName + " limit 0", ProviderName));
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string Nombre = pDataIN != null && pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            pDataOUT = new object[0];
            pStError = "";
            if (Nombre == "")
            {
                pStError = "El usuario es obligatorio";
                return 1;
            }
            Usuario = Nombre;
            pDataOUT = new object[] { Usuario };
            return 0;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Empresa = Convert.ToString(pDataIN[0]);
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Ejecuta("insert into SALIDAS values (@p0, @p1, @p2, @p3)", pStCodProg, Usuario, Empresa, DateTime.Now);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            foreach (object Valor in pDataIN)
                Ejecuta("insert into RMT values (@p0, @p1)", Valor, Usuario);
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            try
            {
                pDataOUT = Sql(Convert.ToString(pDataIN[0]), new object[0], c =>
                {
                    using (SqliteDataReader Lector = c.ExecuteReader())
                        return Valores(Lector);
                });
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        static object[] Valores(SqliteDataReader Lector)
        {
            if (Lector.FieldCount == 0)
                return new object[] { Lector.RecordsAffected };
            List<object> Lista = new List<object>();
            while (Lector.Read())
                for (int i = 0; i < Lector.FieldCount; i++)
                    Lista.Add(Lector.GetValue(i));
            return Lista.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            DataTable Datos = Tabla(CommandText == "" ? "select * from " + ProviderName : CommandText, ProviderName);
            while (Count >= 0 && Datos.Rows.Count > Count)
                Datos.Rows.RemoveAt(Count);
            RecsOut = Datos.Rows.Count;
            return Paquete(Datos);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            DataSet Cambios = new DataSet();
            Cambios.ReadXml(new MemoryStream((byte[])Delta));
            DataTable Datos = Cambios.Tables[0];
            string[] Campos = Nombres(Datos);
            string Insert = "insert into " + ProviderName + " (" + string.Join(", ", Campos) + ") values (" + string.Join(", ", Campos.Select((n, i) => "@p" + i)) + ")";
            List<string> Errores = new List<string>();
            foreach (DataRow Fila in Datos.Rows)
            {
                try
                {
                    Ejecuta(Insert, Fila.ItemArray);
                }
                catch (SqliteException ex)
                {
                    Errores.Add(ex.Message);
                }
            }
            ErrorCount = Errores.Count;
            return Errores.Count == 0 ? null : string.Join(Environment.NewLine, Errores);
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Tabla("select name from sqlite_master where type = 'table' order by name", "").Rows.Cast<DataRow>().Select(f => f[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return string.Join(",", Columnas(ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string Clave = Columnas(ProviderName)[0];
            return Paquete(Tabla("select * from " + ProviderName + " where " + Clave + " = @p0", ProviderName, Row));
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            string Filtro = Data.Length > 0 ? Convert.ToString(Data[0]) : "";
            return Sql("select count(*) from " + ProviderName + (Filtro == "" ? "" : " where " + Filtro), new object[0], c => c.ExecuteScalar());
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = Ejecuta(CommandText);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)Path.Combine(AppDomain.CurrentDomain.BaseDirectory, p + ".exe")).ToArray();
        }
    }
}
