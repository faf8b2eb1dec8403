/*
 * Reads the state of a point-of-sale cash register, identified by a company id and the host name
 * it runs on, through the register stored procedure in strSP on BDD_PUNTO_VENTA. Each lookup is a
 * single SqlData.Scalar call that differs only in its @varSentencia text, and it returns that
 * scalar as a string, an int or a bool. funInsertMovimiento instead writes a cash movement through
 * a separate movement procedure and returns its scalar result as an int. The class keeps no state
 * besides the procedure name.
 */
using System;
using System.Web;
using System.Data.SqlClient;

namespace ComunLogica
{
    public class clsCajaComun
    {
        /// <summary>
        /// Shared by every lookup below; funInsertMovimiento names its own procedure inline
        /// instead.
        /// </summary>
        private static string strSP = "prc_ptv_mantenimiento_cajas";
        /// <summary>
        /// Returns the register name found for this company and host as the scalar's string form.
        /// </summary>
        public static string funSelectCajaNombre(int intEmpId, string strHost)
        {
            string strCajNombre = string.Empty;
            strCajNombre = Datos.SqlData.Scalar(Datos.Constantes.BDD_PUNTO_VENTA, strSP,
                                                new SqlParameter("@varSentencia", "SELECT CAJA"),
                                                new SqlParameter("@varCajHost", strHost),
                                                new SqlParameter("@intEmpId", intEmpId)
                                                ).ToString();

            return strCajNombre;
        }
        /// <summary>
        /// Returns the opening status for the register as an int; what each number means is decided
        /// by the procedure.
        /// </summary>
        public static int funSelectEstadoApertura(int intEmpId, string strHost)
        {
            int intEstado = Convert.ToInt32(Datos.SqlData.Scalar(Datos.Constantes.BDD_PUNTO_VENTA, strSP,
                                                new SqlParameter("@varSentencia", "SELECT APERTURA"),
                                                new SqlParameter("@varCajHost", strHost),
                                                new SqlParameter("@intEmpId", intEmpId)
                                                ));

            return intEstado;
        }
        /// <summary>
        /// Returns the opening id for the register; this is the value funInsertMovimiento expects
        /// as APE_ID.
        /// </summary>
        public static int funSelectApertura(int intEmpId, string strHost)
        {
            int intAperturaId = Convert.ToInt32(Datos.SqlData.Scalar(Datos.Constantes.BDD_PUNTO_VENTA, strSP,
                                                new SqlParameter("@varSentencia", "SELECT_APERTURA_ID"),
                                                new SqlParameter("@varCajHost", strHost),
                                                new SqlParameter("@intEmpId", intEmpId)
                                                ));

            return intAperturaId;
        }
        /// <summary>
        /// Returns the register's id for this company and host.
        /// </summary>
        public static int funSelectCajaId(int intEmpId, string strHost)
        {
            int intCajaId = Convert.ToInt32(Datos.SqlData.Scalar(Datos.Constantes.BDD_PUNTO_VENTA, strSP,
                                                new SqlParameter("@varSentencia", "SELECT CAJA ID"),
                                                new SqlParameter("@varCajHost", strHost),
                                                new SqlParameter("@intEmpId", intEmpId)
                                                ));

            return intCajaId;
        }
        /// <summary>
        /// Turns the scalar into a flag: any nonzero value, for example 3, gives true, and 0 gives
        /// false.
        /// </summary>
        public static bool funHabilitarCierre(int intEmpId, string strCajaHost)
        {
            int intValor = Convert.ToInt32(Datos.SqlData.Scalar(Datos.Constantes.BDD_PUNTO_VENTA, strSP,
                                                new SqlParameter("@varSentencia", "SELECT CIERRE"),
                                                new SqlParameter("@varCajHost", strCajaHost),
                                                new SqlParameter("@intEmpId", intEmpId)
                                                ));

            if (intValor != 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Writes one movement tied to an opening id; the parameters are sent in a different order
        /// from the method signature, so they are matched by name.
        /// </summary>
        public static int funInsertMovimiento(int EMP_ID
            , string USUARIO_CREA
            , decimal CMV_MONTO
            , string DESCRIPCION
            , int APE_ID
            , string TIP_MOVIMIENTO
            , string TIP_MOTIVO)
        {
            int intID = 0;

            intID = Convert.ToInt32(Datos.SqlData.Scalar(Datos.Constantes.BDD_PUNTO_VENTA, "prc_ptv_mantenimiento_movimiento_cajas",
                                                new SqlParameter("@varSentencia", "INSERTAR MOV"),
                                                new SqlParameter("@intEmpId", EMP_ID),
                                                new SqlParameter("@varUsuario", USUARIO_CREA),
                                                new SqlParameter("@decMonto", CMV_MONTO),
                                                new SqlParameter("@varTipoMovimiento", TIP_MOVIMIENTO),
                                                new SqlParameter("@varTipoMotivo", TIP_MOTIVO),
                                                new SqlParameter("@varDescripcion", DESCRIPCION),
                                                new SqlParameter("@intAperturaId", APE_ID)
                                                ));

            return intID;
        }
    }
}
