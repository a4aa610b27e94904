using System.Collections.Generic;

namespace JALRATO.API
{
    /// <summary>An answer of the API server: its message.</summary>
    public class APIDataReader
    {
        public string Message { get; set; }
    }

    /// <summary>An answer of the API server holding one business object as a property dictionary.</summary>
    public class APIBOReader : APIDataReader
    {
        public Dictionary<string, object> Data { get; set; }
    }

    /// <summary>An answer of the API server holding a list of business objects, each a property dictionary.</summary>
    public class APIListReader : APIDataReader
    {
        public List<Dictionary<string, object>> Data { get; set; }
    }
}
