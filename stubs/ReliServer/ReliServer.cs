// Sustituto del servidor de aplicaciones Kactus: el servicio WCF (net.tcp) del contrato IReliServiceWcf al que
// KNmHReli reenvia cada llamada. Calcula cada respuesta de lo que recibe, sobre una base SQLite en memoria
// compartida por todas las sesiones. Un paquete es texto: las filas unidas con "\n", los valores con "\t"
// (Mono no atiende [ServiceKnownType] en operaciones sincronas: un object[] no viaja donde el contrato dice object).
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using KNmHReliBD.ServiceReference;
using Mono.Data.Sqlite;

namespace ReliServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ReliService : IReliServiceWcf
    {
        static readonly SqliteConnection g_conexion = CrearBase();
        object g_usuario = "", g_empresa = "";

        static SqliteConnection CrearBase()
        {
            SqliteConnection lConexion = new SqliteConnection("Data Source=:memory:");
            lConexion.Open();
            new SqliteCommand("create table salidas (programa, usuario); create table rmt (datos)", lConexion).ExecuteNonQuery();
            return lConexion;
        }

        public static ServiceHost Open(string pStServidor, string pStServicio)
        {
            ServiceHost lHost = new ServiceHost(typeof(ReliService));
            lHost.AddServiceEndpoint(typeof(IReliServiceWcf), new NetTcpBinding(SecurityMode.None), "net.tcp://" + pStServidor + "/" + pStServicio);
            lHost.Open();
            return lHost;
        }

        static void Main(string[] pArgs)
        {
            string lStServidor = pArgs.Length > 0 ? pArgs[0] : "localhost:8090";
            string lStServicio = pArgs.Length > 1 ? pArgs[1] : "KNmHReliWCF";
            Open(lStServidor, lStServicio);
            Console.WriteLine("ReliServer en net.tcp://" + lStServidor + "/" + lStServicio);
            Thread.Sleep(Timeout.Infinite);
        }

        // Ejecuta pStSql con pValores en sus "?" y devuelve sus filas
        static List<object[]> Consultar(string pStSql, params object[] pValores)
        {
            lock (g_conexion)
            {
                using (SqliteCommand lComando = new SqliteCommand(pStSql, g_conexion))
                {
                    foreach (object lValor in pValores)
                        lComando.Parameters.Add(new SqliteParameter { Value = lValor });
                    List<object[]> lFilas = new List<object[]>();
                    using (SqliteDataReader lLector = lComando.ExecuteReader())
                    {
                        while (lLector.Read())
                        {
                            object[] lFila = new object[lLector.FieldCount];
                            lLector.GetValues(lFila);
                            lFilas.Add(lFila);
                        }
                    }
                    return lFilas;
                }
            }
        }

        static object[] Renglones(List<object[]> pFilas)
        {
            return pFilas.ConvertAll<object>(lFila => string.Join("\t", lFila)).ToArray();
        }

        static string Paquete(List<object[]> pFilas)
        {
            return string.Join("\n", Renglones(pFilas));
        }

        // Los valores de un parametro: ninguno cuando es el "" que KNmHReli envia en su lugar
        static object[] Valores(object[] pParams)
        {
            return pParams.Length == 1 && "".Equals(pParams[0]) ? new object[0] : pParams;
        }

        #region "Metodos en Appserver"
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object[]> lRechazadas = new List<object[]>();
            ErrorCount = 0;
            foreach (string lStFila in ((string)Delta).Split('\n'))
            {
                object[] lFila = lStFila.Split('\t');
                try
                {
                    Consultar("insert into " + ProviderName + " values (" + string.Join(",", Array.ConvertAll(lFila, lValor => "?")) + ")", lFila);
                }
                catch (SqliteException)
                {
                    lRechazadas.Add(lFila);
                    ErrorCount++;
                    if (MaxErrors >= 0 && ErrorCount > MaxErrors)
                        break;
                }
            }
            return lRechazadas.Count == 0 ? null : Paquete(lRechazadas);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<object[]> lFilas = Consultar(CommandText == "" ? "select * from " + ProviderName : CommandText, Valores(Params));
            if (Count >= 0 && lFilas.Count > Count)
                lFilas.RemoveRange(Count, lFilas.Count - Count);
            RecsOut = lFilas.Count;
            return Paquete(lFilas);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Consultar("select count(*) from " + ProviderName)[0][0];
        }

        public object AS_GetProviderNames()
        {
            return Paquete(Consultar("select name from sqlite_master where type = 'table'"));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Paquete(Consultar("select name from pragma_table_info(?)", ProviderName));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Paquete(Consultar("select * from " + ProviderName + " where rowid = ?", Row));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Consultar(CommandText, Valores(new object[] { Params }));
        }
        #endregion

        #region "Metodos no Appserver"
        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            pDataOUT = new object[0];
            if (pDataIN.Length == 0 || Convert.ToString(pDataIN[0]) == "")
            {
                pStError = "Usuario no informado";
                return 1;
            }
            this.g_usuario = pDataIN[0];
            pDataOUT = new object[] { this.g_usuario };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            List<object> lDataOUT = new List<object> { this.g_usuario, this.g_empresa };
            lDataOUT.AddRange(pDataIN);
            pDataOUT = lDataOUT.ToArray();
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Consultar("insert into salidas values (?, ?)", pStCodProg, this.g_usuario);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Array.ConvertAll(pArrPrograma, lCodigo => (object)(lCodigo + ".exe " + pStParams));
        }

        public int GenerarRMT(object[] pDataIN)
        {
            lock (g_conexion)
            {
                Consultar("insert into rmt values (?)", string.Join("\t", pDataIN));
                return (int)(long)Consultar("select last_insert_rowid()")[0][0];
            }
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            this.g_empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            pDataOUT = new object[0];
            try
            {
                object[] lValores = new object[pDataIN.Length - 1];
                Array.Copy(pDataIN, 1, lValores, 0, lValores.Length);
                pDataOUT = Renglones(Consultar((string)pDataIN[0], lValores));
                return 0;
            }
            catch (SqliteException ex)
            {
                pStError = ex.Message;
                return 1;
            }
        }
        #endregion
    }
}
