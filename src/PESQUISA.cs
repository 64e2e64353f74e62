/*
 * Values of one input row, filled by CarregarPesquisa from NUMPESQUISA, CODAUXILIAR, CODCONCOR,
 * PUNIT and PUNITATAC.
 */
namespace BrateVel
{
	public class PESQUISA
	{
        public decimal numPesquisa { get; set; }
        public decimal codAuxiliar { get; set; }
        public decimal codConcor { get; set; }
        public decimal punit { get; set; }
        public decimal punitAtac { get; set; }

    }
}
