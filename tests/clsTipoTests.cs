/*
 * Tests clsTipo against the database: listing, full reads, tax lookup, insert, update,
 * transactions and duplicate errors. xUnit creates a new instance for each test, so each test gets
 * its own random type name and never sees another test's rows. Rows are made through funNuevo,
 * which inserts and keeps the returned id. J3 writes tax rows straight to MariaDB with the helper
 * from clsCajaComunTests.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using ComunLogica;
using Datos;
using Xunit;

namespace BL.Tests
{
    public class clsTipoTests
    {
        // Each test writes a type of its own, so that no test depends on another's rows.
        private readonly string strTipo = "T" + Guid.NewGuid().ToString("N").Substring(0, 12);

        /// <summary>
        /// By default the row is active (state 1) with parent 0. TIP_ID is set from funInsert's
        /// result so later reads by id find the row.
        /// </summary>
        private clsTipo funNuevo(string strCodigo, string strDescripcion, int intOrden, int intEstado = 1, int intIdPadre = 0)
        {
            clsTipo objTipo = new clsTipo { TIP_TIPO = strTipo, TIP_CODIGO = strCodigo, TIP_DESCRIPCION = strDescripcion,
                TIP_ORDEN = intOrden, TIP_ESTADO = intEstado, TIP_ID_PADRE = intIdPadre, TIP_USUARIO_CREA = "prueba" };
            objTipo.TIP_ID = objTipo.funInsert(null);
            return objTipo;
        }

        [Fact]
        public void J1_ListaCodigosYDescripcionesDelTipo()
        {
            funNuevo("B", "SEGUNDO", 2);
            funNuevo("A", "PRIMERO", 1);
            funNuevo("X", "INACTIVO", 3, intEstado: 0);

            // A is listed before B although B was inserted first. The inactive X is left out here,
            // but funSelectTipoCheck lists it, and funSelectTipoVal finds a row by its
            // description.
            Assert.Equal(new[] { "A:PRIMERO", "B:SEGUNDO" }, clsTipo.funSelectTipo(strTipo).Select(t => t.TIP_CODIGO + ":" + t.TIP_DESCRIPCION));
            Assert.Equal(new[] { "A", "B", "X" }, clsTipo.funSelectTipoCheck(strTipo).Select(t => t.TIP_CODIGO));
            Assert.Equal("B", Assert.Single(clsTipo.funSelectTipoVal(strTipo, "SEGUNDO")).TIP_CODIGO);
        }

        [Fact]
        public void J2_LeeRegistrosCompletos()
        {
            // Codes carry the type name because funSelectUnoByCodigo takes only a code, so the
            // code alone has to point to this test's row.
            clsTipo objPadre = funNuevo(strTipo + "P", "PADRE", 1);
            clsTipo objHijo = funNuevo(strTipo + "H", "HIJO", 2, intIdPadre: objPadre.TIP_ID);
            funNuevo(strTipo + "I", "HIJO INACTIVO", 3, intEstado: 0, intIdPadre: objPadre.TIP_ID);

            // All three rows count, the inactive child included.
            Assert.Equal(3, clsTipo.funSelectTodos(strTipo).Count);
            clsTipo objLeido = clsTipo.funSelectUnoByID(objHijo.TIP_ID.ToString());
            Assert.Equal((strTipo, "HIJO", objPadre.TIP_ID, 1, "prueba"),
                (objLeido.TIP_TIPO, objLeido.TIP_DESCRIPCION, objLeido.TIP_ID_PADRE, objLeido.TIP_ESTADO, objLeido.TIP_USUARIO_CREA));
            Assert.Equal(objHijo.TIP_ID, clsTipo.funSelectUnoByCodigo(strTipo + "H").TIP_ID);
            // funSelectTodosByPadre must return only the active child, while
            // funSelectTodosByPadreC must return both children.
            Assert.Equal(objHijo.TIP_ID, Assert.Single(clsTipo.funSelectTodosByPadre(objPadre.TIP_ID)).TIP_ID);
            Assert.Equal(2, clsTipo.funSelectTodosByPadreC(objPadre.TIP_ID).Count);
            // An id with no row gives null, not an exception.
            Assert.Null(clsTipo.funSelectUnoByID("0"));
        }

        [Fact]
        public void J3_ImpuestoCambiaElDiaQueEmpiezaLaNuevaTarifa()
        {
            // Next's upper bound is exclusive, so the product id runs from 1 to int.MaxValue − 1.
            // The random id keeps rows from earlier runs out of the lookup.
            int intProducto = new Random().Next(1, int.MaxValue);
            // VALUES without a column list depends on gen_impuesto having exactly these four
            // columns in this order.
            clsCajaComunTests.funEjecutarMariaDB(Constantes.BDD_GENERAL,
                $"INSERT INTO gen_impuesto VALUES ({intProducto}, 'IVA', '2020-01-01', 12), ({intProducto}, 'IVA', '2024-06-01', 15.5)");

            // One minute before the second rate's start day gives the first rate, 12. Midnight of
            // that day gives 15.5. A date before the first rate gives 0.
            Assert.Equal(12m, clsTipo.funSelectImpuesto(intProducto, "IVA", new DateTime(2024, 5, 31, 23, 59, 0)));
            Assert.Equal(15.5m, clsTipo.funSelectImpuesto(intProducto, "IVA", new DateTime(2024, 6, 1)));
            Assert.Equal(0m, clsTipo.funSelectImpuesto(intProducto, "IVA", new DateTime(2019, 1, 1)));
        }

        [Fact]
        public void J4_TraeValorTipo_DaElCodigoDeLaDescripcionONull()
        {
            List<clsTipo> lstTipos = new List<clsTipo>
            {
                new clsTipo { TIP_CODIGO = "EF", TIP_DESCRIPCION = "EFECTIVO" },
                new clsTipo { TIP_CODIGO = "TC", TIP_DESCRIPCION = "TARJETA" }
            };

            // Works on the in-memory list only: the description maps to its code, and an unknown
            // description gives null.
            Assert.Equal("TC", clsTipo.funTraeValorTipo("TARJETA", lstTipos));
            Assert.Null(clsTipo.funTraeValorTipo("CHEQUE", lstTipos));
        }

        [Fact]
        public void J5_InsertDevuelveElNuevoId()
        {
            clsTipo objTipo = funNuevo("C1", "CREADO", 1);

            Assert.True(objTipo.TIP_ID > 0);
            Assert.Equal("CREADO", clsTipo.funSelectUnoByID(objTipo.TIP_ID.ToString()).TIP_DESCRIPCION);
        }

        [Fact]
        public void J6_UpdatePorIdYPorTipoYCodigo()
        {
            clsTipo objTipo = funNuevo("C1", "ANTES", 1);
            objTipo.TIP_DESCRIPCION = "POR ID";
            objTipo.TIP_USUARIO_CREA = "editor";
            // The asserts require Update to store TIP_USUARIO_CREA as the modifying user, read
            // back as TIP_USUARIO_MOD.
            objTipo.Update(null);
            clsTipo objLeido = clsTipo.funSelectUnoByID(objTipo.TIP_ID.ToString());
            Assert.Equal(("POR ID", "editor"), (objLeido.TIP_DESCRIPCION, objLeido.TIP_USUARIO_MOD));

            // This object has no TIP_ID set. The next assert requires Update to find the row by
            // type and code instead.
            new clsTipo { TIP_TIPO = strTipo, TIP_CODIGO = "C1", TIP_DESCRIPCION = "POR CODIGO", TIP_ESTADO = 1 }.Update(null);
            Assert.Equal("POR CODIGO", clsTipo.funSelectUnoByID(objTipo.TIP_ID.ToString()).TIP_DESCRIPCION);
        }

        [Fact]
        public void InsertYUpdateEnTransaccion_RollbackNoDejaNadaYCommitQueda()
        {
            clsTipo objTipo = funNuevo("C1", "ORIGINAL", 1);
            // The first pass rolls back and the second commits. The inserted codes come from
            // bool.ToString, giving "NFalse" and "NTrue".
            foreach (bool blnConfirmar in new[] { false, true })
            {
                // BeginTransaction needs an open connection, which funConexion returns.
                using (SqlConnection conConexion = SqlData.funConexion(Constantes.BDD_GENERAL))
                using (SqlTransaction tran = conConexion.BeginTransaction())
                {
                    new clsTipo { TIP_TIPO = strTipo, TIP_CODIGO = "N" + blnConfirmar, TIP_DESCRIPCION = "NUEVO", TIP_ORDEN = 2 }.funInsert(tran);
                    objTipo.TIP_DESCRIPCION = "CAMBIO " + blnConfirmar;
                    objTipo.Update(tran);
                    if (blnConfirmar) tran.Commit(); else tran.Rollback();
                }
            }

            // Only C1 and the committed NTrue remain, and the description shows the committed
            // change, not the rolled-back one.
            Assert.Equal(new[] { "C1", "NTrue" }, clsTipo.funSelectTipoCheck(strTipo).Select(t => t.TIP_CODIGO));
            Assert.Equal("CAMBIO True", clsTipo.funSelectUnoByID(objTipo.TIP_ID.ToString()).TIP_DESCRIPCION);
        }

        [Fact]
        public void InsertDeTipoYCodigoRepetidos_LlegaComoSqlException()
        {
            funNuevo("C1", "PRIMERO", 1);

            // Inserting the same type and code a second time must reach the caller as
            // SqlException.
            Assert.Throws<SqlException>(() => funNuevo("C1", "REPETIDO", 2));
        }
    }
}
