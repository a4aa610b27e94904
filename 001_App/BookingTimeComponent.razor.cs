/*
 * Renders a DevExpress combo box that lists fixed appointment time-slot strings and is two-way
 * bound to SelectedTime. The list is built once and shared as Data, and the ValueChanged callback
 * writes each pick back into SelectedTime, which Value shows on the next render.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace AppointmentBooking
{
    public class BookingTimeComponent : ComponentBase
    {
        [Parameter]
        public string SelectedTime { get; set; } = Data.DataSource[0];

        public class Time
        {
            public string time { get; set; }
        }

        public class Data
        {
            public static List<string> DataSource => dataSource.Value;

            /// <summary>
            /// Lazy builds the list on first access, then every component reuses that one instance.
            /// </summary>
            private static readonly Lazy<List<string>> dataSource = new Lazy<List<string>>(() =>
            {
                var d = new List<string>()
                {
                    "8:00 - 10:00 (2 slot available)",
                    "10:00 - 12:00 (Not available)",
                    "13:30 - 15:00 (1 slot available)",
                    "15:00 - 17:00 (3 slot available)"
                };

                return d;
            });
        }

        private SizeMode SizeMode { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DxComboBox<string, string>>(0);
            builder.AddAttribute(1, "Data", Data.DataSource);
            // No code here assigns SizeMode, so its default enum value is sent, boxed as nullable.
            builder.AddAttribute(2, "SizeMode", (SizeMode?)SizeMode);
            builder.AddAttribute(3, "Value", SelectedTime);
            builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string>(this, value => SelectedTime = value));
            // Lets Blazor identify the bound property for form validation.
            builder.AddAttribute(5, "ValueExpression", (Expression<Func<string>>)(() => SelectedTime));
            builder.CloseComponent();
        }
    }
}
