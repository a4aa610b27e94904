/*
 * Records HTML canvas drawing operations on the server as a queued list and sends them to the
 * browser in one batch. Each public method appends an entry to the queue and returns the same
 * instance, so calls can be chained. An entry's first element is a short tag for the operation,
 * followed by its arguments in order. Nothing reaches the client until Flush runs. Flush hands the
 * whole list, in the order it was queued, to a single Eval call on this control's canvas element
 * and then starts a fresh queue.
 */
using System.Collections.Generic;
using System.Linq;

namespace BlazorPlus
{
    /// <summary>
    /// Passes "canvas" to the PlusControl base, and that element is what Flush's script receives as
    /// this.
    /// </summary>
    public class PlusCanvas : PlusControl
    {
        /// <summary>
        /// Holds the operations not yet sent. Null means nothing is queued: AddCall creates the
        /// list on first use and Flush drops it again.
        /// </summary>
        List<object[]> pendingCalls;

        public PlusCanvas() : base("canvas")
        {
        }

        /// <summary>
        /// Appends one entry, creating the list on the first call after construction or after a
        /// Flush. Entries are never merged or reordered, so state changes such as Save, FillStyle
        /// or Translate reach the browser in exactly the order they were queued.
        /// </summary>
        void AddCall(object[] call)
        {
            if (pendingCalls == null)
            {
                pendingCalls = new List<object[]>();
            }
            pendingCalls.Add(call);
        }

        /// <summary>
        /// Queues a script to run with code and optional args. With no args, or an explicit null,
        /// the entry has two elements. Otherwise the whole args array is stored as one third
        /// element, so EvalContext("f", 1, 2) queues { "ECo", "f", object[] { 1, 2 } } rather than
        /// four elements.
        /// </summary>
        public PlusCanvas EvalContext(string code, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                AddCall(new object[] { "ECo", code });
            }
            else
            {
                AddCall(new object[] { "ECo", code, args });
            }
            return this;
        }

        /// <summary>
        /// Has the same layout as EvalContext under its own tag, so the first element is all that
        /// tells the two kinds of script apart.
        /// </summary>
        public PlusCanvas EvalCanvas(string code, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                AddCall(new object[] { "ECa", code });
            }
            else
            {
                AddCall(new object[] { "ECa", code, args });
            }
            return this;
        }

        // start : std canvas api.

        public PlusCanvas Save()
        {
            // Save and Restore are queued like any other call, and no pairing between them is
            // checked here.
            AddCall(new object[] { "Sa" });
            return this;
        }

        public PlusCanvas Restore()
        {
            AddCall(new object[] { "Rs" });
            return this;
        }

        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas ImageSmoothingEnabled(bool enabled)
        {    // property.
            // The bool is boxed into the entry as is, so the batch carries true or false rather
            // than a string.
            AddCall(new object[] { "ISE", enabled });
            return this;
        }

        public PlusCanvas ImageSmoothingQuality(string quality)
        {    // property.
             // low // medium // high
            AddCall(new object[] { "ISQ", quality });
            return this;
        }


        /// <summary>
        /// Numeric setters store the double unchanged with no range check, so GlobalAlpha(1.5) is
        /// queued as 1.5.
        /// </summary>
        public PlusCanvas GlobalAlpha(double alpha)
        {
            AddCall(new object[] { "GA", alpha });
            return this;
        }


        public PlusCanvas GlobalCompositeOperation(string mode)
        {
            AddCall(new object[] { "GCO", mode });
            return this;
        }

        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas Filter(string filter)
        {    // property. filter : css filter. 
            AddCall(new object[] { "Fil", filter });
            return this;
        }

        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas Direction(string dir)
        {
            // "ltr", "rtl", "inherit"
            AddCall(new object[] { "Di", dir });
            return this;
        }


        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas LineWidth(double width)
        {
            AddCall(new object[] { "LW", width });
            return this;
        }


        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas MiterLimit(double limit)
        {    // property (miter)
            AddCall(new object[] { "ML", limit });
            return this;
        }


        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas LineCap(string linecap)
        {   // property (round)
            AddCall(new object[] { "LC", linecap });
            return this;
        }


        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas LineJoin(string linejoin)
        {    // property (bevel)
            AddCall(new object[] { "LJ", linejoin });
            return this;
        }


        public PlusCanvas LineDashOffset(double offset)
        {
            AddCall(new object[] { "LDO", offset });
            return this;
        }


        /// <summary>
        /// The array is stored as one element of the entry. Unlike EvalContext, an empty call
        /// SetLineDash() still queues the empty array, giving { "SLD", double[0] }.
        /// </summary>
        public PlusCanvas SetLineDash(params double[] arr)
        {
            AddCall(new object[] { "SLD", arr });
            return this;
        }


        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas TextAlign(string align)
        {    // property(start,end,left,right,center)
            AddCall(new object[] { "TA", align });
            return this;
        }

        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas TextBaseline(string baseline)
        {    // property(top,hanging,middle,alphabetic,ideographic,bottom)
            AddCall(new object[] { "TBL", baseline });
            return this;
        }

        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas Font(string font)
        {   // property
            AddCall(new object[] { "Fo", font });
            return this;
        }

        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas FillStyle(string style)
        {   // *** property
            AddCall(new object[] { "FS", style });
            return this;
        }


        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas ObjectToFillStyle(string objname)
        {   // *** property
            // Takes an object name instead of a style string and uses a separate tag from
            // FillStyle, so the entry's tag, not the string's content, tells the two cases apart.
            AddCall(new object[] { "FS_O", objname });
            return this;
        }


        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas StrokeStyle(string style)
        {   // *** property
            AddCall(new object[] { "SS", style });
            return this;
        }


        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas ObjectToStrokeStyle(string objname)
        {   // *** property
            // Relates to StrokeStyle the way ObjectToFillStyle relates to FillStyle: a name string
            // under its own tag.
            AddCall(new object[] { "SS_O", objname });
            return this;
        }


        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas ShadowColor(string color)
        {   // property
            AddCall(new object[] { "SC", color });
            return this;
        }

        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas ShadowBlur(double blur)
        {    // property
            AddCall(new object[] { "SB", blur });
            return this;
        }

        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas ShadowOffsetX(double offset)
        {
            AddCall(new object[] { "SOX", offset });
            return this;
        }


        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas ShadowOffsetY(double offset)
        {
            AddCall(new object[] { "SOY", offset });
            return this;
        }



        // path

        public PlusCanvas Fill()
        {
            AddCall(new object[] { "Fi" });
            return this;
        }

        public PlusCanvas Stroke()
        {
            AddCall(new object[] { "St" });
            return this;
        }

        public PlusCanvas Clip()
        {
            AddCall(new object[] { "Cl" });
            return this;
        }

        public PlusCanvas BeginPath()
        {
            AddCall(new object[] { "BP" });
            return this;
        }

        public PlusCanvas ClosePath()
        {
            AddCall(new object[] { "CP" });
            return this;
        }

        public PlusCanvas Scale(double x, double y)
        {
            // Both values are boxed as doubles, so Scale(2, 3) queues { "Sc", 2.0, 3.0 }.
            AddCall(new object[] { "Sc", x, y });
            return this;
        }


        public PlusCanvas Translate(double x, double y)
        {
            AddCall(new object[] { "Tr", x, y });
            return this;
        }


        public PlusCanvas Transform(double a, double b, double c, double d, double e, double f)
        {
            // The six matrix values follow the tag in the order given, a to f. SetTransform uses
            // the same layout under another tag.
            AddCall(new object[] { "Tf", a, b, c, d, e, f });
            return this;
        }


        public PlusCanvas SetTransform(double a, double b, double c, double d, double e, double f)
        {
            AddCall(new object[] { "ST", a, b, c, d, e, f });
            return this;
        }



        public PlusCanvas FillText(string text, double x, double y)
        {
            AddCall(new object[] { "FT", text, x, y });
            return this;
        }

        public PlusCanvas StrokeText(string text, double x, double y)
        {
            AddCall(new object[] { "STx", text, x, y });
            return this;
        }


        /// <summary>
        /// move to
        /// </summary>
        public PlusCanvas MoveTo(double x, double y)
        {
            AddCall(new object[] { "MT", x, y });
            return this;
        }

        /// <summary>
        /// line to
        /// </summary>
        public PlusCanvas LineTo(double x, double y)
        {
            AddCall(new object[] { "LT", x, y });
            return this;
        }

        /// <summary>
        /// create rectangle
        /// </summary>
        public PlusCanvas Rect(double x, double y, double w, double h)
        {
            // Rect, ClearRect, FillRect and StrokeRect all store x, y, w, h after the tag, so the
            // tag is the only difference between their entries.
            AddCall(new object[] { "Re", x, y, w, h });
            return this;
        }


        public PlusCanvas ClearRect(double x, double y, double w, double h)
        {
            AddCall(new object[] { "CR", x, y, w, h });
            return this;
        }


        public PlusCanvas FillRect(double x, double y, double w, double h)
        {
            AddCall(new object[] { "FR", x, y, w, h });
            return this;
        }


        public PlusCanvas StrokeRect(double x, double y, double w, double h)
        {
            AddCall(new object[] { "SR", x, y, w, h });
            return this;
        }


        public PlusCanvas Arc(double x, double y, double r, double angle0, double angle1)
        {
            // Five numbers follow the tag exactly as passed: centre x and y, radius, then the
            // start and end angles.
            AddCall(new object[] { "Ar", x, y, r, angle0, angle1 });
            return this;
        }

        public PlusCanvas ArcTo(double x, double y, double x2, double y2, double r)
        {
            AddCall(new object[] { "AT", x, y, x2, y2, r });
            return this;
        }

        /// <summary>
        /// QuadraticCurveTo
        /// </summary>
        public PlusCanvas QuadraticCurveTo(double x, double y, double x2, double y2)
        {
            AddCall(new object[] { "QCT", x, y, x2, y2 });
            return this;
        }


        public PlusCanvas BezierCurveTo(double x, double y, double x2, double y2, double x3, double y3)
        {
            AddCall(new object[] { "BCT", x, y, x2, y2, x3, y3 });
            return this;
        }



        public PlusCanvas AddColorStop(string objname, double pos, string style)
        {
            // The object name comes first, then the stop position and the style. The name is
            // stored as a plain string, with no check here that such an object was queued for
            // creation.
            AddCall(new object[] { "A_CS", objname, pos, style });
            return this;
        }


        /// <summary>
        /// CreateLinearGradient
        /// </summary>
        public PlusCanvas CreateLinearGradient(string objname, double x, double y, double w, double h)
        {
            // Queues creation of a gradient under objname, with the four numbers stored in
            // parameter order x, y, w, h.
            AddCall(new object[] { "C_LG", objname, x, y, w, h });
            return this;
        }

        /// <summary>
        /// CreateRadialGradient
        /// </summary>
        public PlusCanvas CreateRadialGradient(string objname, double x0, double y0, double r0, double x1, double y1, double r1)
        {
            AddCall(new object[] { "C_RG", objname, x0, y0, r0, x1, y1, r1 });
            return this;
        }


        /// <summary>
        /// CreatePattern
        /// </summary>
        public PlusCanvas CreatePattern(string objname, string imgobjname, string repeat)
        {
            AddCall(new object[] { "C_P", objname, imgobjname, repeat });
            return this;
        }


        /// <summary>
        /// custom object, created by running scriptCode with args, stored as objname.
        /// </summary>
        public PlusCanvas CreateObjectByScript(string objname, string scriptCode, params object[] args)
        {
            // Always queues a four-element entry, because args is kept even when empty, unlike
            // EvalContext, which leaves it out.
            AddCall(new object[] { "C_O_BS", objname, scriptCode, args });
            return this;
        }


        /// <summary>
        /// delete an object.
        /// </summary>
        public PlusCanvas DeleteObject(string objname)
        {
            AddCall(new object[] { "D_O", objname });
            return this;
        }


        /// <summary>
        /// DrawImage
        /// </summary>
        public PlusCanvas DrawImage(string objname, double x, double y)
        {
            // Both DrawImage overloads share the tag "DI". Their entries differ only in length:
            // three arguments here and five in the sized overload.
            AddCall(new object[] { "DI", objname, x, y });
            return this;
        }

        /// <summary>
        /// DrawImage
        /// </summary>
        public PlusCanvas DrawImage(string objname, double x, double y, double w, double h)
        {
            AddCall(new object[] { "DI", objname, x, y, w, h });
            return this;
        }


        /// <summary>
        /// SaveImageData
        /// </summary>
        /// <param name="objname">save to a variable</param>
        public PlusCanvas SaveImageData(string objname, double x, double y, double w, double h)
        {
            // objname is where the region is kept, and LoadImageData reads the same name back at a
            // position. Neither call checks that the name exists.
            AddCall(new object[] { "SID", objname, x, y, w, h });
            return this;
        }


        /// <summary>
        /// LoadImageData
        /// </summary>
        /// <param name="objname">load from a variable</param>
        public PlusCanvas LoadImageData(string objname, double x, double y)
        {
            AddCall(new object[] { "LID", objname, x, y });
            return this;
        }





        /// <summary>
        /// Sends every queued call in one round trip, and returns without calling Eval when nothing
        /// is queued.
        /// </summary>
        public void Flush()
        {
            if (pendingCalls == null)
            {
                return;
            }

            // The list is detached and the field reset before Eval, so calls queued afterwards
            // start a new batch instead of joining the one being sent. If Eval throws, the
            // detached calls are not put back.
            List<object[]> calls = pendingCalls;
            pendingCalls = null;

            // The script receives this canvas element as this and the list of entries as
            // arguments[0].
            this.Eval("Plus_CanvasDraw(this,arguments[0])", calls);
        }
    }
}
