using System.Collections.Generic;
using SJ = System.Text.Json;

namespace BlazorPlus
{
    public class PlusJSEvent
    {
        public string type { get; set; } = "";

        public bool altKey { get; set; }
        public bool ctrlKey { get; set; }
        public bool shiftKey { get; set; }

        public int button { get; set; }
        public int which { get; set; }

        public int x { get; set; }
        public int y { get; set; }

        public int clientX { get; set; }
        public int clientY { get; set; }

        public int layerX { get; set; }
        public int layerY { get; set; }

        public int offsetX { get; set; }
        public int offsetY { get; set; }

        public int pageX { get; set; }
        public int pageY { get; set; }

        public int screenX { get; set; }
        public int screenY { get; set; }

        // Element Dimensions
        public int offsetWidth { get; set; }
        public int offsetHeight { get; set; }
        public int clientLeft { get; set; }
        public int clientTop { get; set; }

        public static PlusJSEvent FromJson( Dictionary<string, object> jsonobj)
        {
                var jsonstring = SJ.JsonSerializer.Serialize(jsonobj);
                var evntobj = SJ.JsonSerializer.Deserialize<PlusJSEvent>(jsonstring);
                return evntobj;
        }
    }
}
