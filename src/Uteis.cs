/*
 * Appends timestamped lines to a daily log file under the shared `path` prefix; each call rebuilds
 * the file name from the current date and the static branch and registration values. `LimpaLog`
 * deletes a separate fixed-name file. Both methods swallow any exception, so callers are not
 * interrupted by I/O errors.
 */
using System;

namespace BrateVel
{
    public static class Uteis
    {
        /// <summary>
        /// Concatenated directly before the file name, so it needs a trailing directory separator.
        /// </summary>
        public static string path { get; set; }
        public static string codfilial { get; set; }
        public static string matricula { get; set; }

        public static object Ex { get; private set; }

        public static void Log(string metodo, string texto)
        {
            try
            {
                System.Globalization.CultureInfo cultura = new System.Globalization.CultureInfo("pt-BR");
                string eDataHora = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", cultura) + " #> ";

                string arq = "";
                string eData = System.DateTime.Now.ToString("dd-MM-yyyy", cultura);
                
                // Both values must be non-empty; for example, codfilial "3" and matricula "77"
                // give LOG_<dd-MM-yyyy>_Filial-3_Matricula-77.log.
                if ((!string.IsNullOrEmpty(codfilial)) && (!string.IsNullOrEmpty(matricula)))
                {
                    arq = string.Format("LOG_{0}_Filial-{1}_Matricula-{2}.log", eData, codfilial, matricula);
                    arq = path + arq;
                }
                else
                {
                    arq = path + string.Format("LOG_{0}_GERAL.log", eData);
                }
                if (System.IO.File.Exists(arq))
                    System.IO.File.AppendAllText(arq, eDataHora + metodo + " - " + texto + Environment.NewLine);
                else
                {
                    // A new file's first line uses " | " as its separator, while appended lines
                    // use " - ".
                    System.IO.StreamWriter sw = System.IO.File.CreateText(arq);
                    sw.WriteLine(eDataHora + metodo + " | " + texto);
                    sw.Close();
                }

            }
            catch (Exception) { }
        }
        public static void LimpaLog()
        {
            try
            {
                // Deletes only logGeral.log, not the dated files that Log writes.
                string arq = path + "logGeral.log";
                if (System.IO.File.Exists(arq))
                    System.IO.File.Delete(arq);

            }
            catch (Exception) { }
        }
    }
}
