// Stand-in for the remote application service, not that service: its methods over one in-memory
// SQLite database. Provider names are table names; rows go out as object[] of object[].
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.ServiceModel;
using ClientGateway.ServiceReference;

namespace AppServer
{
    public class RemoteAppService : IRemoteAppService
    {
        private readonly string user;
        private readonly string password;
        private readonly DbConnection db;
        private readonly HashSet<string> sessions = new HashSet<string>();
        private readonly Dictionary<string, object[]> providerParams = new Dictionary<string, object[]>();

        public RemoteAppService(string user, string password)
        {
            this.user = user;
            this.password = password;
            db = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection();
            db.ConnectionString = "Data Source=:memory:";
            db.Open();
            Query("CREATE TABLE salidas (programa); CREATE TABLE programas (codigo, ruta); " +
                  "CREATE TABLE rmt (datos); CREATE TABLE empresas (empresa)");
        }

        /// <summary>Every method but ProgramLogin needs a session that has logged in.</summary>
        public void CheckSession(string method)
        {
            if (method != "ProgramLogin" && !sessions.Contains(OperationContext.Current.SessionId))
                throw new InvalidOperationException("Sesión no iniciada");
        }

        /// <summary>Runs sql with args bound to its positional '?' parameters; returns the rows.</summary>
        private object[] Query(string sql, params object[] args)
        {
            using (DbCommand command = db.CreateCommand())
            {
                command.CommandText = sql;
                foreach (object arg in args)
                {
                    DbParameter parameter = command.CreateParameter();
                    parameter.Value = arg ?? DBNull.Value;
                    command.Parameters.Add(parameter);
                }
                var rows = new List<object>();
                using (DbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                    }
                }
                return rows.ToArray();
            }
        }

        private string FirstColumn(string table)
        {
            return (string)((object[])Query("SELECT name FROM pragma_table_info(?)", table)[0])[0];
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            var errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    Query("INSERT INTO " + ProviderName + " VALUES (" + string.Join(",", row.Select(v => "?")) + ")", row);
                }
                catch (DbException ex)
                {
                    errors.Add(ex.Message);
                }
            }
            ErrorCount = errors.Count;
            return errors.Count == 0 ? null : errors.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] rows = Query(CommandText == "" ? "SELECT * FROM " + ProviderName : CommandText, Params);
            if (Count != -1)
                rows = rows.Take(Count).ToArray();
            RecsOut = rows.Length;
            providerParams[ProviderName] = Params;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Query("SELECT * FROM " + ProviderName + " WHERE " + FirstColumn(ProviderName) +
                         " IN (" + string.Join(",", Data.Select(v => "?")) + ")", Data);
        }

        public object AS_GetProviderNames()
        {
            return string.Join(",", Query("SELECT name FROM sqlite_master WHERE type = 'table'").Select(r => ((object[])r)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            object[] stored;
            return providerParams.TryGetValue(ProviderName, out stored) ? stored : new object[0];
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Query("SELECT * FROM " + ProviderName + " WHERE " + FirstColumn(ProviderName) + " = ?", Row).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Query(CommandText, Params as object[] ?? new[] { Params });
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN != null && pDataIN.Length == 2 && Equals(pDataIN[0], user) && Equals(pDataIN[1], password))
            {
                sessions.Add(OperationContext.Current.SessionId);
                pDataOUT = new object[] { user };
                pStError = "";
                return 0;
            }
            pDataOUT = new object[0];
            pStError = "Usuario o clave inválidos";
            return 1;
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
            Query("INSERT INTO salidas VALUES (?)", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(codigo =>
                ((object[])Query("SELECT ruta FROM programas WHERE codigo = ?", codigo).FirstOrDefault() ?? new object[] { "" })[0]).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Query("INSERT INTO rmt VALUES (?)", string.Join("|", pDataIN));
            return Convert.ToInt32(((object[])Query("SELECT COUNT(*) FROM rmt")[0])[0]);
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Query("INSERT INTO empresas VALUES (?)", pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            try
            {
                pDataOUT = Query((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                pStError = "";
                return 0;
            }
            catch (DbException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }
    }
}
