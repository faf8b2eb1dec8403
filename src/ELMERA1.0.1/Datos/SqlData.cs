/*
 * Runs stored procedures on SQL Server. The server connection string comes from the
 * ELMERA_CONEXION environment variable, and each call names the database to use. Reader hands the
 * still-open connection to the caller through the returned reader. The first Scalar overload opens
 * and closes its own connection. The transaction overload borrows the transaction's connection and
 * leaves it open, so the caller who began the transaction still owns it.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Datos
{
    public static class SqlData
    {
        // Variable de entorno con la cadena de conexion del servidor; la base la pone cada llamada.
        public const string strVariableConexion = "ELMERA_CONEXION";

        #region conexion

        /// <summary>
        /// The caller receives an already opened connection and must dispose it. InitialCatalog
        /// replaces any database named in the variable's string.
        /// </summary>
        public static SqlConnection funConexion(string strBase)
        {
            SqlConnectionStringBuilder csbCadena = new SqlConnectionStringBuilder(Environment.GetEnvironmentVariable(strVariableConexion));
            csbCadena.InitialCatalog = strBase;
            SqlConnection conConexion = new SqlConnection(csbCadena.ConnectionString);
            conConexion.Open();
            return conConexion;
        }

        private static SqlCommand funComando(SqlConnection conConexion, string strSP, SqlParameter[] parameters)
        {
            SqlCommand cmdComando = new SqlCommand(strSP, conConexion);
            cmdComando.CommandType = CommandType.StoredProcedure;
            // A SqlParameter can belong to only one command's collection at a time, so the same
            // parameter objects cannot be passed to two calls.
            cmdComando.Parameters.AddRange(parameters);
            return cmdComando;
        }

        #endregion

        #region ejecucion

        public static SqlDataReader Reader(string strBase, string strSP, params SqlParameter[] parameters)
        {
            SqlConnection conConexion = funConexion(strBase);
            try
            {
                // Because of CloseConnection, closing or disposing the returned reader also closes
                // the connection, so the caller must dispose the reader.
                return funComando(conConexion, strSP, parameters).ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // No reader exists yet to own the connection, so it is disposed here before the
                // original exception is rethrown.
                conConexion.Dispose();
                throw;
            }
        }

        public static object Scalar(string strBase, string strSP, params SqlParameter[] parameters)
        {
            using (SqlConnection conConexion = funConexion(strBase))
            {
                // ExecuteScalar returns the first column of the first row, or null when there are
                // no rows.
                return funComando(conConexion, strSP, parameters).ExecuteScalar();
            }
        }

        public static object Scalar(SqlTransaction tran, string strSP, params SqlParameter[] parameters)
        {
            SqlCommand cmdComando = funComando(tran.Connection, strSP, parameters);
            // SqlClient refuses to run a command on a connection with a pending local transaction
            // unless the command's Transaction is set.
            cmdComando.Transaction = tran;
            return cmdComando.ExecuteScalar();
        }

        #endregion
    }
}
