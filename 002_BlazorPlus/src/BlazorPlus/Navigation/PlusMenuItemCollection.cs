/*
 * Defines a plain collection of menu items and the serializable menu item data. The JSON property
 * names match the C# names, and the SubItems array nests items into submenus.
 */
using System;
using System.Text.Json.Serialization;

namespace BlazorPlus
{
    public class PlusMenuItemCollection : PlusBaseCollection<PlusMenuItem>
    {
        public PlusMenuItemCollection()
        {
        }

    }
    /// <summary>
    /// item in the menu
    /// </summary>
    [Serializable]
    public class PlusMenuItem
    {
        /// <summary>
        /// New items start visible and enabled; Checked defaults to false and the strings to null.
        /// </summary>
        public PlusMenuItem()
        {
            Visible = true;
            Enabled = true;
        }
        [JsonPropertyName("CssClass")]
        public string? CssClass { get; set; }
        [JsonPropertyName("Enabled")]

        public bool Enabled { get; set; }
        [JsonPropertyName("Visible")]
        public bool Visible { get; set; }
        [JsonPropertyName("Checked")]

        public bool Checked { get; set; }
        [JsonPropertyName("Name")]

        public string? Name { get; set; }
        [JsonPropertyName("Text")]

        public string? Text { get; set; }
        [JsonPropertyName("Icon")]

        public string? Icon { get; set; }
        [JsonPropertyName("Title")]

        public string? Title { get; set; }
        /// <summary>
        /// May be null; each child is itself a PlusMenuItem with its own SubItems.
        /// </summary>
        [JsonPropertyName("SubItems")]

        public PlusMenuItem[]? SubItems { get; set; }
    }
}
