using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Melmedex.Math;

namespace Examples
{
    /// <summary>
    /// mono MathExample.exe plane X1 Y1 Z1 X2 Y2 Z2 X3 Y3 Z3 PX PY PZ   plane through three points; P's distance and projection
    /// mono MathExample.exe clip A B C D X1 Y1 Z1 X2 Y2 Z2 ...          polygon clipped by the plane A*x+B*y+C*z=D
    /// mono MathExample.exe transform DEG AX AY AZ TX TY TZ PX PY PZ    rotate about an axis, then translate; P transformed, the inverse
    /// mono MathExample.exe invert M0 ... M15                           inverse of a matrix given column by column
    /// </summary>
    public static class MathExample
    {
        public static int Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: MathExample.exe plane|clip|transform|invert NUMBERS...");
                return 2;
            }
            float[] n = args.Skip(1).Select(a => float.Parse(a, CultureInfo.InvariantCulture)).ToArray();
            switch (args[0])
            {
                case "plane":
                    Plane3f plane = new Plane3f(Point(n, 0), Point(n, 3), Point(n, 6));
                    Vector3f p = Point(n, 9);
                    Console.WriteLine("plane: normal {0}, D {1}", plane.Normal, plane.D);
                    Console.WriteLine("distance: {0}", plane.GetDistanceTo(p));
                    Console.WriteLine("projection: {0}", plane.ProjectTo(p));
                    return 0;
                case "clip":
                    Plane3f clipPlane = new Plane3f(n[0], n[1], n[2], n[3]);
                    List<Vector3f> poly = new List<Vector3f>();
                    for (int i = 4; i + 2 < n.Length; i += 3)
                        poly.Add(Point(n, i));
                    clipPlane.ClipPolygon(ref poly);
                    Console.WriteLine("clipped polygon: {0}", poly.Count == 0 ? "(removed)" : string.Join(" ", poly));
                    return 0;
                case "transform":
                    Matrix4x4f m = Matrix4x4f.CreateTranslate(n[4], n[5], n[6]) * Matrix4x4f.CreateRotate(Point(n, 1), (float)Trig.ConvertToRadians(n[0]));
                    Console.WriteLine("matrix:\n{0}", m);
                    Console.WriteLine("transformed point: {0}", m.Transform(Point(n, 7)));
                    return PrintInverse(m);
                case "invert":
                    return PrintInverse(new Matrix4x4f(n));
                default:
                    Console.Error.WriteLine("unknown command: " + args[0]);
                    return 2;
            }
        }

        private static Vector3f Point(float[] n, int i)
        {
            return new Vector3f(n[i], n[i + 1], n[i + 2]);
        }

        private static int PrintInverse(Matrix4x4f m)
        {
            Console.WriteLine("determinant: {0}", m.Determinant);
            Matrix4x4f inverse = new Matrix4x4f(m);
            if (inverse.Invert() != 0)
            {
                Console.WriteLine("inverse: none, the matrix is singular");
                return 1;
            }
            Console.WriteLine("inverse:\n{0}", inverse);
            return 0;
        }
    }
}
