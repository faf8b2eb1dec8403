/*
 * Tests clsCajaComun's register and opening queries. Each test writes a register and its openings
 * straight into MariaDB through MySqlConnector, then asks the library, which goes through
 * SqlClient. xUnit builds a new instance for every test, so each test has its own random host. The
 * register found for employer 7 and that host is therefore the one the test just wrote.
 */
using System;
using ComunLogica;
using Datos;
using MySqlConnector;
using Xunit;

namespace BL.Tests
{
    public class clsCajaComunTests
    {
        // Registers and openings are written straight into MariaDB: no call of the library creates them.
        private readonly string strHost = "H" + Guid.NewGuid().ToString("N").Substring(0, 12);
        private const int intEmpId = 7;

        /// <summary>
        /// Opens a connection for one SQL batch and returns the first column of the first row of
        /// its first result set. In "INSERT …; SELECT LAST_INSERT_ID()" the INSERT yields no result
        /// set, so the new id comes back. When TDS_MARIADB is unset, it connects as root over the
        /// local Unix socket.
        /// </summary>
        public static object funEjecutarMariaDB(string strBase, string strSql)
        {
            MySqlConnectionStringBuilder csbCadena = new MySqlConnectionStringBuilder(
                Environment.GetEnvironmentVariable("TDS_MARIADB") ?? "Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root");
            csbCadena.Database = strBase;
            using (MySqlConnection conConexion = new MySqlConnection(csbCadena.ConnectionString))
            {
                conConexion.Open();
                return new MySqlCommand(strSql, conConexion).ExecuteScalar();
            }
        }

        /// <summary>
        /// Inserts one register for this test's host, then one opening per state given, in the
        /// given order. It returns the id of the last opening, or 0 when no state is given. For
        /// example, (0, 1) writes a closed opening, then an open one, and returns the open one's
        /// id.
        /// </summary>
        private long funNuevaCaja(params int[] intEstadosApertura)
        {
            object objCajId = funEjecutarMariaDB(Constantes.BDD_PUNTO_VENTA,
                $"INSERT INTO ptv_caja (EMP_ID, CAJ_NOMBRE, CAJ_HOST) VALUES ({intEmpId}, 'CAJA {strHost}', '{strHost}'); SELECT LAST_INSERT_ID()");
            // Starts at 0 so that a call with no states returns 0.
            object objApeId = 0;
            foreach (int intEstado in intEstadosApertura)
                objApeId = funEjecutarMariaDB(Constantes.BDD_PUNTO_VENTA,
                    $"INSERT INTO ptv_apertura (CAJ_ID, APE_ESTADO, APE_FECHA) VALUES ({objCajId}, {intEstado}, NOW()); SELECT LAST_INSERT_ID()");
            return Convert.ToInt64(objApeId);
        }

        [Fact]
        public void J7_CajaDelHost()
        {
            funNuevaCaja();

            Assert.Equal("CAJA " + strHost, clsCajaComun.funSelectCajaNombre(intEmpId, strHost));
            Assert.True(clsCajaComun.funSelectCajaId(intEmpId, strHost) > 0);
            // A host with no register must give 0, not an exception.
            Assert.Equal(0, clsCajaComun.funSelectCajaId(intEmpId, "HOST DESCONOCIDO"));
        }

        [Fact]
        public void J8_CajaAbiertaDaEstadoAperturaYCierre()
        {
            long lngApeId = funNuevaCaja(0, 1);

            // With a closed opening followed by an open one, the library must report state 1 and
            // the second opening's id, and must allow closing.
            Assert.Equal(1, clsCajaComun.funSelectEstadoApertura(intEmpId, strHost));
            Assert.Equal(lngApeId, clsCajaComun.funSelectApertura(intEmpId, strHost));
            Assert.True(clsCajaComun.funHabilitarCierre(intEmpId, strHost));
        }

        [Fact]
        public void CajaCerrada_EstadoCeroSinAperturaNiCierre()
        {
            funNuevaCaja(0);

            // A register whose only opening has state 0 must give state 0, opening 0, and no
            // closing.
            Assert.Equal(0, clsCajaComun.funSelectEstadoApertura(intEmpId, strHost));
            Assert.Equal(0, clsCajaComun.funSelectApertura(intEmpId, strHost));
            Assert.False(clsCajaComun.funHabilitarCierre(intEmpId, strHost));
        }

        [Fact]
        public void J9_MovimientoDeCajaDevuelveElNuevoId()
        {
            long lngApeId = funNuevaCaja(1);

            int intId = clsCajaComun.funInsertMovimiento(intEmpId, "cajero", 25.50m, "CAMBIO", (int)lngApeId, "INGRESO", "FONDO");

            // CONCAT_WS joins the stored columns with spaces. The expected text requires the
            // amount to come back with two decimals.
            Assert.Equal($"{lngApeId} 25.50 INGRESO FONDO cajero", funEjecutarMariaDB(Constantes.BDD_PUNTO_VENTA,
                $"SELECT CONCAT_WS(' ', APE_ID, CMV_MONTO, TIP_MOVIMIENTO, TIP_MOTIVO, CMV_USUARIO_CREA) FROM ptv_movimiento_caja WHERE CMV_ID = {intId}"));
        }
    }
}
