/*
 * Maps a browser event's type, modifier keys, mouse button, coordinates and element dimensions
 * into typed properties, which FromJson builds from a loosely typed dictionary.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace BlazorPlus
{
    public class PlusJSEvent
    {
        /// <summary>
        /// Stays empty rather than null when the input has no type key.
        /// </summary>
        public string type { get; set; } = "";

        public bool altKey { get; set; }
        public bool ctrlKey { get; set; }
        public bool shiftKey { get; set; }

        public int button { get; set; }
        public int which { get; set; }

        public double x { get; set; }
        public double y { get; set; }

        public double clientX { get; set; }
        public double clientY { get; set; }

        public double layerX { get; set; }
        public double layerY { get; set; }

        public double offsetX { get; set; }
        public double offsetY { get; set; }

        public double pageX { get; set; }
        public double pageY { get; set; }

        public double screenX { get; set; }
        public double screenY { get; set; }

        // Element Dimensions
        public int offsetWidth { get; set; }
        public int offsetHeight { get; set; }
        public int clientLeft { get; set; }
        public int clientTop { get; set; }

        /// <summary>
        /// Round-trips the dictionary through a JSON string so System.Text.Json can bind it by
        /// default rules. Keys must match property names case-sensitively, unknown keys are
        /// ignored, and a fractional value for an int property throws.
        /// </summary>
        public static PlusJSEvent FromJson( Dictionary<string, object> jsonobj)
        {
                var jsonstring = JsonSerializer.Serialize(jsonobj);
                return JsonSerializer.Deserialize<PlusJSEvent>(jsonstring);
        }
    }
}
