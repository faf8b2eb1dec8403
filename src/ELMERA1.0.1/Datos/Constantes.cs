/*
 * Holds the two database names that calls pass to SqlData and to the test helpers as the database
 * to use.
 */
namespace Datos
{
    public static class Constantes
    {
        public const string BDD_GENERAL = "elmera_general";
        public const string BDD_PUNTO_VENTA = "elmera_punto_venta";
    }
}
