/*
 * Two samples send the same model through Newtonsoft.Json and back. One writes JSON text; the
 * other writes binary BSON through memory streams. Each logs a value from its result to the Unity
 * console.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using System.IO;

namespace RenleRa.Json.Examples
{
    public class JNSimpleObjectSample
    {
        public void Sample()
        {
            //Create and Serialize Simple Object
            var obj = new JNSimpleObjectModel { IntValue = 5, FloatValue = 4.98f, StringValue = "Simple Object", IntList = new List<int> { 4, 7, 25, 34 }, ObjectType = JNObjectType.BaseClass };
            // Default settings write every public property; the list becomes a JSON array.
            var json = JsonConvert.SerializeObject(obj);

            //Deserialize JNSimpleObject from Json
            var jsonDeserializedSimpleObject = JsonConvert.DeserializeObject<JNSimpleObjectModel>(json);
            // Logs 4 when the four-element list survives the round trip.
            Debug.Log(jsonDeserializedSimpleObject.IntList.Count);
        }
    }

    public class JNBsonSample
    {
        public void Sample()
        {
            //Create and Serialize Simple Object
            var obj = new JNSimpleObjectModel { IntValue = 5, FloatValue = 4.98f, StringValue = "Simple Object", IntList = new List<int> { 4, 7, 25, 34 }, ObjectType = JNObjectType.BaseClass };
            // Starts empty so the variable is definitely assigned; the bytes are taken from the
            // stream below.
            byte[] bsonBytes = new byte[0];
            using (MemoryStream ms = new MemoryStream())
            {
                using (BsonWriter writer = new BsonWriter(ms))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(writer, obj);
                }
                // Taken after the writer's using block has ended, so the full BSON document has
                // been written before the bytes are copied out.
                bsonBytes = ms.ToArray();
                // Base64 turns the binary bytes into printable text for the log.
                var base64 = Convert.ToBase64String(bsonBytes);
                Debug.Log(base64);
            }

            //Deserialize JNSimpleObject from Bson
            JNSimpleObjectModel bsonDeserializedSimpleObject;
            // A new stream over the same bytes starts at position 0, so reading begins at the
            // start of the document.
            using (MemoryStream ms = new MemoryStream(bsonBytes))
            using (BsonReader reader = new BsonReader(ms))
            {
                JsonSerializer serializer = new JsonSerializer();
                // The BSON root is a document, so it maps straight onto the object model.
                bsonDeserializedSimpleObject = serializer.Deserialize<JNSimpleObjectModel>(reader);
            }

            //Verify that Bson was deserialized properly
            if (bsonDeserializedSimpleObject != null)
            {
                // Prints the string property to show that the data came back.
                Debug.Log(bsonDeserializedSimpleObject.StringValue);
            }
        }
    }
}
