// Stand-in for the accumulation application server: each operation answers from what it is given
// and from the SQLite file named at start.
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using KBpAcumuBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AccumulationServer
{
    /// <summary>
    /// One instance a client session; it keeps the session's user and company.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AccumulationService : IAccumulationWcfService
    {
        public static string BaseDatos;
        string usuario;
        string empresa;

        /// <summary>
        /// Runs sql with args for its ? placeholders. A query gives its rows, each an object[];
        /// any other statement gives { rows affected }. A SQL error is thrown as a FaultException.
        /// </summary>
        static object[] Ejecutar(string sql, object[] args)
        {
            try
            {
                using (var conexion = new SqliteConnection("Data Source=" + BaseDatos))
                using (var comando = conexion.CreateCommand())
                {
                    conexion.Open();
                    comando.CommandText = sql;
                    foreach (object valor in args)
                    {
                        comando.Parameters.Add(new SqliteParameter { Value = valor });
                    }
                    using (var lector = comando.ExecuteReader())
                    {
                        if (lector.FieldCount == 0)
                        {
                            return new object[] { lector.RecordsAffected };
                        }
                        var filas = new List<object>();
                        while (lector.Read())
                        {
                            var fila = new object[lector.FieldCount];
                            for (int i = 0; i < fila.Length; i++)
                            {
                                fila[i] = lector.IsDBNull(i) ? null : lector.GetValue(i);
                            }
                            filas.Add(fila);
                        }
                        return filas.ToArray();
                    }
                }
            }
            catch (SqliteException e)
            {
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Params as parameters: an object[] or a single value; a lone "" or null means none.
        /// </summary>
        static object[] Argumentos(object parametros)
        {
            object[] args = parametros as object[] ?? new object[] { parametros };
            return args.Length == 1 && (args[0] == null || "".Equals(args[0])) ? new object[0] : args;
        }

        static string Tabla(string nombre)
        {
            return "\"" + nombre.Replace("\"", "\"\"") + "\"";
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Ejecutar("insert into " + Tabla(ProviderName) + " values (" + string.Join(",", Array.ConvertAll(fila, v => "?")) + ")", fila);
                }
                catch (FaultException e)
                {
                    errores.Add(e.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] filas = Ejecutar(CommandText == "" ? "select * from " + Tabla(ProviderName) : CommandText, Argumentos(Params));
            if (Count != -1 && filas.Length > Count)
            {
                Array.Resize(ref filas, Count);
            }
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_GetProviderNames()
        {
            var nombres = new List<string>();
            foreach (object[] fila in Ejecutar("select name from sqlite_master where type = 'table' order by name", new object[0]))
            {
                nombres.Add((string)fila[0]);
            }
            return string.Join(",", nombres);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            var columnas = new List<object>();
            foreach (object[] fila in Ejecutar("pragma table_info(" + Tabla(ProviderName) + ")", new object[0]))
            {
                columnas.Add(fila[1]);
            }
            return columnas.ToArray();
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object[] filas = Ejecutar("select * from " + Tabla(ProviderName) + " where rowid = ?", new object[] { Row });
            return filas.Length == 0 ? null : filas[0];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Params = Ejecutar(CommandText, Argumentos(Params))[0];
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Falta el usuario";
                return 1;
            }
            usuario = (string)pDataIN[0];
            pDataOUT = new object[] { usuario };
            pStError = "";
            return 0;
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

        public void ActualizarSalidas(string pStCodProg)
        {
            Console.WriteLine("ActualizarSalidas: programa " + pStCodProg + ", usuario " + usuario + ", empresa " + empresa);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = Array.ConvertAll(pArrPrograma, p => (object)Path.Combine(AppDomain.CurrentDomain.BaseDirectory, p + ".exe"));
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = Convert.ToString(pDataIN[0]);
            Console.WriteLine("AsignaEmpresa: empresa " + empresa);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            try
            {
                var args = new object[pDataIN.Length - 1];
                Array.Copy(pDataIN, 1, args, 0, args.Length);
                pDataOUT = Ejecutar((string)pDataIN[0], args);
                return 0;
            }
            catch (FaultException e)
            {
                pStError = e.Message;
                return 1;
            }
        }
    }
}
