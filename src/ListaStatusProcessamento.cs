using System.Collections.Generic;

namespace BrateVel
{
    // Value: Indetificao
    public static class ListaStatusProcessamento
    {
        /// <summary>
        /// Shared by every request in the app domain; keys match case-sensitively.
        /// </summary>
        public static Dictionary<string, Indetificao> ListaProcessamento = new Dictionary<string, Indetificao>();
    }
}
