/*
 * Plain model for the JSON and BSON samples, made only of auto-properties that Newtonsoft.Json
 * reads and writes by default; the subclass adds one string.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RenleRa.Json.Examples
{
    public class JNSimpleObjectModel
    {
        public int IntValue { get; set; }
        public float FloatValue { get; set; }
        public string StringValue { get; set; }
        public List<int> IntList { get; set; }
        public JNObjectType ObjectType { get; set; }
    }

    public class JNSubClassModel : JNSimpleObjectModel
    {
        public string SubClassStringValue { get; set; }
    }
}
