using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

namespace PELVOVAN.Internal.Core
{
    class ByteArrayBase64Converter : JavaScriptConverter
    {
        /// <summary>
        /// Default constructor. Must not do anything.
        /// </summary>
        public ByteArrayBase64Converter() { }

        /// <summary>
        /// Describes the supported types. For this class only byte arrays are supported.
        /// </summary>
        public override IEnumerable<Type> SupportedTypes
        {
            get { return new[] { typeof(byte[]) }; }
        }

        /// <summary>
        /// Deserialize the object from a dictionay.
        /// </summary>
        public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer)
        {
            // This expects a "bytes" key holding base64 text, the same shape Serialize produces. A
            // missing key throws.
            return Convert.FromBase64String((string)dictionary["bytes"]);
        }

        public override IDictionary<string, object> Serialize(object o, JavaScriptSerializer serializer)
        {
            var result = new Dictionary<string, object>();
            // The output is an object with one "bytes" field, not a bare string, so the JSON shape
            // is an object.
            result.Add("bytes", Convert.ToBase64String((byte[])o));
            return result;
        }
    }
}
