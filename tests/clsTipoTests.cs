using System.Collections.Generic;
using ComunLogica;
using Xunit;

namespace BL.Tests
{
    public class clsTipoTests
    {
        [Fact]
        public void J4_TraeValorTipo_DaElCodigoDeLaDescripcionONull()
        {
            List<clsTipo> lstTipos = new List<clsTipo>
            {
                new clsTipo { TIP_CODIGO = "EF", TIP_DESCRIPCION = "EFECTIVO" },
                new clsTipo { TIP_CODIGO = "TC", TIP_DESCRIPCION = "TARJETA" }
            };

            Assert.Equal("TC", clsTipo.funTraeValorTipo("TARJETA", lstTipos));
            Assert.Null(clsTipo.funTraeValorTipo("CHEQUE", lstTipos));
        }
    }
}
