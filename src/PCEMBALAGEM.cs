/*
 * Product fields that ConsultarEmbalagem reads for one CODAUXILIAR.
 */
namespace BrateVel
{
	public class PCEMBALAGEM
    {
        public string descricao { get; set; }
        public decimal codProd { get; set; }
        public string unidade { get; set; }

    }
}
