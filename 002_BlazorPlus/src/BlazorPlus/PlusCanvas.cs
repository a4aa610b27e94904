using System.Collections.Generic;
using System.Linq;

namespace BlazorPlus
{
    public class PlusCanvas : PlusControl
    {
        List<object[]> actlist;

        public PlusCanvas() : base("canvas")
        {
        }

        void addact(object[] a)
        {
            if (actlist == null)
            {
                actlist = new List<object[]>();
            }
            actlist.Add(a);
        }

        public PlusCanvas EvalContext(string code, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                addact(new object[] { "ECo", code });
            }
            else
            {
                addact(new object[] { "ECo", code, args });
            }
            return this;
        }

        public PlusCanvas EvalCanvas(string code, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                addact(new object[] { "ECa", code });
            }
            else
            {
                addact(new object[] { "ECa", code, args });
            }
            return this;
        }

        // start : std canvas api.

        public PlusCanvas Save()
        {
            addact(new object[] { "Sa" });
            return this;
        }

        public PlusCanvas Restore()
        {
            addact(new object[] { "Rs" });
            return this;
        }

        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas ImageSmoothingEnabled(bool enabled)
        {    // property.
            addact(new object[] { "ISE", enabled });
            return this;
        }

        public PlusCanvas ImageSmoothingQuality(string quality)
        {    // property.
             // low // medium // high
            addact(new object[] { "ISQ", quality });
            return this;
        }


        public PlusCanvas GlobalAlpha(double alpha)
        {
            addact(new object[] { "GA", alpha });
            return this;
        }


        public PlusCanvas GlobalCompositeOperation(string mode)
        {
            addact(new object[] { "GCO", mode });
            return this;
        }

        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas Filter(string filter)
        {    // property. filter : css filter. 
            addact(new object[] { "Fil", filter });
            return this;
        }

        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas Direction(string dir)
        {
            // "ltr", "rtl", "inherit"
            addact(new object[] { "Di", dir });
            return this;
        }


        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas LineWidth(double width)
        {
            addact(new object[] { "LW", width });
            return this;
        }


        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas MiterLimit(double limit)
        {    // property (miter)
            addact(new object[] { "ML", limit });
            return this;
        }


        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas LineCap(string linecap)
        {   // property (round)
            addact(new object[] { "LC", linecap });
            return this;
        }


        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas LineJoin(string linejoin)
        {    // property (bevel)
            addact(new object[] { "LJ", linejoin });
            return this;
        }


        public PlusCanvas LineDashOffset(double offset)
        {
            addact(new object[] { "LDO", offset });
            return this;
        }


        public PlusCanvas SetLineDash(params double[] arr)
        {
            addact(new object[] { "SLD", arr });
            return this;
        }


        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas TextAlign(string align)
        {    // property(start,end,left,right,center)
            addact(new object[] { "TA", align });
            return this;
        }

        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas TextBaseline(string baseline)
        {    // property(top,hanging,middle,alphabetic,ideographic,bottom)
            addact(new object[] { "TBL", baseline });
            return this;
        }

        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas Font(string font)
        {   // property
            addact(new object[] { "Fo", font });
            return this;
        }

        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas FillStyle(string style)
        {   // *** property
            addact(new object[] { "FS", style });
            return this;
        }


        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas ObjectToFillStyle(string objname)
        {   // *** property
            addact(new object[] { "FS_O", objname });
            return this;
        }


        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas StrokeStyle(string style)
        {   // *** property
            addact(new object[] { "SS", style });
            return this;
        }


        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas ObjectToStrokeStyle(string objname)
        {   // *** property
            addact(new object[] { "SS_O", objname });
            return this;
        }


        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas ShadowColor(string color)
        {   // property
            addact(new object[] { "SC", color });
            return this;
        }

        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas ShadowBlur(double blur)
        {    // property
            addact(new object[] { "SB", blur });
            return this;
        }

        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas ShadowOffsetX(double offset)
        {
            addact(new object[] { "SOX", offset });
            return this;
        }


        /// <summary>
        /// property
        /// </summary>
        public PlusCanvas ShadowOffsetY(double offset)
        {
            addact(new object[] { "SOY", offset });
            return this;
        }



        // path

        public PlusCanvas Fill()
        {
            addact(new object[] { "Fi" });
            return this;
        }

        public PlusCanvas Stroke()
        {
            addact(new object[] { "St" });
            return this;
        }

        public PlusCanvas Clip()
        {
            addact(new object[] { "Cl" });
            return this;
        }

        public PlusCanvas BeginPath()
        {
            addact(new object[] { "BP" });
            return this;
        }

        public PlusCanvas ClosePath()
        {
            addact(new object[] { "CP" });
            return this;
        }

        public PlusCanvas Scale(double x, double y)
        {
            addact(new object[] { "Sc", x, y });
            return this;
        }


        public PlusCanvas Translate(double x, double y)
        {
            addact(new object[] { "Tr", x, y });
            return this;
        }


        public PlusCanvas Transform(double a, double b, double c, double d, double e, double f)
        {
            addact(new object[] { "Tf", a, b, c, d, e, f });
            return this;
        }


        public PlusCanvas SetTransform(double a, double b, double c, double d, double e, double f)
        {
            addact(new object[] { "ST", a, b, c, d, e, f });
            return this;
        }



        public PlusCanvas FillText(string text, double x, double y)
        {
            addact(new object[] { "FT", text, x, y });
            return this;
        }

        public PlusCanvas StrokeText(string text, double x, double y)
        {
            addact(new object[] { "STx", text, x, y });
            return this;
        }


        /// <summary>
        /// move to
        /// </summary>
        public PlusCanvas MoveTo(double x, double y)
        {
            addact(new object[] { "MT", x, y });
            return this;
        }

        /// <summary>
        /// line to
        /// </summary>
        public PlusCanvas LineTo(double x, double y)
        {
            addact(new object[] { "LT", x, y });
            return this;
        }

        /// <summary>
        /// create rectangle
        /// </summary>
        public PlusCanvas Rect(double x, double y, double w, double h)
        {
            addact(new object[] { "Re", x, y, w, h });
            return this;
        }


        public PlusCanvas ClearRect(double x, double y, double w, double h)
        {
            addact(new object[] { "CR", x, y, w, h });
            return this;
        }


        public PlusCanvas FillRect(double x, double y, double w, double h)
        {
            addact(new object[] { "FR", x, y, w, h });
            return this;
        }


        public PlusCanvas StrokeRect(double x, double y, double w, double h)
        {
            addact(new object[] { "SR", x, y, w, h });
            return this;
        }


        public PlusCanvas Arc(double x, double y, double r, double angle0, double angle1)
        {
            addact(new object[] { "Ar", x, y, r, angle0, angle1 });
            return this;
        }

        public PlusCanvas ArcTo(double x, double y, double x2, double y2, double r)
        {
            addact(new object[] { "AT", x, y, x2, y2, r });
            return this;
        }

        /// <summary>
        /// QuadraticCurveTo
        /// </summary>
        public PlusCanvas QuadraticCurveTo(double x, double y, double x2, double y2)
        {
            addact(new object[] { "QCT", x, y, x2, y2 });
            return this;
        }


        public PlusCanvas BezierCurveTo(double x, double y, double x2, double y2, double x3, double y3)
        {
            addact(new object[] { "BCT", x, y, x2, y2, x3, y3 });
            return this;
        }



        public PlusCanvas AddColorStop(string objname, double pos, string style)
        {
            addact(new object[] { "A_CS", objname, pos, style });
            return this;
        }


        /// <summary>
        /// CreateLinearGradient
        /// </summary>
        public PlusCanvas CreateLinearGradient(string objname, double x, double y, double w, double h)
        {
            addact(new object[] { "C_LG", objname, x, y, w, h });
            return this;
        }

        /// <summary>
        /// CreateRadialGradient
        /// </summary>
        public PlusCanvas CreateRadialGradient(string objname, double x0, double y0, double r0, double x1, double y1, double r1)
        {
            addact(new object[] { "C_RG", objname, x0, y0, r0, x1, y1, r1 });
            return this;
        }


        /// <summary>
        /// CreatePattern
        /// </summary>
        public PlusCanvas CreatePattern(string objname, string imgobjname, string repeat)
        {
            addact(new object[] { "C_P", objname, imgobjname, repeat });
            return this;
        }


        /// <summary>
        /// custom object, created by running scriptCode with args, stored as objname.
        /// </summary>
        public PlusCanvas CreateObjectByScript(string objname, string scriptCode, params object[] args)
        {
            addact(new object[] { "C_O_BS", objname, scriptCode, args });
            return this;
        }


        /// <summary>
        /// delete an object.
        /// </summary>
        public PlusCanvas DeleteObject(string objname)
        {
            addact(new object[] { "D_O", objname });
            return this;
        }


        /// <summary>
        /// DrawImage
        /// </summary>
        public PlusCanvas DrawImage(string objname, double x, double y)
        {
            addact(new object[] { "DI", objname, x, y });
            return this;
        }

        /// <summary>
        /// DrawImage
        /// </summary>
        public PlusCanvas DrawImage(string objname, double x, double y, double w, double h)
        {
            addact(new object[] { "DI", objname, x, y, w, h });
            return this;
        }


        /// <summary>
        /// SaveImageData
        /// </summary>
        /// <param name="objname">save to a variable</param>
        public PlusCanvas SaveImageData(string objname, double x, double y, double w, double h)
        {
            addact(new object[] { "SID", objname, x, y, w, h });
            return this;
        }


        /// <summary>
        /// LoadImageData
        /// </summary>
        /// <param name="objname">load from a variable</param>
        public PlusCanvas LoadImageData(string objname, double x, double y)
        {
            addact(new object[] { "LID", objname, x, y });
            return this;
        }





        public void Flush()
        {
            if (actlist == null)
            {
                return;
            }

            List<object[]> actlist2 = actlist;
            actlist = null;

            this.Eval("Plus_CanvasDraw(this,arguments[0])", actlist2);
        }
    }
}
