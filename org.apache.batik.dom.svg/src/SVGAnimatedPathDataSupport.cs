/*
 * Walks a path segment list from the org.w3c.dom.svg API and replays each segment as a call on a
 * Batik PathHandler. It reaches those SVG DOM types only by name, through IKVM runtime binding.
 * handlePathSegList drives the work: it reads the item count, fetches each item by index, reads
 * the item's numeric type code and switches to a case. Each case casts the item and pulls its
 * values through one accessor per getter. Every accessor resolves its Java class or method on
 * first use, caches it in a static field of this class and reuses it afterwards. All lookups pass
 * the single caller identity from GetCallerId, so that helper runs before any class or member can
 * be resolved.
 */
using __IKVM = IKVM.Runtime;
using ikvm.@internal;
using System.Threading;
using java.lang;
using java.util;
using org.w3c.dom;
using org.apache.batik.parser;

namespace org.apache.batik.dom.svg
{
    /// <summary>
    /// Holds only static members and static cache fields. Each class or handle field starts null
    /// and is filled only by the accessor of matching name, so reading a field directly before its
    /// accessor has run once yields null.
    /// </summary>
    public abstract class SVGAnimatedPathDataSupport
    {
        /// <summary>
        /// Cached class object for SVGPathSegList, null until PathSegListClass first runs;
        /// handlePathSegList uses it to check its list argument.
        /// </summary>
        internal static Class pathSegListClass;
        /// <summary>
        /// The one caller identity handed to every class and member lookup below; GetCallerId
        /// creates it on demand.
        /// </summary>
        private static CallerID callerId;
        /// <summary>
        /// Handle for SVGPathSegList.getNumberOfItems: it takes the list as an object and returns
        /// an int. GetNumberOfItems stores it with a volatile write.
        /// </summary>
        internal static __IKVM.MH<object, int> numberOfItemsHandle;
        /// <summary>
        /// Handle for SVGPathSegList.getItem: it takes the list and an int index and returns the
        /// segment typed as object.
        /// </summary>
        internal static __IKVM.MH<object, int, object> itemHandle;
        /// <summary>
        /// Handle for SVGPathSeg.getPathSegType, whose short result picks the switch case in
        /// handlePathSegList.
        /// </summary>
        internal static __IKVM.MH<object, short> pathSegTypeHandle;
        /// <summary>
        /// Class and handles for the absolute moveto segment, used by case 2. Every float or bool
        /// handle from here down takes the cast segment as its only argument.
        /// </summary>
        internal static Class movetoAbsClass;
        internal static __IKVM.MH<object, float> movetoAbsXHandle;
        internal static __IKVM.MH<object, float> movetoAbsYHandle;
        /// <summary>
        /// Class and x/y handles for the relative moveto segment, used by case 3.
        /// </summary>
        internal static Class movetoRelClass;
        internal static __IKVM.MH<object, float> movetoRelXHandle;
        internal static __IKVM.MH<object, float> movetoRelYHandle;
        /// <summary>
        /// Class and x/y handles for the absolute lineto segment, used by case 4.
        /// </summary>
        internal static Class linetoAbsClass;
        internal static __IKVM.MH<object, float> linetoAbsXHandle;
        internal static __IKVM.MH<object, float> linetoAbsYHandle;
        /// <summary>
        /// Class and x/y handles for the relative lineto segment, used by case 5.
        /// </summary>
        internal static Class linetoRelClass;
        internal static __IKVM.MH<object, float> linetoRelXHandle;
        internal static __IKVM.MH<object, float> linetoRelYHandle;
        /// <summary>
        /// Absolute cubic curve, case 6. It needs six handles because the handler takes two control
        /// points and the end point.
        /// </summary>
        internal static Class curvetoCubicAbsClass;
        internal static __IKVM.MH<object, float> curvetoCubicAbsX1Handle;
        internal static __IKVM.MH<object, float> curvetoCubicAbsY1Handle;
        internal static __IKVM.MH<object, float> curvetoCubicAbsX2Handle;
        internal static __IKVM.MH<object, float> curvetoCubicAbsY2Handle;
        internal static __IKVM.MH<object, float> curvetoCubicAbsXHandle;
        internal static __IKVM.MH<object, float> curvetoCubicAbsYHandle;
        /// <summary>
        /// Relative cubic curve, case 7, with the same six-handle layout as the absolute form.
        /// </summary>
        internal static Class curvetoCubicRelClass;
        internal static __IKVM.MH<object, float> curvetoCubicRelX1Handle;
        internal static __IKVM.MH<object, float> curvetoCubicRelY1Handle;
        internal static __IKVM.MH<object, float> curvetoCubicRelX2Handle;
        internal static __IKVM.MH<object, float> curvetoCubicRelY2Handle;
        internal static __IKVM.MH<object, float> curvetoCubicRelXHandle;
        internal static __IKVM.MH<object, float> curvetoCubicRelYHandle;
        /// <summary>
        /// Absolute quadratic curve, case 8. It has one control point plus the end point, so four
        /// handles.
        /// </summary>
        internal static Class curvetoQuadraticAbsClass;
        internal static __IKVM.MH<object, float> curvetoQuadraticAbsX1Handle;
        internal static __IKVM.MH<object, float> curvetoQuadraticAbsY1Handle;
        internal static __IKVM.MH<object, float> curvetoQuadraticAbsXHandle;
        internal static __IKVM.MH<object, float> curvetoQuadraticAbsYHandle;
        /// <summary>
        /// Relative quadratic curve, case 9, with the same four handles.
        /// </summary>
        internal static Class curvetoQuadraticRelClass;
        internal static __IKVM.MH<object, float> curvetoQuadraticRelX1Handle;
        internal static __IKVM.MH<object, float> curvetoQuadraticRelY1Handle;
        internal static __IKVM.MH<object, float> curvetoQuadraticRelXHandle;
        internal static __IKVM.MH<object, float> curvetoQuadraticRelYHandle;
        /// <summary>
        /// Absolute arc, case 10. The two flag handles return bool; the radii, angle and end point
        /// handles return float.
        /// </summary>
        internal static Class arcAbsClass;
        internal static __IKVM.MH<object, float> arcAbsR1Handle;
        internal static __IKVM.MH<object, float> arcAbsR2Handle;
        internal static __IKVM.MH<object, float> arcAbsAngleHandle;
        internal static __IKVM.MH<object, bool> arcAbsLargeArcFlagHandle;
        internal static __IKVM.MH<object, bool> arcAbsSweepFlagHandle;
        internal static __IKVM.MH<object, float> arcAbsXHandle;
        internal static __IKVM.MH<object, float> arcAbsYHandle;
        /// <summary>
        /// Relative arc, case 11, mirroring the absolute arc's seven handles.
        /// </summary>
        internal static Class arcRelClass;
        internal static __IKVM.MH<object, float> arcRelR1Handle;
        internal static __IKVM.MH<object, float> arcRelR2Handle;
        internal static __IKVM.MH<object, float> arcRelAngleHandle;
        internal static __IKVM.MH<object, bool> arcRelLargeArcFlagHandle;
        internal static __IKVM.MH<object, bool> arcRelSweepFlagHandle;
        internal static __IKVM.MH<object, float> arcRelXHandle;
        internal static __IKVM.MH<object, float> arcRelYHandle;
        /// <summary>
        /// Absolute horizontal line, case 12. It carries a single x value, so it has one handle.
        /// </summary>
        internal static Class linetoHorizontalAbsClass;
        internal static __IKVM.MH<object, float> linetoHorizontalAbsXHandle;
        /// <summary>
        /// Relative horizontal line, case 13, with a single x handle.
        /// </summary>
        internal static Class linetoHorizontalRelClass;
        internal static __IKVM.MH<object, float> linetoHorizontalRelXHandle;
        /// <summary>
        /// Absolute vertical line, case 14, with a single y handle.
        /// </summary>
        internal static Class linetoVerticalAbsClass;
        internal static __IKVM.MH<object, float> linetoVerticalAbsYHandle;
        /// <summary>
        /// Relative vertical line, case 15, with a single y handle.
        /// </summary>
        internal static Class linetoVerticalRelClass;
        internal static __IKVM.MH<object, float> linetoVerticalRelYHandle;
        /// <summary>
        /// Absolute smooth cubic curve, case 16. Only the second control point and the end point
        /// are read, so it has four handles.
        /// </summary>
        internal static Class curvetoCubicSmoothAbsClass;
        internal static __IKVM.MH<object, float> curvetoCubicSmoothAbsX2Handle;
        internal static __IKVM.MH<object, float> curvetoCubicSmoothAbsY2Handle;
        internal static __IKVM.MH<object, float> curvetoCubicSmoothAbsXHandle;
        internal static __IKVM.MH<object, float> curvetoCubicSmoothAbsYHandle;
        /// <summary>
        /// Relative smooth cubic curve, case 17, with the same four handles.
        /// </summary>
        internal static Class curvetoCubicSmoothRelClass;
        internal static __IKVM.MH<object, float> curvetoCubicSmoothRelX2Handle;
        internal static __IKVM.MH<object, float> curvetoCubicSmoothRelY2Handle;
        internal static __IKVM.MH<object, float> curvetoCubicSmoothRelXHandle;
        internal static __IKVM.MH<object, float> curvetoCubicSmoothRelYHandle;
        /// <summary>
        /// Absolute smooth quadratic curve, case 18. Only the end point is read, so it has two
        /// handles.
        /// </summary>
        internal static Class curvetoQuadraticSmoothAbsClass;
        internal static __IKVM.MH<object, float> curvetoQuadraticSmoothAbsXHandle;
        internal static __IKVM.MH<object, float> curvetoQuadraticSmoothAbsYHandle;
        /// <summary>
        /// Relative smooth quadratic curve, case 19, with two handles.
        /// </summary>
        internal static Class curvetoQuadraticSmoothRelClass;
        internal static __IKVM.MH<object, float> curvetoQuadraticSmoothRelXHandle;
        internal static __IKVM.MH<object, float> curvetoQuadraticSmoothRelYHandle;

        /// <summary>
        /// Empty constructor. Because the class is abstract, it runs only as part of a subclass
        /// constructor. Every other member shown is static, so handlePathSegList needs no instance.
        /// </summary>
        public SVGAnimatedPathDataSupport() : base()
        {

        }

        /// <summary>
        /// Replays the segments of p on h in list order: startPath first, then one handler call per
        /// recognised segment, then endPath. For example, a list holding a type 2 segment at (10,
        /// 20) followed by a type 1 segment produces startPath, movetoAbs(10, 20), closePath,
        /// endPath. An empty list produces just startPath and endPath.
        /// </summary>
        public static void handlePathSegList(object p, PathHandler h)
        {
            object list = p;
            // A null p skips the class check below and is passed on unchanged to GetNumberOfItems.
            if (p != null)
            {
                // Casts a non-null p against SVGPathSegList, so p is checked against that
                // interface before any handle is invoked on it.
                list = __IKVM.ByteCodeHelper.DynamicCast(list,
                    SVGAnimatedPathDataSupport.PathSegListClass());
            }
            // The count is read once, before startPath. The loop then asks only for indexes 0 to
            // count - 1 and never reads the size again.
            int count = SVGAnimatedPathDataSupport.GetNumberOfItems(p);
            // startPath comes before the first getItem call, so the handler sees a start even when
            // count is 0.
            h.startPath();
            int i = 0;
            // The exit test sits at the top of the body. With count 3, the loop runs for i = 0, 1
            // and 2 and leaves when i reaches 3.
            while (true)
            {
                if (i >= count)
                {
                    break;
                }
                // Each item is fetched by index from the original argument p, through the cached
                // getItem handle.
                object source = p;
                int index = i;
                object seg = SVGAnimatedPathDataSupport.GetItem(source, index);
                // Switches on the segment's type code. Codes 1 to 19 each have a case. Any other
                // code matches nothing, so no handler call is made and the loop moves to the next
                // index.
                switch (SVGAnimatedPathDataSupport.GetPathSegType(seg))
                {
                    // Code 1 carries no values, so closePath is called without a cast or any
                    // getter.
                    case 1:
                        h.closePath();
                        break;
                    // Code 2 casts the segment to the absolute moveto class before its getters
                    // run. C# evaluates arguments left to right, so getX is invoked before getY.
                    case 2:
                    {
                        object cast = seg;
                        // A null segment skips the cast and reaches the getters as null. Every
                        // case below follows this same pattern.
                        if (seg != null)
                        {
                            cast = __IKVM.ByteCodeHelper.DynamicCast(cast,
                                SVGAnimatedPathDataSupport.MovetoAbsClass());
                        }
                        object movetoAbs = cast;
                        h.movetoAbs(SVGAnimatedPathDataSupport.MovetoAbsX(movetoAbs),
                            SVGAnimatedPathDataSupport.MovetoAbsY(movetoAbs));
                        break;
                    }
                    // Code 3, relative moveto. The handler receives the two values exactly as the
                    // getters return them; no arithmetic is done on them here.
                    case 3:
                    {
                        object cast = seg;
                        if (seg != null)
                        {
                            cast = __IKVM.ByteCodeHelper.DynamicCast(cast,
                                SVGAnimatedPathDataSupport.MovetoRelClass());
                        }
                        object movetoRel = cast;
                        h.movetoRel(SVGAnimatedPathDataSupport.MovetoRelX(movetoRel),
                            SVGAnimatedPathDataSupport.MovetoRelY(movetoRel));
                        break;
                    }
                    // Code 4, absolute lineto: cast, then x and y in that order.
                    case 4:
                    {
                        object cast = seg;
                        if (seg != null)
                        {
                            cast = __IKVM.ByteCodeHelper.DynamicCast(cast,
                                SVGAnimatedPathDataSupport.LinetoAbsClass());
                        }
                        object linetoAbs = cast;
                        h.linetoAbs(SVGAnimatedPathDataSupport.LinetoAbsX(linetoAbs),
                            SVGAnimatedPathDataSupport.LinetoAbsY(linetoAbs));
                        break;
                    }
                    // Code 5, relative lineto: cast, then x and y passed through unchanged.
                    case 5:
                    {
                        object cast = seg;
                        if (seg != null)
                        {
                            cast = __IKVM.ByteCodeHelper.DynamicCast(cast,
                                SVGAnimatedPathDataSupport.LinetoRelClass());
                        }
                        object linetoRel = cast;
                        h.linetoRel(SVGAnimatedPathDataSupport.LinetoRelX(linetoRel),
                            SVGAnimatedPathDataSupport.LinetoRelY(linetoRel));
                        break;
                    }
                    // Code 6, absolute cubic curve. The handler arguments run x1, y1, x2, y2, x,
                    // y: first control point, then second control point, then end point.
                    case 6:
                    {
                        object cast = seg;
                        if (seg != null)
                        {
                            cast = __IKVM.ByteCodeHelper.DynamicCast(cast,
                                SVGAnimatedPathDataSupport.CurvetoCubicAbsClass());
                        }
                        object cubicAbs = cast;
                        h.curvetoCubicAbs(
                            SVGAnimatedPathDataSupport.CurvetoCubicAbsX1(cubicAbs),
                            SVGAnimatedPathDataSupport.CurvetoCubicAbsY1(cubicAbs),
                            SVGAnimatedPathDataSupport.CurvetoCubicAbsX2(cubicAbs),
                            SVGAnimatedPathDataSupport.CurvetoCubicAbsY2(cubicAbs),
                            SVGAnimatedPathDataSupport.CurvetoCubicAbsX(cubicAbs),
                            SVGAnimatedPathDataSupport.CurvetoCubicAbsY(cubicAbs));
                        break;
                    }
                    // Code 7, relative cubic curve, passing the six values in the same order as
                    // code 6.
                    case 7:
                    {
                        object cast = seg;
                        if (seg != null)
                        {
                            cast = __IKVM.ByteCodeHelper.DynamicCast(cast,
                                SVGAnimatedPathDataSupport.CurvetoCubicRelClass());
                        }
                        object cubicRel = cast;
                        h.curvetoCubicRel(
                            SVGAnimatedPathDataSupport.CurvetoCubicRelX1(cubicRel),
                            SVGAnimatedPathDataSupport.CurvetoCubicRelY1(cubicRel),
                            SVGAnimatedPathDataSupport.CurvetoCubicRelX2(cubicRel),
                            SVGAnimatedPathDataSupport.CurvetoCubicRelY2(cubicRel),
                            SVGAnimatedPathDataSupport.CurvetoCubicRelX(cubicRel),
                            SVGAnimatedPathDataSupport.CurvetoCubicRelY(cubicRel));
                        break;
                    }
                    // Code 8, absolute quadratic curve. The arguments are x1, y1 for the control
                    // point, then x, y for the end point.
                    case 8:
                    {
                        object cast = seg;
                        if (seg != null)
                        {
                            cast = __IKVM.ByteCodeHelper.DynamicCast(cast,
                                SVGAnimatedPathDataSupport.CurvetoQuadraticAbsClass());
                        }
                        object quadraticAbs = cast;
                        h.curvetoQuadraticAbs(
                            SVGAnimatedPathDataSupport.CurvetoQuadraticAbsX1(quadraticAbs),
                            SVGAnimatedPathDataSupport.CurvetoQuadraticAbsY1(quadraticAbs),
                            SVGAnimatedPathDataSupport.CurvetoQuadraticAbsX(quadraticAbs),
                            SVGAnimatedPathDataSupport.CurvetoQuadraticAbsY(quadraticAbs));
                        break;
                    }
                    // Code 9, relative quadratic curve, in the same four-value order as code 8.
                    case 9:
                    {
                        object cast = seg;
                        if (seg != null)
                        {
                            cast = __IKVM.ByteCodeHelper.DynamicCast(cast,
                                SVGAnimatedPathDataSupport.CurvetoQuadraticRelClass());
                        }
                        object quadraticRel = cast;
                        h.curvetoQuadraticRel(
                            SVGAnimatedPathDataSupport.CurvetoQuadraticRelX1(quadraticRel),
                            SVGAnimatedPathDataSupport.CurvetoQuadraticRelY1(quadraticRel),
                            SVGAnimatedPathDataSupport.CurvetoQuadraticRelX(quadraticRel),
                            SVGAnimatedPathDataSupport.CurvetoQuadraticRelY(quadraticRel));
                        break;
                    }
                    // Code 10, absolute arc. The arguments run r1, r2, angle, large-arc flag,
                    // sweep flag, then x and y. The two flags come from the bool handles and the
                    // rest from float handles.
                    case 10:
                    {
                        object cast = seg;
                        if (seg != null)
                        {
                            cast = __IKVM.ByteCodeHelper.DynamicCast(cast,
                                SVGAnimatedPathDataSupport.ArcAbsClass());
                        }
                        object arcAbs = cast;
                        h.arcAbs(SVGAnimatedPathDataSupport.ArcAbsR1(arcAbs),
                            SVGAnimatedPathDataSupport.ArcAbsR2(arcAbs),
                            SVGAnimatedPathDataSupport.ArcAbsAngle(arcAbs),
                            SVGAnimatedPathDataSupport.ArcAbsLargeArcFlag(arcAbs),
                            SVGAnimatedPathDataSupport.ArcAbsSweepFlag(arcAbs),
                            SVGAnimatedPathDataSupport.ArcAbsX(arcAbs),
                            SVGAnimatedPathDataSupport.ArcAbsY(arcAbs));
                        break;
                    }
                    // Code 11, relative arc, passing the same seven values in the same order as
                    // code 10.
                    case 11:
                    {
                        object cast = seg;
                        if (seg != null)
                        {
                            cast = __IKVM.ByteCodeHelper.DynamicCast(cast,
                                SVGAnimatedPathDataSupport.ArcRelClass());
                        }
                        object arcRel = cast;
                        h.arcRel(SVGAnimatedPathDataSupport.ArcRelR1(arcRel),
                            SVGAnimatedPathDataSupport.ArcRelR2(arcRel),
                            SVGAnimatedPathDataSupport.ArcRelAngle(arcRel),
                            SVGAnimatedPathDataSupport.ArcRelLargeArcFlag(arcRel),
                            SVGAnimatedPathDataSupport.ArcRelSweepFlag(arcRel),
                            SVGAnimatedPathDataSupport.ArcRelX(arcRel),
                            SVGAnimatedPathDataSupport.ArcRelY(arcRel));
                        break;
                    }
                    // Code 12, absolute horizontal line. Only x exists, so the cast result goes
                    // straight to the getter without a named local.
                    case 12:
                    {
                        object cast = seg;
                        if (seg != null)
                        {
                            cast = __IKVM.ByteCodeHelper.DynamicCast(cast,
                                SVGAnimatedPathDataSupport.LinetoHorizontalAbsClass());
                        }
                        h.linetoHorizontalAbs(SVGAnimatedPathDataSupport.LinetoHorizontalAbsX(
                            cast));
                        break;
                    }
                    // Code 13, relative horizontal line, reading only x.
                    case 13:
                    {
                        object cast = seg;
                        if (seg != null)
                        {
                            cast = __IKVM.ByteCodeHelper.DynamicCast(cast,
                                SVGAnimatedPathDataSupport.LinetoHorizontalRelClass());
                        }
                        h.linetoHorizontalRel(
                            SVGAnimatedPathDataSupport.LinetoHorizontalRelX(cast));
                        break;
                    }
                    // Code 14, absolute vertical line, reading only y.
                    case 14:
                    {
                        object cast = seg;
                        if (seg != null)
                        {
                            cast = __IKVM.ByteCodeHelper.DynamicCast(cast,
                                SVGAnimatedPathDataSupport.LinetoVerticalAbsClass());
                        }
                        h.linetoVerticalAbs(SVGAnimatedPathDataSupport.LinetoVerticalAbsY(
                            cast));
                        break;
                    }
                    // Code 15, relative vertical line, reading only y.
                    case 15:
                    {
                        object cast = seg;
                        if (seg != null)
                        {
                            cast = __IKVM.ByteCodeHelper.DynamicCast(cast,
                                SVGAnimatedPathDataSupport.LinetoVerticalRelClass());
                        }
                        h.linetoVerticalRel(SVGAnimatedPathDataSupport.LinetoVerticalRelY(
                            cast));
                        break;
                    }
                    // Code 16, absolute smooth cubic curve. No first control point is read; the
                    // handler receives x2, y2, x, y.
                    case 16:
                    {
                        object cast = seg;
                        if (seg != null)
                        {
                            cast = __IKVM.ByteCodeHelper.DynamicCast(cast,
                                SVGAnimatedPathDataSupport.CurvetoCubicSmoothAbsClass());
                        }
                        object smoothAbs = cast;
                        h.curvetoCubicSmoothAbs(
                            SVGAnimatedPathDataSupport.CurvetoCubicSmoothAbsX2(smoothAbs),
                            SVGAnimatedPathDataSupport.CurvetoCubicSmoothAbsY2(smoothAbs),
                            SVGAnimatedPathDataSupport.CurvetoCubicSmoothAbsX(smoothAbs),
                            SVGAnimatedPathDataSupport.CurvetoCubicSmoothAbsY(smoothAbs));
                        break;
                    }
                    // Code 17, relative smooth cubic curve, in the same four-value order as code
                    // 16.
                    case 17:
                    {
                        object cast = seg;
                        if (seg != null)
                        {
                            cast = __IKVM.ByteCodeHelper.DynamicCast(cast,
                                SVGAnimatedPathDataSupport.CurvetoCubicSmoothRelClass());
                        }
                        object smoothRel = cast;
                        h.curvetoCubicSmoothRel(
                            SVGAnimatedPathDataSupport.CurvetoCubicSmoothRelX2(smoothRel),
                            SVGAnimatedPathDataSupport.CurvetoCubicSmoothRelY2(smoothRel),
                            SVGAnimatedPathDataSupport.CurvetoCubicSmoothRelX(smoothRel),
                            SVGAnimatedPathDataSupport.CurvetoCubicSmoothRelY(smoothRel));
                        break;
                    }
                    // Code 18, absolute smooth quadratic curve. Only the end point is read, and it
                    // is passed as x then y.
                    case 18:
                    {
                        object cast = seg;
                        if (seg != null)
                        {
                            cast = __IKVM.ByteCodeHelper.DynamicCast(cast,
                                SVGAnimatedPathDataSupport.CurvetoQuadraticSmoothAbsClass());
                        }
                        object quadSmoothAbs = cast;
                        h.curvetoQuadraticSmoothAbs(
                            SVGAnimatedPathDataSupport.CurvetoQuadraticSmoothAbsX(quadSmoothAbs),
                            SVGAnimatedPathDataSupport.CurvetoQuadraticSmoothAbsY(quadSmoothAbs));
                        break;
                    }
                    // Code 19, relative smooth quadratic curve, end point only.
                    case 19:
                    {
                        object cast = seg;
                        if (seg != null)
                        {
                            cast = __IKVM.ByteCodeHelper.DynamicCast(cast,
                                SVGAnimatedPathDataSupport.CurvetoQuadraticSmoothRelClass());
                        }
                        object quadSmoothRel = cast;
                        h.curvetoQuadraticSmoothRel(
                            SVGAnimatedPathDataSupport.CurvetoQuadraticSmoothRelX(quadSmoothRel),
                            SVGAnimatedPathDataSupport.CurvetoQuadraticSmoothRelY(quadSmoothRel));
                        break;
                    }
                }
                // The increment follows the switch, so each index is visited exactly once
                // whichever case ran, including codes that matched no case.
                i++;
            }
            // endPath is reached only once the loop completes. An exception from a getter or
            // handler call leaves before this line, so the handler then sees no endPath.
            h.endPath();
        }

        /// <summary>
        /// Returns the SVGPathSegList class, resolving it by its Java name on the first call and
        /// caching it. The field is copied into a local first, so the null test and the return use
        /// the same reference. Two threads racing on the first call may both resolve the class; the
        /// field keeps whichever store lands last.
        /// </summary>
        internal static Class PathSegListClass()
        {
            object obj = SVGAnimatedPathDataSupport.pathSegListClass;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicClassLiteral("org.w3c.dom.svg.SVGPathSegList",
                    SVGAnimatedPathDataSupport.GetCallerId());
                // Plain assignment, unlike the volatile writes used for the method handles; later
                // callers take this cached value.
                SVGAnimatedPathDataSupport.pathSegListClass = (Class)obj;
            }
            return (Class)obj;
        }

        /// <summary>
        /// Creates the shared CallerIdImpl on first use and returns the cached instance afterwards.
        /// Every DynamicClassLiteral and DynamicBinderMemberLookup call in this class takes this
        /// value, so each accessor calls here before resolving anything.
        /// </summary>
        internal static CallerID GetCallerId()
        {
            object obj = SVGAnimatedPathDataSupport.callerId;
            if (obj == null)
            {
                // Concurrent first calls may each build an instance. Each caller returns its own
                // local object, and the field keeps the last one stored.
                obj = new SVGAnimatedPathDataSupport.CallerIdImpl();
                SVGAnimatedPathDataSupport.callerId = (CallerID)obj;
            }
            return (CallerID)obj;
        }

        internal static int GetNumberOfItems(object target)
        {
            object obj = SVGAnimatedPathDataSupport.numberOfItemsHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, int>>(9,
                    "org.w3c.dom.svg.SVGPathSegList", "getNumberOfItems",
                    "()I", SVGAnimatedPathDataSupport.GetCallerId());
                // Publishes the resolved handle with a volatile write, so the handle is fully
                // stored before the field points at it. The read at the top of the method is a
                // plain field read.
                Volatile.Write<__IKVM.MH<object, int>>(
                    ref SVGAnimatedPathDataSupport.numberOfItemsHandle,
                    (__IKVM.MH<object, int>)obj);
            }
            // Invokes the handle on target as given. handlePathSegList passes its original list
            // argument here.
            return ((__IKVM.MH<object, int>)obj).Invoke(target);
        }

        /// <summary>
        /// Fetches the item at index through getItem. Its descriptor (I)L...; takes one int and
        /// returns an SVGPathSeg reference, typed here as object. No range check happens in this
        /// method; handlePathSegList only asks for indexes 0 to count - 1.
        /// </summary>
        internal static object GetItem(object target, int index)
        {
            object obj = SVGAnimatedPathDataSupport.itemHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, int, object>>(9,
                    "org.w3c.dom.svg.SVGPathSegList", "getItem",
                    "(I)Lorg.w3c.dom.svg.SVGPathSeg;",
                    SVGAnimatedPathDataSupport.GetCallerId());
                // The same volatile publication as numberOfItemsHandle. A racing thread may
                // perform its own lookup, but each call invokes the handle held in its local.
                Volatile.Write<__IKVM.MH<object, int, object>>(
                    ref SVGAnimatedPathDataSupport.itemHandle,
                    (__IKVM.MH<object, int, object>)obj);
            }
            return ((__IKVM.MH<object, int, object>)obj).Invoke(target, index);
        }

        /// <summary>
        /// Reads a segment's type code through getPathSegType. The descriptor ()S makes the result
        /// a short, which handlePathSegList switches on directly: 1 for close and 2 to 19 for the
        /// typed cases.
        /// </summary>
        internal static short GetPathSegType(object target)
        {
            object obj = SVGAnimatedPathDataSupport.pathSegTypeHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, short>>(9,
                    "org.w3c.dom.svg.SVGPathSeg", "getPathSegType", "()S",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, short>>(
                    ref SVGAnimatedPathDataSupport.pathSegTypeHandle,
                    (__IKVM.MH<object, short>)obj);
            }
            return ((__IKVM.MH<object, short>)obj).Invoke(target);
        }

        /// <summary>
        /// Resolves and caches the absolute moveto class that case 2 casts to, using the same lazy
        /// plain-assignment pattern as PathSegListClass.
        /// </summary>
        internal static Class MovetoAbsClass()
        {
            object obj = SVGAnimatedPathDataSupport.movetoAbsClass;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicClassLiteral(
                    "org.w3c.dom.svg.SVGPathSegMovetoAbs",
                    SVGAnimatedPathDataSupport.GetCallerId());
                SVGAnimatedPathDataSupport.movetoAbsClass = (Class)obj;
            }
            return (Class)obj;
        }

        /// <summary>
        /// Reads getX from an absolute moveto segment. The descriptor ()F means no arguments and a
        /// float result, matching MH&lt;object, float&gt;. The value becomes the first argument of
        /// h.movetoAbs.
        /// </summary>
        internal static float MovetoAbsX(object target)
        {
            object obj = SVGAnimatedPathDataSupport.movetoAbsXHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegMovetoAbs", "getX", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.movetoAbsXHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Reads getY from an absolute moveto segment for the second argument of h.movetoAbs. It
        /// has its own cache field, so the x and y lookups never share a handle.
        /// </summary>
        internal static float MovetoAbsY(object target)
        {
            object obj = SVGAnimatedPathDataSupport.movetoAbsYHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegMovetoAbs", "getY", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.movetoAbsYHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Resolves and caches the relative moveto class that case 3 casts to.
        /// </summary>
        internal static Class MovetoRelClass()
        {
            object obj = SVGAnimatedPathDataSupport.movetoRelClass;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicClassLiteral(
                    "org.w3c.dom.svg.SVGPathSegMovetoRel",
                    SVGAnimatedPathDataSupport.GetCallerId());
                SVGAnimatedPathDataSupport.movetoRelClass = (Class)obj;
            }
            return (Class)obj;
        }

        /// <summary>
        /// Binds getX against the relative moveto class name, so this handle is separate from
        /// movetoAbsXHandle even though the method name is the same. It supplies the first argument
        /// of h.movetoRel.
        /// </summary>
        internal static float MovetoRelX(object target)
        {
            object obj = SVGAnimatedPathDataSupport.movetoRelXHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegMovetoRel", "getX", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.movetoRelXHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Binds getY on the relative moveto class; it supplies the second argument of h.movetoRel.
        /// </summary>
        internal static float MovetoRelY(object target)
        {
            object obj = SVGAnimatedPathDataSupport.movetoRelYHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegMovetoRel", "getY", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.movetoRelYHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Resolves and caches the absolute lineto class that case 4 casts to.
        /// </summary>
        internal static Class LinetoAbsClass()
        {
            object obj = SVGAnimatedPathDataSupport.linetoAbsClass;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicClassLiteral(
                    "org.w3c.dom.svg.SVGPathSegLinetoAbs",
                    SVGAnimatedPathDataSupport.GetCallerId());
                SVGAnimatedPathDataSupport.linetoAbsClass = (Class)obj;
            }
            return (Class)obj;
        }

        /// <summary>
        /// x of an absolute lineto segment, the first argument of h.linetoAbs; resolved once and
        /// then invoked directly.
        /// </summary>
        internal static float LinetoAbsX(object target)
        {
            object obj = SVGAnimatedPathDataSupport.linetoAbsXHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegLinetoAbs", "getX", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.linetoAbsXHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// y of an absolute lineto segment, the second argument of h.linetoAbs.
        /// </summary>
        internal static float LinetoAbsY(object target)
        {
            object obj = SVGAnimatedPathDataSupport.linetoAbsYHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegLinetoAbs", "getY", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.linetoAbsYHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Resolves and caches the relative lineto class that case 5 casts to.
        /// </summary>
        internal static Class LinetoRelClass()
        {
            object obj = SVGAnimatedPathDataSupport.linetoRelClass;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicClassLiteral(
                    "org.w3c.dom.svg.SVGPathSegLinetoRel",
                    SVGAnimatedPathDataSupport.GetCallerId());
                SVGAnimatedPathDataSupport.linetoRelClass = (Class)obj;
            }
            return (Class)obj;
        }

        /// <summary>
        /// x of a relative lineto segment, the first argument of h.linetoRel.
        /// </summary>
        internal static float LinetoRelX(object target)
        {
            object obj = SVGAnimatedPathDataSupport.linetoRelXHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegLinetoRel", "getX", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.linetoRelXHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// y of a relative lineto segment, the second argument of h.linetoRel.
        /// </summary>
        internal static float LinetoRelY(object target)
        {
            object obj = SVGAnimatedPathDataSupport.linetoRelYHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegLinetoRel", "getY", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.linetoRelYHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Resolves and caches the absolute cubic curve class that case 6 casts to.
        /// </summary>
        internal static Class CurvetoCubicAbsClass()
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicAbsClass;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicClassLiteral(
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicAbs",
                    SVGAnimatedPathDataSupport.GetCallerId());
                SVGAnimatedPathDataSupport.curvetoCubicAbsClass = (Class)obj;
            }
            return (Class)obj;
        }

        /// <summary>
        /// First control point x, the first of the six arguments to h.curvetoCubicAbs.
        /// </summary>
        internal static float CurvetoCubicAbsX1(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicAbsX1Handle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicAbs", "getX1", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoCubicAbsX1Handle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// First control point y, the second argument to h.curvetoCubicAbs.
        /// </summary>
        internal static float CurvetoCubicAbsY1(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicAbsY1Handle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicAbs", "getY1", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoCubicAbsY1Handle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Second control point x, bound to getX2; the third argument.
        /// </summary>
        internal static float CurvetoCubicAbsX2(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicAbsX2Handle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicAbs", "getX2", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoCubicAbsX2Handle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Second control point y, bound to getY2; the fourth argument.
        /// </summary>
        internal static float CurvetoCubicAbsY2(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicAbsY2Handle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicAbs", "getY2", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoCubicAbsY2Handle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// End point x, bound to getX rather than an indexed getter; the fifth argument.
        /// </summary>
        internal static float CurvetoCubicAbsX(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicAbsXHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicAbs", "getX", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoCubicAbsXHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// End point y, the sixth and last argument to h.curvetoCubicAbs.
        /// </summary>
        internal static float CurvetoCubicAbsY(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicAbsYHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicAbs", "getY", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoCubicAbsYHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Resolves and caches the relative cubic curve class that case 7 casts to.
        /// </summary>
        internal static Class CurvetoCubicRelClass()
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicRelClass;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicClassLiteral(
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicRel",
                    SVGAnimatedPathDataSupport.GetCallerId());
                SVGAnimatedPathDataSupport.curvetoCubicRelClass = (Class)obj;
            }
            return (Class)obj;
        }

        /// <summary>
        /// First control point x of a relative cubic segment, the first argument to
        /// h.curvetoCubicRel.
        /// </summary>
        internal static float CurvetoCubicRelX1(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicRelX1Handle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicRel", "getX1", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoCubicRelX1Handle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// First control point y, the second argument to h.curvetoCubicRel.
        /// </summary>
        internal static float CurvetoCubicRelY1(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicRelY1Handle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicRel", "getY1", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoCubicRelY1Handle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Second control point x, the third argument.
        /// </summary>
        internal static float CurvetoCubicRelX2(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicRelX2Handle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicRel", "getX2", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoCubicRelX2Handle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Second control point y, the fourth argument.
        /// </summary>
        internal static float CurvetoCubicRelY2(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicRelY2Handle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicRel", "getY2", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoCubicRelY2Handle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// End point x, the fifth argument.
        /// </summary>
        internal static float CurvetoCubicRelX(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicRelXHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicRel", "getX", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoCubicRelXHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// End point y, the sixth argument to h.curvetoCubicRel.
        /// </summary>
        internal static float CurvetoCubicRelY(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicRelYHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicRel", "getY", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoCubicRelYHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Resolves and caches the absolute quadratic curve class that case 8 casts to.
        /// </summary>
        internal static Class CurvetoQuadraticAbsClass()
        {
            object obj = SVGAnimatedPathDataSupport.curvetoQuadraticAbsClass;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicClassLiteral(
                    "org.w3c.dom.svg.SVGPathSegCurvetoQuadraticAbs",
                    SVGAnimatedPathDataSupport.GetCallerId());
                SVGAnimatedPathDataSupport.curvetoQuadraticAbsClass = (Class)obj;
            }
            return (Class)obj;
        }

        /// <summary>
        /// Control point x, the first of the four arguments to h.curvetoQuadraticAbs.
        /// </summary>
        internal static float CurvetoQuadraticAbsX1(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoQuadraticAbsX1Handle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoQuadraticAbs", "getX1",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoQuadraticAbsX1Handle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Control point y, the second argument.
        /// </summary>
        internal static float CurvetoQuadraticAbsY1(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoQuadraticAbsY1Handle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoQuadraticAbs", "getY1",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoQuadraticAbsY1Handle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// End point x, the third argument.
        /// </summary>
        internal static float CurvetoQuadraticAbsX(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoQuadraticAbsXHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoQuadraticAbs", "getX",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoQuadraticAbsXHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// End point y, the fourth argument to h.curvetoQuadraticAbs.
        /// </summary>
        internal static float CurvetoQuadraticAbsY(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoQuadraticAbsYHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoQuadraticAbs", "getY",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoQuadraticAbsYHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Resolves and caches the relative quadratic curve class that case 9 casts to.
        /// </summary>
        internal static Class CurvetoQuadraticRelClass()
        {
            object obj = SVGAnimatedPathDataSupport.curvetoQuadraticRelClass;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicClassLiteral(
                    "org.w3c.dom.svg.SVGPathSegCurvetoQuadraticRel",
                    SVGAnimatedPathDataSupport.GetCallerId());
                SVGAnimatedPathDataSupport.curvetoQuadraticRelClass = (Class)obj;
            }
            return (Class)obj;
        }

        /// <summary>
        /// Control point x of a relative quadratic segment, the first argument to
        /// h.curvetoQuadraticRel.
        /// </summary>
        internal static float CurvetoQuadraticRelX1(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoQuadraticRelX1Handle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoQuadraticRel", "getX1",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoQuadraticRelX1Handle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Control point y, the second argument.
        /// </summary>
        internal static float CurvetoQuadraticRelY1(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoQuadraticRelY1Handle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoQuadraticRel", "getY1",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoQuadraticRelY1Handle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// End point x, the third argument.
        /// </summary>
        internal static float CurvetoQuadraticRelX(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoQuadraticRelXHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoQuadraticRel", "getX",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoQuadraticRelXHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// End point y, the fourth argument to h.curvetoQuadraticRel.
        /// </summary>
        internal static float CurvetoQuadraticRelY(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoQuadraticRelYHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoQuadraticRel", "getY",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoQuadraticRelYHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Resolves and caches the absolute arc class that case 10 casts to.
        /// </summary>
        internal static Class ArcAbsClass()
        {
            object obj = SVGAnimatedPathDataSupport.arcAbsClass;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicClassLiteral(
                    "org.w3c.dom.svg.SVGPathSegArcAbs",
                    SVGAnimatedPathDataSupport.GetCallerId());
                SVGAnimatedPathDataSupport.arcAbsClass = (Class)obj;
            }
            return (Class)obj;
        }

        /// <summary>
        /// First radius via getR1, the first of the seven arguments to h.arcAbs.
        /// </summary>
        internal static float ArcAbsR1(object target)
        {
            object obj = SVGAnimatedPathDataSupport.arcAbsR1Handle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegArcAbs", "getR1", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.arcAbsR1Handle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Second radius via getR2, the second argument to h.arcAbs.
        /// </summary>
        internal static float ArcAbsR2(object target)
        {
            object obj = SVGAnimatedPathDataSupport.arcAbsR2Handle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegArcAbs", "getR2", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.arcAbsR2Handle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Rotation angle via getAngle, the third argument; it is passed on as read, with no unit
        /// conversion here.
        /// </summary>
        internal static float ArcAbsAngle(object target)
        {
            object obj = SVGAnimatedPathDataSupport.arcAbsAngleHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegArcAbs", "getAngle", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.arcAbsAngleHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Large-arc flag via getLargeArcFlag. The descriptor ()Z makes this handle return bool
        /// rather than float. It is the fourth argument to h.arcAbs.
        /// </summary>
        internal static bool ArcAbsLargeArcFlag(object target)
        {
            object obj = SVGAnimatedPathDataSupport.arcAbsLargeArcFlagHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, bool>>(9,
                    "org.w3c.dom.svg.SVGPathSegArcAbs", "getLargeArcFlag",
                    "()Z", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, bool>>(
                    ref SVGAnimatedPathDataSupport.arcAbsLargeArcFlagHandle,
                    (__IKVM.MH<object, bool>)obj);
            }
            return ((__IKVM.MH<object, bool>)obj).Invoke(target);
        }

        /// <summary>
        /// Sweep flag via getSweepFlag, also ()Z and bool; the fifth argument.
        /// </summary>
        internal static bool ArcAbsSweepFlag(object target)
        {
            object obj = SVGAnimatedPathDataSupport.arcAbsSweepFlagHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, bool>>(9,
                    "org.w3c.dom.svg.SVGPathSegArcAbs", "getSweepFlag", "()Z",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, bool>>(
                    ref SVGAnimatedPathDataSupport.arcAbsSweepFlagHandle,
                    (__IKVM.MH<object, bool>)obj);
            }
            return ((__IKVM.MH<object, bool>)obj).Invoke(target);
        }

        /// <summary>
        /// End point x, the sixth argument to h.arcAbs.
        /// </summary>
        internal static float ArcAbsX(object target)
        {
            object obj = SVGAnimatedPathDataSupport.arcAbsXHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegArcAbs", "getX", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.arcAbsXHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// End point y, the seventh and last argument to h.arcAbs.
        /// </summary>
        internal static float ArcAbsY(object target)
        {
            object obj = SVGAnimatedPathDataSupport.arcAbsYHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegArcAbs", "getY", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.arcAbsYHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Resolves and caches the relative arc class that case 11 casts to.
        /// </summary>
        internal static Class ArcRelClass()
        {
            object obj = SVGAnimatedPathDataSupport.arcRelClass;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicClassLiteral(
                    "org.w3c.dom.svg.SVGPathSegArcRel",
                    SVGAnimatedPathDataSupport.GetCallerId());
                SVGAnimatedPathDataSupport.arcRelClass = (Class)obj;
            }
            return (Class)obj;
        }

        /// <summary>
        /// First radius of a relative arc, the first argument to h.arcRel.
        /// </summary>
        internal static float ArcRelR1(object target)
        {
            object obj = SVGAnimatedPathDataSupport.arcRelR1Handle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegArcRel", "getR1", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.arcRelR1Handle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Second radius, the second argument to h.arcRel.
        /// </summary>
        internal static float ArcRelR2(object target)
        {
            object obj = SVGAnimatedPathDataSupport.arcRelR2Handle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegArcRel", "getR2", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.arcRelR2Handle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Rotation angle, the third argument to h.arcRel.
        /// </summary>
        internal static float ArcRelAngle(object target)
        {
            object obj = SVGAnimatedPathDataSupport.arcRelAngleHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegArcRel", "getAngle", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.arcRelAngleHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Large-arc flag, read through a bool handle; the fourth argument to h.arcRel.
        /// </summary>
        internal static bool ArcRelLargeArcFlag(object target)
        {
            object obj = SVGAnimatedPathDataSupport.arcRelLargeArcFlagHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, bool>>(9,
                    "org.w3c.dom.svg.SVGPathSegArcRel",
                    "getLargeArcFlag", "()Z", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, bool>>(
                    ref SVGAnimatedPathDataSupport.arcRelLargeArcFlagHandle,
                    (__IKVM.MH<object, bool>)obj);
            }
            return ((__IKVM.MH<object, bool>)obj).Invoke(target);
        }

        /// <summary>
        /// Sweep flag, read through a bool handle; the fifth argument.
        /// </summary>
        internal static bool ArcRelSweepFlag(object target)
        {
            object obj = SVGAnimatedPathDataSupport.arcRelSweepFlagHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, bool>>(9,
                    "org.w3c.dom.svg.SVGPathSegArcRel", "getSweepFlag", "()Z",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, bool>>(
                    ref SVGAnimatedPathDataSupport.arcRelSweepFlagHandle,
                    (__IKVM.MH<object, bool>)obj);
            }
            return ((__IKVM.MH<object, bool>)obj).Invoke(target);
        }

        /// <summary>
        /// End point x, the sixth argument.
        /// </summary>
        internal static float ArcRelX(object target)
        {
            object obj = SVGAnimatedPathDataSupport.arcRelXHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegArcRel", "getX", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.arcRelXHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// End point y, the seventh argument to h.arcRel.
        /// </summary>
        internal static float ArcRelY(object target)
        {
            object obj = SVGAnimatedPathDataSupport.arcRelYHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegArcRel", "getY", "()F",
                    SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.arcRelYHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Resolves and caches the absolute horizontal line class that case 12 casts to.
        /// </summary>
        internal static Class LinetoHorizontalAbsClass()
        {
            object obj = SVGAnimatedPathDataSupport.linetoHorizontalAbsClass;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicClassLiteral(
                    "org.w3c.dom.svg.SVGPathSegLinetoHorizontalAbs",
                    SVGAnimatedPathDataSupport.GetCallerId());
                SVGAnimatedPathDataSupport.linetoHorizontalAbsClass = (Class)obj;
            }
            return (Class)obj;
        }

        /// <summary>
        /// The only value of an absolute horizontal line, passed as the sole argument to
        /// h.linetoHorizontalAbs.
        /// </summary>
        internal static float LinetoHorizontalAbsX(object target)
        {
            object obj = SVGAnimatedPathDataSupport.linetoHorizontalAbsXHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegLinetoHorizontalAbs", "getX",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.linetoHorizontalAbsXHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Resolves and caches the relative horizontal line class that case 13 casts to.
        /// </summary>
        internal static Class LinetoHorizontalRelClass()
        {
            object obj = SVGAnimatedPathDataSupport.linetoHorizontalRelClass;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicClassLiteral(
                    "org.w3c.dom.svg.SVGPathSegLinetoHorizontalRel",
                    SVGAnimatedPathDataSupport.GetCallerId());
                SVGAnimatedPathDataSupport.linetoHorizontalRelClass = (Class)obj;
            }
            return (Class)obj;
        }

        /// <summary>
        /// The single x value of a relative horizontal line, the sole argument to
        /// h.linetoHorizontalRel.
        /// </summary>
        internal static float LinetoHorizontalRelX(object target)
        {
            object obj = SVGAnimatedPathDataSupport.linetoHorizontalRelXHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegLinetoHorizontalRel", "getX",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.linetoHorizontalRelXHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Resolves and caches the absolute vertical line class that case 14 casts to.
        /// </summary>
        internal static Class LinetoVerticalAbsClass()
        {
            object obj = SVGAnimatedPathDataSupport.linetoVerticalAbsClass;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicClassLiteral(
                    "org.w3c.dom.svg.SVGPathSegLinetoVerticalAbs",
                    SVGAnimatedPathDataSupport.GetCallerId());
                SVGAnimatedPathDataSupport.linetoVerticalAbsClass = (Class)obj;
            }
            return (Class)obj;
        }

        /// <summary>
        /// Binds getY, the only value of an absolute vertical line; it is passed alone to
        /// h.linetoVerticalAbs.
        /// </summary>
        internal static float LinetoVerticalAbsY(object target)
        {
            object obj = SVGAnimatedPathDataSupport.linetoVerticalAbsYHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegLinetoVerticalAbs", "getY",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.linetoVerticalAbsYHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Resolves and caches the relative vertical line class that case 15 casts to.
        /// </summary>
        internal static Class LinetoVerticalRelClass()
        {
            object obj = SVGAnimatedPathDataSupport.linetoVerticalRelClass;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicClassLiteral(
                    "org.w3c.dom.svg.SVGPathSegLinetoVerticalRel",
                    SVGAnimatedPathDataSupport.GetCallerId());
                SVGAnimatedPathDataSupport.linetoVerticalRelClass = (Class)obj;
            }
            return (Class)obj;
        }

        /// <summary>
        /// The single y value of a relative vertical line, the sole argument to
        /// h.linetoVerticalRel.
        /// </summary>
        internal static float LinetoVerticalRelY(object target)
        {
            object obj = SVGAnimatedPathDataSupport.linetoVerticalRelYHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegLinetoVerticalRel", "getY",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.linetoVerticalRelYHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Resolves and caches the absolute smooth cubic class that case 16 casts to.
        /// </summary>
        internal static Class CurvetoCubicSmoothAbsClass()
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicSmoothAbsClass;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicClassLiteral(
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicSmoothAbs",
                    SVGAnimatedPathDataSupport.GetCallerId());
                SVGAnimatedPathDataSupport.curvetoCubicSmoothAbsClass = (Class)obj;
            }
            return (Class)obj;
        }

        /// <summary>
        /// Second control point x, bound to getX2; the first argument to h.curvetoCubicSmoothAbs
        /// because no first control point is read for this type.
        /// </summary>
        internal static float CurvetoCubicSmoothAbsX2(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicSmoothAbsX2Handle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicSmoothAbs", "getX2",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoCubicSmoothAbsX2Handle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Second control point y, the second argument.
        /// </summary>
        internal static float CurvetoCubicSmoothAbsY2(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicSmoothAbsY2Handle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicSmoothAbs", "getY2",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoCubicSmoothAbsY2Handle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// End point x, the third argument.
        /// </summary>
        internal static float CurvetoCubicSmoothAbsX(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicSmoothAbsXHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicSmoothAbs", "getX",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoCubicSmoothAbsXHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// End point y, the fourth argument to h.curvetoCubicSmoothAbs.
        /// </summary>
        internal static float CurvetoCubicSmoothAbsY(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicSmoothAbsYHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicSmoothAbs", "getY",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoCubicSmoothAbsYHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Resolves and caches the relative smooth cubic class that case 17 casts to.
        /// </summary>
        internal static Class CurvetoCubicSmoothRelClass()
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicSmoothRelClass;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicClassLiteral(
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicSmoothRel",
                    SVGAnimatedPathDataSupport.GetCallerId());
                SVGAnimatedPathDataSupport.curvetoCubicSmoothRelClass = (Class)obj;
            }
            return (Class)obj;
        }

        /// <summary>
        /// Second control point x of a relative smooth cubic, the first argument to
        /// h.curvetoCubicSmoothRel.
        /// </summary>
        internal static float CurvetoCubicSmoothRelX2(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicSmoothRelX2Handle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicSmoothRel", "getX2",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoCubicSmoothRelX2Handle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Second control point y, the second argument.
        /// </summary>
        internal static float CurvetoCubicSmoothRelY2(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicSmoothRelY2Handle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicSmoothRel", "getY2",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoCubicSmoothRelY2Handle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// End point x, the third argument.
        /// </summary>
        internal static float CurvetoCubicSmoothRelX(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicSmoothRelXHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicSmoothRel", "getX",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoCubicSmoothRelXHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// End point y, the fourth argument to h.curvetoCubicSmoothRel.
        /// </summary>
        internal static float CurvetoCubicSmoothRelY(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoCubicSmoothRelYHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoCubicSmoothRel", "getY",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoCubicSmoothRelYHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Resolves and caches the absolute smooth quadratic class that case 18 casts to.
        /// </summary>
        internal static Class CurvetoQuadraticSmoothAbsClass()
        {
            object obj = SVGAnimatedPathDataSupport.curvetoQuadraticSmoothAbsClass;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicClassLiteral(
                    "org.w3c.dom.svg.SVGPathSegCurvetoQuadraticSmoothAbs",
                    SVGAnimatedPathDataSupport.GetCallerId());
                SVGAnimatedPathDataSupport.curvetoQuadraticSmoothAbsClass = (Class)obj;
            }
            return (Class)obj;
        }

        /// <summary>
        /// End point x, the first of the only two arguments to h.curvetoQuadraticSmoothAbs.
        /// </summary>
        internal static float CurvetoQuadraticSmoothAbsX(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoQuadraticSmoothAbsXHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoQuadraticSmoothAbs", "getX",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoQuadraticSmoothAbsXHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// End point y, the second argument to h.curvetoQuadraticSmoothAbs.
        /// </summary>
        internal static float CurvetoQuadraticSmoothAbsY(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoQuadraticSmoothAbsYHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoQuadraticSmoothAbs", "getY",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoQuadraticSmoothAbsYHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Resolves and caches the relative smooth quadratic class that case 19 casts to.
        /// </summary>
        internal static Class CurvetoQuadraticSmoothRelClass()
        {
            object obj = SVGAnimatedPathDataSupport.curvetoQuadraticSmoothRelClass;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicClassLiteral(
                    "org.w3c.dom.svg.SVGPathSegCurvetoQuadraticSmoothRel",
                    SVGAnimatedPathDataSupport.GetCallerId());
                SVGAnimatedPathDataSupport.curvetoQuadraticSmoothRelClass = (Class)obj;
            }
            return (Class)obj;
        }

        /// <summary>
        /// End point x of a relative smooth quadratic, the first argument to
        /// h.curvetoQuadraticSmoothRel.
        /// </summary>
        internal static float CurvetoQuadraticSmoothRelX(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoQuadraticSmoothRelXHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoQuadraticSmoothRel", "getX",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoQuadraticSmoothRelXHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// End point y, the second argument to h.curvetoQuadraticSmoothRel.
        /// </summary>
        internal static float CurvetoQuadraticSmoothRelY(object target)
        {
            object obj = SVGAnimatedPathDataSupport.curvetoQuadraticSmoothRelYHandle;
            if (obj == null)
            {
                obj = __IKVM.ByteCodeHelper.DynamicBinderMemberLookup<__IKVM.MH<object, float>>(9,
                    "org.w3c.dom.svg.SVGPathSegCurvetoQuadraticSmoothRel", "getY",
                    "()F", SVGAnimatedPathDataSupport.GetCallerId());
                Volatile.Write<__IKVM.MH<object, float>>(
                    ref SVGAnimatedPathDataSupport.curvetoQuadraticSmoothRelYHandle,
                    (__IKVM.MH<object, float>)obj);
            }
            return ((__IKVM.MH<object, float>)obj).Invoke(target);
        }

        /// <summary>
        /// Sealed subclass of CallerID that declares no members of its own. GetCallerId builds the
        /// cached instance that every lookup in the enclosing class receives.
        /// </summary>
        private sealed class CallerIdImpl : CallerID
        {
            /// <summary>
            /// Internal constructor, so instances come only from code in this assembly, such as
            /// GetCallerId.
            /// </summary>
            internal CallerIdImpl() : base()
            {
            }
        }
    }
}
