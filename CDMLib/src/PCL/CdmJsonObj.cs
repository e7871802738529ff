using System.Collections.Generic;
using Manatee.Json;

namespace CDMLib.PCL
{
    /// <summary>
    /// A JSON object of a CDM payload; GetFromString gives a deep copy of one written with ToString.
    /// </summary>
    public class CdmJsonObj : JsonObject
    {
        public CdmJsonObj()
        {
        }

        public CdmJsonObj(IDictionary<string, JsonValue> collection) : base(collection)
        {
        }

        public static CdmJsonObj GetFromString(string json)
        {
            return new CdmJsonObj(JsonValue.Parse(json).Object);
        }
    }
}
