// Stand-in for the application server that implements ServiceReference.IKNmMfpreWCF, which can't
// be had. It keeps its data in one SQLite database in memory, shared by all sessions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using KactusDiscovery;
using KNmMfpreBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KNmMfpreWCF
{
    /// <summary>
    /// One instance a session. usuario is set by ProgramLogin; empresa by AsignaEmpresa.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServidorKNmMfpre : IKNmMfpreWCF
    {
        private static readonly SqliteConnection db = AbrirBase();
        private string usuario;
        private object empresa;

        private static SqliteConnection AbrirBase()
        {
            SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();
            new SqliteCommand("create table PROGRAMAS (CODIGO, PATH); create table SALIDAS (PROGRAMA, USUARIO); create table RMT (EMPRESA, DATO)", conexion).ExecuteNonQuery();
            return conexion;
        }

        /// <summary>
        /// Opens the service at net.tcp://{server}/KNmMfpreWCF, server being "host:port".
        /// </summary>
        public static ServiceHost Abrir(string server)
        {
            ServiceHost host = new ServiceHost(typeof(ServidorKNmMfpre));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKNmMfpreWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://" + server + "/KNmMfpreWCF");
            KnownTypesSerializerBehavior.Apply(endpoint);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            ServiceHost host = Abrir(args.Length > 0 ? args[0] : "localhost:8733");
            Console.WriteLine("Escuchando en " + host.Description.Endpoints[0].Address + " (Enter termina)");
            Console.ReadLine();
            host.Close();
        }

        /// <summary>
        /// Runs sql with values bound in order to its ? placeholders. A query gives its rows, at
        /// most count (-1: all), each an object[]; other SQL gives {rows affected}.
        /// </summary>
        private static object[] Correr(string sql, IEnumerable<object> values, int count)
        {
            lock (db)
            {
                using (SqliteCommand command = new SqliteCommand(sql, db))
                {
                    foreach (object value in values)
                        command.Parameters.Add(new SqliteParameter { Value = value });
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.FieldCount == 0)
                            return new object[] { reader.RecordsAffected };
                        List<object> rows = new List<object>();
                        while (rows.Count != count && reader.Read())
                        {
                            object[] row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                        }
                        return rows.ToArray();
                    }
                }
            }
        }

        private static IEnumerable<object> PrimeraColumna(object[] rows)
        {
            return rows.Select(r => ((object[])r)[0]);
        }

        private void Sesion()
        {
            if (usuario == null)
                throw new FaultException("Debe ingresar con ProgramLogin antes de usar el servidor");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = null;
            if (string.IsNullOrEmpty(pDataIN[0] as string) || string.IsNullOrEmpty(pDataIN[1] as string))
            {
                pStError = "Usuario y clave son obligatorios";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Sesion();
            pDataOUT = null;
            pStError = null;
            try
            {
                pDataOUT = Correr((string)pDataIN[0], pDataIN.Skip(1), -1);
                return 0;
            }
            catch (SqliteException ex)
            {
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetProviderNames()
        {
            Sesion();
            return string.Join(",", PrimeraColumna(Correr("select name from sqlite_master where type = 'table' order by name", new object[0], -1)));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Sesion();
            object[] rows = Correr(CommandText == "" ? "select * from " + ProviderName : CommandText, Params, Count);
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Sesion();
            List<object> fallidas = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Correr("insert into " + ProviderName + " values (" + string.Join(", ", row.Select(v => "?")) + ")", row, -1);
                }
                catch (SqliteException)
                {
                    fallidas.Add(row);
                }
            }
            ErrorCount = fallidas.Count;
            return fallidas.Count == 0 ? null : fallidas.ToArray();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Sesion();
            Params = Correr(CommandText, Params as object[] ?? new object[] { Params }, -1)[0];
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Sesion();
            return PrimeraColumna(Correr("select name from pragma_table_info(?)", new object[] { ProviderName }, -1)).ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Sesion();
            object[] rows = Correr("select * from " + ProviderName + " where rowid = ?", new object[] { Row }, 1);
            return rows.Length == 0 ? null : rows[0];
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Sesion();
            return Data;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Sesion();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Sesion();
            Correr("insert into SALIDAS values (?, ?)", new object[] { pStCodProg, usuario }, -1);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Sesion();
            pDataOUT = pArrPrograma.Select(c => PrimeraColumna(Correr("select PATH from PROGRAMAS where CODIGO = ?", new object[] { c }, 1)).FirstOrDefault()).ToArray();
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Sesion();
            empresa = pDataIN[0];
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Sesion();
            foreach (object item in pDataIN)
                Correr("insert into RMT values (?, ?)", new object[] { empresa, item }, -1);
            return pDataIN.Length;
        }
    }
}
