/*
 * Plain holder for an ID string and a Status string.
 */
using System.Web;
using System.Xml.Serialization;

namespace BrateVel
{
    public class Identificacao
    {
        public string ID { get; set; }
        public string Status { get; set; }
    }
}
