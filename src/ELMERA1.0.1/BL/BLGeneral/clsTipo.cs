/*
 * Maps rows of a general catalog of typed codes to objects and runs every read and write through
 * the single stored procedure in strSP on Constantes.BDD_GENERAL, choosing the operation by the
 * text sent as @varSentencia. Each selector fills a parameter array, opens a reader through
 * SqlData.Reader and turns rows into objects with funMake, which fills every field, or
 * funMakeTipo, which fills only code and description. funInsert and Update send the current
 * instance's properties, either on their own connection or inside a transaction the caller passes
 * in. funTraeValorTipo uses no database: it searches a list already loaded by one of the
 * selectors.
 */
using Datos;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;


namespace ComunLogica
{
    public class clsTipo
    {
        public const string strSP = "prc_gen_mantenimiento_tipo";

        #region  propiedades 

        public int TIP_ID { get; set; }
        public string TIP_TIPO { get; set; }
        public string TIP_CODIGO { get; set; }
        public string TIP_DESCRIPCION { get; set; }
        public int TIP_ORDEN { get; set; }
        /// <summary>
        /// Parent link; funMake stores 0 when the column is null, so 0 in a loaded object may mean
        /// either a stored 0 or no parent at all.
        /// </summary>
        public int TIP_ID_PADRE { get; set; }
        public int TIP_ES_PADRE { get; set; }
        public int TIP_ESTADO { get; set; }
        public string TIP_USUARIO_CREA { get; set; }
        /// <summary>
        /// When the column is null, funMake puts DateTime.Today here, so a loaded date may be the
        /// read day rather than a stored value; TIP_FECHA_MOD is handled the same way.
        /// </summary>
        public DateTime TIP_FECHA_CREA { get; set; }
        public string TIP_USUARIO_MOD { get; set; }
        public DateTime TIP_FECHA_MOD { get; set; }

        #endregion

        #region constructore

        public clsTipo()
        {
        }

        /// <summary>
        /// Sets only the id; strings stay null, numbers 0 and dates DateTime.MinValue, which is
        /// also what Update would send for those fields.
        /// </summary>
        public clsTipo(int TIP_ID)
        {
            this.TIP_ID = TIP_ID;
        }

        public clsTipo(int TIP_ID, string TIP_TIPO, string TIP_CODIGO, string TIP_DESCRIPCION, int TIP_ORDEN, int TIP_ID_PADRE, int TIP_ES_PADRE, int TIP_ESTADO, 
        string TIP_USUARIO_CREA, DateTime TIP_FECHA_CREA, string TIP_USUARIO_MOD, DateTime TIP_FECHA_MOD)
        {
            this.TIP_ID = TIP_ID;
            this.TIP_TIPO = TIP_TIPO;
            this.TIP_CODIGO = TIP_CODIGO;
            this.TIP_DESCRIPCION = TIP_DESCRIPCION;
            this.TIP_ORDEN = TIP_ORDEN;
            this.TIP_ID_PADRE = TIP_ID_PADRE;
            this.TIP_ES_PADRE = TIP_ES_PADRE;
            this.TIP_ESTADO = TIP_ESTADO;
            this.TIP_USUARIO_CREA = TIP_USUARIO_CREA;
            this.TIP_FECHA_CREA = TIP_FECHA_CREA;
            this.TIP_USUARIO_MOD = TIP_USUARIO_MOD;
            this.TIP_FECHA_MOD = TIP_FECHA_MOD;
        }

        #endregion

        /// <summary>
        /// Builds a full object from the current reader row. TIP_ID, TIP_TIPO and TIP_CODIGO are
        /// read without a DBNull check, and the two strings are trimmed; every other column falls
        /// back to "", 0 or DateTime.Today when null. Used by funSelectTodos, the two single-row
        /// lookups and both parent queries.
        /// </summary>
        private static clsTipo funMake(SqlDataReader sdrReader)
        {
            return new clsTipo()
            {
                TIP_ID = Convert.ToInt32(sdrReader["TIP_ID"]),
                TIP_TIPO = Convert.ToString(sdrReader["TIP_TIPO"]).Trim(),
                TIP_CODIGO = Convert.ToString(sdrReader["TIP_CODIGO"]).Trim(),
                TIP_DESCRIPCION = sdrReader["TIP_DESCRIPCION"] != DBNull.Value ? Convert.ToString(sdrReader["TIP_DESCRIPCION"]) : "",
                TIP_ORDEN = sdrReader["TIP_ORDEN"] != DBNull.Value ? Convert.ToInt32(sdrReader["TIP_ORDEN"]) : 0,
                TIP_ID_PADRE = sdrReader["TIP_ID_PADRE"] != DBNull.Value ? Convert.ToInt32(sdrReader["TIP_ID_PADRE"]) : 0,
                TIP_ES_PADRE = sdrReader["TIP_ES_PADRE"] != DBNull.Value ? Convert.ToInt32(sdrReader["TIP_ES_PADRE"]) : 0,
                TIP_ESTADO = sdrReader["TIP_ESTADO"] != DBNull.Value ? Convert.ToInt32(sdrReader["TIP_ESTADO"]) : 0,
                TIP_USUARIO_CREA = sdrReader["TIP_USUARIO_CREA"] != DBNull.Value ? Convert.ToString(sdrReader["TIP_USUARIO_CREA"]) : "",
                TIP_FECHA_CREA = sdrReader["TIP_FECHA_CREA"] != DBNull.Value ? Convert.ToDateTime(sdrReader["TIP_FECHA_CREA"]) : DateTime.Today,
                TIP_USUARIO_MOD = sdrReader["TIP_USUARIO_MOD"] != DBNull.Value ? Convert.ToString(sdrReader["TIP_USUARIO_MOD"]) : "",
                TIP_FECHA_MOD = sdrReader["TIP_FECHA_MOD"] != DBNull.Value ? Convert.ToDateTime(sdrReader["TIP_FECHA_MOD"]) : DateTime.Today
            };
        }
        /// <summary>
        /// Builds a partial object holding only TIP_CODIGO (trimmed) and TIP_DESCRIPCION ("" when
        /// null); the id and all other fields keep their defaults, so results from funSelectTipo,
        /// funSelectTipoCheck and funSelectTipoVal are unfit for Update.
        /// </summary>
        private static clsTipo funMakeTipo(SqlDataReader sdrReader)
        {
            return new clsTipo()
            {
                TIP_CODIGO = Convert.ToString(sdrReader["TIP_CODIGO"]).Trim(),
                TIP_DESCRIPCION = sdrReader["TIP_DESCRIPCION"] != DBNull.Value ? Convert.ToString(sdrReader["TIP_DESCRIPCION"]) : ""
            };
        }
        #region  seelctores

        /// <summary>
        /// Returns the code/description pairs for one catalog group; an empty list when no rows
        /// match.
        /// </summary>
        public static List<clsTipo> funSelectTipo(string strTipo)
        {
            List<clsTipo> ret = new List<clsTipo>();
            // The array is sized to the exact parameter count and filled by pre-incrementing i
            // from -1; adding a parameter without enlarging the array throws
            // IndexOutOfRangeException.
            SqlParameter[] parameters = new SqlParameter[2];

            int i = -1;

            i++; parameters[i] = new SqlParameter("@varSentencia", "SELECT_TIPO");
            i++; parameters[i] = new SqlParameter("@varTipo", strTipo);

            using (SqlDataReader sdrReader = SqlData.Reader(Constantes.BDD_GENERAL, strSP, parameters))
            {
                while (sdrReader.Read())
                {
                    clsTipo objTipo = funMakeTipo(sdrReader);
                    ret.Add(objTipo);
                }

            }
            return ret;
        }
        /// <summary>
        /// Same flow as funSelectTipo, only the sentence differs, so the procedure decides which
        /// rows come back; results are also partial objects.
        /// </summary>
        public static List<clsTipo> funSelectTipoCheck(string strTipo)
        {
            List<clsTipo> ret = new List<clsTipo>();
            SqlParameter[] parameters = new SqlParameter[2];

            int i = -1;

            i++; parameters[i] = new SqlParameter("@varSentencia", "SELECT_TIPO_CHECK");
            i++; parameters[i] = new SqlParameter("@varTipo", strTipo);

            using (SqlDataReader sdrReader = SqlData.Reader(Constantes.BDD_GENERAL, strSP, parameters))
            {
                while (sdrReader.Read())
                {
                    clsTipo objTipo = funMakeTipo(sdrReader);
                    ret.Add(objTipo);
                }

            }
            return ret;
        }
        /// <summary>
        /// Narrows the group query by a description as well; for example ("X", "Y") sends three
        /// parameters and still returns a list, possibly empty.
        /// </summary>
        public static List<clsTipo> funSelectTipoVal(string strTipo, string strDescripcion)
        {
            List<clsTipo> ret = new List<clsTipo>();
            SqlParameter[] parameters = new SqlParameter[3];

            int i = -1;

            i++; parameters[i] = new SqlParameter("@varSentencia", "SELECT_TIPO_VAL");
            i++; parameters[i] = new SqlParameter("@varTipo", strTipo);
            i++; parameters[i] = new SqlParameter("@varDescripcion", strDescripcion);

            using (SqlDataReader sdrReader = SqlData.Reader(Constantes.BDD_GENERAL, strSP, parameters))
            {
                while (sdrReader.Read())
                {
                    clsTipo objTipo = funMakeTipo(sdrReader);
                    ret.Add(objTipo);
                }
            }
            return ret;
        }
        /// <summary>
        /// Unlike the lighter selectors, each row is built with funMake, so the objects carry ids,
        /// audit fields and parent data.
        /// </summary>
        public static List<clsTipo> funSelectTodos(string strTipo)
        {
            List<clsTipo> ret = new List<clsTipo>();
            SqlParameter[] parameters = new SqlParameter[2];

            int i = -1;

            i++; parameters[i] = new SqlParameter("@varSentencia", "SELECT_TODOS");
            i++; parameters[i] = new SqlParameter("@varTipo", strTipo);

            using (SqlDataReader sdrReader = SqlData.Reader(Constantes.BDD_GENERAL, strSP, parameters))
            {
                while (sdrReader.Read())
                {
                    clsTipo objTipo = funMake(sdrReader);
                    ret.Add(objTipo);
                }
            }
            return ret;
        }
        public static clsTipo funSelectUnoByID(string strTipId)
        {
            clsTipo ret = null;
            SqlParameter[] parameters = new SqlParameter[2];
            int i = -1;

            i++; parameters[i] = new SqlParameter("@varSentencia", "SELECT_UNO");
            i++; parameters[i] = new SqlParameter("@intID", strTipId);

            using (SqlDataReader sdrReader = SqlData.Reader(Constantes.BDD_GENERAL, strSP, parameters))
            {
                // Reads at most one row; any further rows the procedure returns are ignored.
                if (sdrReader.Read())
                {
                    ret = funMake(sdrReader);
                }
            }
            return ret;
        }
        public static decimal funSelectImpuesto(int intProducto,string strTipo, DateTime datFecha)
        {
            decimal decValor = 0;
            SqlParameter[] parameters = new SqlParameter[4];
            int i = -1;

            i++; parameters[i] = new SqlParameter("@varSentencia", "SELECT_IMPUESTO");
            i++; parameters[i] = new SqlParameter("@varTipo", strTipo);
            i++; parameters[i] = new SqlParameter("@datFechaCrea", datFecha);
            i++; parameters[i] = new SqlParameter("@intOrden", intProducto);

            using (SqlDataReader sdrReader = SqlData.Reader(Constantes.BDD_GENERAL, strSP, parameters))
            {
                // Each row overwrites decValor, so with several rows the last IMP_VALOR read is
                // the one returned.
                while (sdrReader.Read())
                {
                    decValor = Convert.ToDecimal(sdrReader["IMP_VALOR"]);
                }
            }
            return decValor;
        }
        /// <summary>
        /// Returns the first matching row as a full object, or null when none.
        /// </summary>
        public static clsTipo funSelectUnoByCodigo(string strCodigo)
        {
            clsTipo ret = null;
            SqlParameter[] parameters = new SqlParameter[2];

            int i = -1;

            i++; parameters[i] = new SqlParameter("@varSentencia", "SELECT ID");
            i++; parameters[i] = new SqlParameter("@varCodigo", strCodigo);

            using (SqlDataReader sdrReader = SqlData.Reader(Constantes.BDD_GENERAL, strSP, parameters))
            {
                if (sdrReader.Read())
                {
                    ret = funMake(sdrReader);
                }
            }
            return ret;
        }
        /// <summary>
        /// Lists full objects under one parent id; an empty list when there are none.
        /// </summary>
        public static List<clsTipo> funSelectTodosByPadre(int intIdPadre)
        {
            List<clsTipo> ret = new List<clsTipo>();
            SqlParameter[] parameters = new SqlParameter[2];

            int i = -1;

            i++; parameters[i] = new SqlParameter("@varSentencia", "SELECT PADRE");
            i++; parameters[i] = new SqlParameter("@intIDPADRE", intIdPadre);

            using (SqlDataReader sdrReader = SqlData.Reader(Constantes.BDD_GENERAL, strSP, parameters))
            {
                while (sdrReader.Read())
                {
                    clsTipo objTipo = funMake(sdrReader);
                    ret.Add(objTipo);
                }
            }
            return ret;
        }
        /// <summary>
        /// Same as funSelectTodosByPadre except for the sentence text, so only the procedure tells
        /// the two result sets apart.
        /// </summary>
        public static List<clsTipo> funSelectTodosByPadreC(int intIdPadre)
        {
            List<clsTipo> ret = new List<clsTipo>();
            SqlParameter[] parameters = new SqlParameter[2];

            int i = -1;

            i++; parameters[i] = new SqlParameter("@varSentencia", "SELECT PADRE C");
            i++; parameters[i] = new SqlParameter("@intIDPADRE", intIdPadre);

            using (SqlDataReader sdrReader = SqlData.Reader(Constantes.BDD_GENERAL, strSP, parameters))
            {
                while (sdrReader.Read())
                {
                    clsTipo objTipo = funMake(sdrReader);
                    ret.Add(objTipo);
                }
            }
            return ret;
        }
        /// <summary>
        /// Scans the whole list and keeps the TIP_CODIGO of the last item whose description equals
        /// sParametro exactly (case-sensitive); returns null when nothing matches. Items built by
        /// funMake or funMakeTipo never have a null description, since null becomes "".
        /// </summary>
        public static object funTraeValorTipo(string sParametro, List<clsTipo> objLstParTipo)
        {
            object oParametro = null;
            objLstParTipo.ForEach(item =>
            {
                if (item.TIP_DESCRIPCION.Equals(sParametro))
                {
                    oParametro = item.TIP_CODIGO;
                }
            });

            return oParametro;
        }
        #endregion

        #region metodos

        /// <summary>
        /// Sends this instance's fields, but not the id, dates or modifying user, and returns the
        /// procedure's scalar result as an int.
        /// </summary>
        public int funInsert(SqlTransaction tran)
        {
            int ret = 0;
            SqlParameter[] parameters = new SqlParameter[9];
            int i = -1;

            i++; parameters[i] = new SqlParameter("@varSentencia", "INSERT");
            i++; parameters[i] = new SqlParameter("@varTipo", TIP_TIPO);
            i++; parameters[i] = new SqlParameter("@varCodigo", TIP_CODIGO);
            i++; parameters[i] = new SqlParameter("@varDescripcion", TIP_DESCRIPCION);
            i++; parameters[i] = new SqlParameter("@intIDPADRE", TIP_ID_PADRE);
            i++; parameters[i] = new SqlParameter("@intEsPadre", TIP_ES_PADRE);
            i++; parameters[i] = new SqlParameter("@intOrden", TIP_ORDEN);
            i++; parameters[i] = new SqlParameter("@intEstado", TIP_ESTADO);
            i++; parameters[i] = new SqlParameter("@varUsuarioCrea", TIP_USUARIO_CREA);

            // Without a transaction the call opens its own connection on BDD_GENERAL; with one it
            // runs inside the caller's transaction, so commit and rollback stay with the caller.
            if (tran == null)
                ret = Convert.ToInt32(SqlData.Scalar(Constantes.BDD_GENERAL, strSP, parameters));
            else
                ret = Convert.ToInt32(SqlData.Scalar(tran, strSP, parameters));

            return ret;
        }

        public void Update(SqlTransaction tran)
        {
            SqlParameter[] parameters = new SqlParameter[10];
            int i = -1;
            // A positive id selects "UPDATE"; an id of 0 or less selects "UPDATE_TIPO", and @intID
            // is sent in both cases.
            if (TIP_ID > 0)
            {
                i++; parameters[i] = new SqlParameter("@varSentencia", "UPDATE");
            }
            else {
                i++; parameters[i] = new SqlParameter("@varSentencia", "UPDATE_TIPO");
            }
            i++; parameters[i] = new SqlParameter("@intID", TIP_ID);
            i++; parameters[i] = new SqlParameter("@varTipo", TIP_TIPO);
            i++; parameters[i] = new SqlParameter("@varCodigo", TIP_CODIGO);
            i++; parameters[i] = new SqlParameter("@varDescripcion", TIP_DESCRIPCION);
            i++; parameters[i] = new SqlParameter("@intIDPADRE", TIP_ID_PADRE);
            i++; parameters[i] = new SqlParameter("@intEsPadre", TIP_ES_PADRE);
            i++; parameters[i] = new SqlParameter("@intOrden", TIP_ORDEN);
            i++; parameters[i] = new SqlParameter("@intEstado", TIP_ESTADO);
            i++; parameters[i] = new SqlParameter("@varUsuarioCrea", TIP_USUARIO_CREA);
            // The scalar result is converted but not kept, so callers get no count or id back from
            // Update.
            if (tran == null)
                Convert.ToInt32(SqlData.Scalar(Constantes.BDD_GENERAL, strSP, parameters));
            else
                Convert.ToInt32(SqlData.Scalar(tran, strSP, parameters));
        }
        #endregion
    }
}
