/*
 * Keeps one shared, process-wide map from string keys to Identificacao values.
 */
using System.Collections.Generic;

namespace BrateVel
{
    public static class ListaStatusProcessamento
    {
        public static Dictionary<string, Identificacao> ListaProcessamento = new Dictionary<string, Identificacao>();
    }
}
