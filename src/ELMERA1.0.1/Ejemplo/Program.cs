/*
 * Runs the library end to end. It inserts rows, reads them back by type, by code and by id, then
 * updates one and reads it again.
 */
using System;
using ComunLogica;

namespace Ejemplo
{
    // Adds two codes to the type EJEMPLO (new codes each run), lists the type, finds one by code and changes it.
    public static class Program
    {
        public static void Main()
        {
            const string strTipo = "EJEMPLO";
            // The suffix is 17 digits, from the year down to milliseconds, so codes from separate
            // runs do not repeat.
            string strSufijo = DateTime.Now.ToString("yyyyMMddHHmmssfff");

            foreach (string strCodigo in new[] { "A" + strSufijo, "B" + strSufijo })
            {
                clsTipo objNuevo = new clsTipo { TIP_TIPO = strTipo, TIP_CODIGO = strCodigo, TIP_DESCRIPCION = "Codigo " + strCodigo,
                    TIP_ORDEN = 1, TIP_ESTADO = 1, TIP_USUARIO_CREA = Environment.UserName };
                // funInsert's return value is printed as the new TIP_ID.
                Console.WriteLine("INSERT {0} -> TIP_ID {1}", strCodigo, objNuevo.funInsert(null));
            }

            Console.WriteLine("SELECT_TIPO {0}:", strTipo);
            foreach (clsTipo objTipo in clsTipo.funSelectTipo(strTipo))
                Console.WriteLine("  {0} {1}", objTipo.TIP_CODIGO, objTipo.TIP_DESCRIPCION);

            clsTipo objUno = clsTipo.funSelectUnoByCodigo("B" + strSufijo);
            Console.WriteLine("SELECT ID B{0} -> TIP_ID {1}, {2}", strSufijo, objUno.TIP_ID, objUno.TIP_DESCRIPCION);

            objUno.TIP_DESCRIPCION = "Cambiado " + objUno.TIP_CODIGO;
            objUno.Update(null);
            // The row is read again by id, so the printed description, modifier and modification
            // date are the stored ones.
            objUno = clsTipo.funSelectUnoByID(objUno.TIP_ID.ToString());
            Console.WriteLine("UPDATE -> {0}, modificado por {1} el {2}", objUno.TIP_DESCRIPCION, objUno.TIP_USUARIO_MOD, objUno.TIP_FECHA_MOD);
        }
    }
}
