/*
 * Plain carrier of several string values, a DataTable and a return text. It has no logic, so
 * callers fill and read each property directly.
 */
using System.Data;
using System.Web;
using System.Xml.Serialization;

namespace BrateVel
{
    public class Dados
    {
        public string Nome { get; set; }
        public string Codigo { get; set; }
        public string Codigo2 { get; set; }
        public string Codigo3 { get; set; }
        public string CodFilial { get; set; }
        public string Matricula { get; set; }
        public DataTable Tabela { get; set; }
        public string Retorno { get; set; }
    }
}
