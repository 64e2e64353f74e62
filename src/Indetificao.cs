using System.Web;
using System.Xml.Serialization;

namespace BrateVel
{
    public class Indetificao
    {
        public string ID { get; set; }
        public string Status { get; set; }
    }
}
