/*
 * Checks the float math types by their results: Matrix4x4f construction, indexing, transforms,
 * products, inversion and printing; Plane3f construction, distances, intersection and polygon
 * clipping; and the tolerances of Compare and the conversions of Trig. Expected values are small
 * numbers worked by hand, so most comparisons allow only float rounding.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Melmedex.Math;
using NUnit.Framework;

namespace Prireza.Tests
{
    [TestFixture]
    public class Matrix4x4fTests
    {
        private static void AssertPoint(Vector3f actual, float x, float y, float z)
        {
            // Compares all three coordinates at once within 1e-5, which is enough for the rounding
            // in rotations and inverses.
            Assert.That(new[] { actual.X, actual.Y, actual.Z }, Is.EqualTo(new[] { x, y, z }).Within(1e-5f));
        }

        [Test]
        public void ConstructorsCopyEntriesColumnByColumn()
        {
            // Entries are stored column by column, index = row + 4 * column: entry 1 (value 2) is
            // row 1, column 0, and entry 4 (value 5) is row 0, column 1.
            float[] entries = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
            Matrix4x4f m = new Matrix4x4f(entries);
            Assert.That(m[1, 0], Is.EqualTo(2));
            Assert.That(m[0, 1], Is.EqualTo(5));
            Assert.That(m[7], Is.EqualTo(8));
            Matrix4x4f copy = new Matrix4x4f(m);
            copy[0] = 100;
            Assert.That(m[0], Is.EqualTo(1), "a copy owns its entries");
            // An array of 17 entries gives the identity, and a null source gives the same entries
            // as the default constructor.
            Assert.That((float[])new Matrix4x4f(new float[17]), Is.EqualTo((float[])Matrix4x4f.Identity), "too many entries give the identity");
            Assert.That((float[])new Matrix4x4f((Matrix4x4f)null), Is.EqualTo((float[])new Matrix4x4f()));
            Assert.That(m[16], Is.EqualTo(1), "an index out of range reads entry 0");
            // An out-of-range row also reads entry 0: m[4, 0] would be index 4 (value 5) but gives
            // 1.
            Assert.That(m[4, 0], Is.EqualTo(1));
            // The out-of-range write changes nothing, as the comparison with the original entries
            // shows.
            m[2, 9] = 50;
            Assert.That((float[])m, Is.EqualTo(entries));
        }

        [Test]
        public void RotationTurnsCounterClockwiseAboutItsAxisAsCreateSystemDoes()
        {
            // +90 degrees about z takes x to y: the same matrix as the system whose x axis is y and y axis is -x.
            Matrix4x4f rotate = Matrix4x4f.CreateRotate(new Vector3f(0, 0, 5), (float)Trig.ConvertToRadians(90));
            // The axis (0, 0, 5) is not unit length, yet the result equals the unit-axis system,
            // so its length does not affect the rotation.
            AssertPoint(rotate.Transform(new Vector3f(1, 0, 0)), 0, 1, 0);
            // CreateSystem takes the images of the x, y and z axes, here y, -x and z.
            Matrix4x4f system = Matrix4x4f.CreateSystem(new Vector3f(0, 1, 0), new Vector3f(-1, 0, 0), new Vector3f(0, 0, 1));
            Assert.That((float[])rotate, Is.EqualTo((float[])system).Within(1e-6f));
            // About the x axis, +90 degrees takes y to z.
            AssertPoint(Matrix4x4f.CreateRotate(new Vector3f(1, 0, 0), (float)Trig.ConvertToRadians(90)).Transform(new Vector3f(0, 1, 0)), 0, 0, 1);
        }

        [Test]
        public void ScaleTranslateAndMirrorTransformPoints()
        {
            AssertPoint(Matrix4x4f.CreateScale(2, 3, 4).Transform(new Vector3f(1, 1, 1)), 2, 3, 4);
            AssertPoint(Matrix4x4f.CreateTranslate(1, 2, 3).Transform(new Vector3f(1, 1, 1)), 2, 3, 4);
            // Mirror in the plane z = 2 (normal and D as Plane3f keeps them).
            AssertPoint(Matrix4x4f.CreateMirror(new Vector3f(0, 0, 1), 2).Transform(new Vector3f(1, 1, 5)), 1, 1, -1);
            Matrix4x4f m = Matrix4x4f.CreateTranslate(1, 0, 0);
            // Scale and Translate multiply on the right, so the last call acts on a point first:
            // (1,0,0) plus (1,0,0) is (2,0,0), scaling gives (4,0,0), then the first translation
            // gives (5,0,0).
            m.Scale(2, 2, 2);
            m.Translate(1, 0, 0);
            AssertPoint(m.Transform(new Vector3f(1, 0, 0)), 5, 0, 0);
        }

        [Test]
        public void ProductAppliesTheRightMatrixFirst()
        {
            Matrix4x4f t = Matrix4x4f.CreateTranslate(10, 0, 0);
            Matrix4x4f s = Matrix4x4f.CreateScale(2, 2, 2);
            // t * s scales first, so (1,1,1) becomes (2,2,2) and then x becomes 12; s * t
            // translates first to (11,1,1), and scaling then gives 22.
            AssertPoint((t * s).Transform(new Vector3f(1, 1, 1)), 12, 2, 2);
            AssertPoint((s * t).Transform(new Vector3f(1, 1, 1)), 22, 2, 2);
            Matrix4x4f m = new Matrix4x4f(s);
            // Multiply puts its argument on the right, so the result matches s * t.
            m.Multiply(t);
            Assert.That((float[])m, Is.EqualTo((float[])(s * t)));
            // Sum and difference work entry by entry: entry 0 is 1 + 2 = 3 and 1 - 2 = -1, and
            // entry 12, the x translation, is 10 - 0 = 10.
            Assert.That(((float[])(t + s))[0], Is.EqualTo(3));
            Assert.That(((float[])(t - s))[12], Is.EqualTo(10));
            Assert.That(((float[])(t - s))[0], Is.EqualTo(-1));
        }

        [Test]
        public void TransposeSwapsRowsAndColumns()
        {
            float[] entries = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
            Matrix4x4f m = new Matrix4x4f(entries);
            // After transposing, row r, column c holds what was stored at index c + 4r, which is
            // the former row c, column r.
            m.Transpose();
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    Assert.That(m[r, c], Is.EqualTo(entries[c + r * 4]));
        }

        [Test]
        public void DeterminantAndInverse()
        {
            Matrix4x4f m = Matrix4x4f.CreateTranslate(1, 2, 3) * Matrix4x4f.CreateRotate(new Vector3f(1, 1, 0), 0.7f) * Matrix4x4f.CreateScale(2, 3, 4);
            // The translation and the rotation each have determinant 1, so only the scale 2 * 3 *
            // 4 = 24 remains.
            Assert.That(m.Determinant, Is.EqualTo(24).Within(1e-4));
            Matrix4x4f inverse = new Matrix4x4f(m);
            // Invert works in place and returns 0 on success; inverting a copy keeps m for the
            // checks that follow.
            Assert.That(inverse.Invert(), Is.EqualTo(0));
            Assert.That((float[])(inverse * m), Is.EqualTo((float[])Matrix4x4f.Identity).Within(1e-5f));
            AssertPoint(inverse.Transform(m.Transform(new Vector3f(4, 5, 6))), 4, 5, 6);
            // A diagonal matrix gives the product of its diagonal, 2 * 3 * 4 * 5 = 120.
            Assert.That(new Matrix4x4f(new float[] { 2, 0, 0, 0, 0, 3, 0, 0, 0, 0, 4, 0, 0, 0, 0, 5 }).Determinant, Is.EqualTo(120));
        }

        [Test]
        public void SingularMatrixIsNotInverted()
        {
            Matrix4x4f singular = Matrix4x4f.CreateScale(1, 0, 1);
            Assert.That(singular.Determinant, Is.EqualTo(0));
            // A zero scale in y makes the determinant 0, and Invert reports this by returning 1.
            Assert.That(singular.Invert(), Is.EqualTo(1));
            Assert.That((float[])singular, Is.EqualTo((float[])Matrix4x4f.CreateScale(1, 0, 1)), "a failed inversion leaves the matrix as it was");
        }

        [Test]
        public void ToStringPrintsRows()
        {
            // The invariant culture fixes the number format, so the expected text does not depend
            // on the machine's culture.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // Each row is printed on its own line, so the translation 1, 2, 3 appears in the last
            // column.
            Assert.That(Matrix4x4f.CreateTranslate(1, 2, 3).ToString(),
                Is.EqualTo("| 1, 0, 0, 1 |\n| 0, 1, 0, 2 |\n| 0, 0, 1, 3 |\n| 0, 0, 0, 1 |"));
        }
    }

    [TestFixture]
    public class Plane3fTests
    {
        [Test]
        public void ConstructorsAgreeOnNormalAndD()
        {
            Plane3f fromPoints = new Plane3f(new Vector3f(0, 0, 2), new Vector3f(1, 0, 2), new Vector3f(0, 1, 2));
            // The plane stores a unit normal, with D such that A x + B y + C z = D holds on the
            // plane, here z = 2.
            Assert.That(new[] { fromPoints.A, fromPoints.B, fromPoints.C, fromPoints.D }, Is.EqualTo(new[] { 0f, 0f, 1f, 2f }));
            // A normal of length 3 is scaled to unit length, and D comes from the point (5, 5, 2),
            // whose z is 2.
            Plane3f fromNormal = new Plane3f(new Vector3f(0, 0, 3), new Vector3f(5, 5, 2));
            Plane3f fromCoefficients = new Plane3f(0, 0, 3, 6); // 3z = 6 is z = 2
            // When a normal and D are given, only the normal is scaled and D stays 2; the
            // coefficients 0, 0, 3, 6 are all divided by 3.
            Plane3f fromNormalAndD = new Plane3f(new Vector3f(0, 0, 3), 2);
            Plane3f copy = new Plane3f(fromNormal);
            foreach (Plane3f p in new[] { fromNormal, fromCoefficients, fromNormalAndD, copy })
                Assert.That(new[] { p.A, p.B, p.C, p.D }, Is.EqualTo(new[] { 0f, 0f, 1f, 2f }));
            Plane3f collinear = new Plane3f(new Vector3f(0, 0, 0), new Vector3f(1, 1, 1), new Vector3f(2, 2, 2));
            Assert.That(new[] { collinear.A, collinear.B, collinear.C }, Is.EqualTo(new[] { 0f, 0f, 0f }), "three collinear points give a zero normal");
            // The copy is independent, so changing it leaves the source as it was.
            copy.A = 7;
            Assert.That(fromNormal.A, Is.EqualTo(0));
        }

        [Test]
        public void DistanceIsSignedAndProjectionLiesOnThePlane()
        {
            Plane3f plane = new Plane3f(new Vector3f(0, 0, 1), 2);
            // Distance is signed along the normal: z = 5 lies 3 above the plane z = 2, and z = 0
            // lies 2 below it.
            Assert.That(plane.GetDistanceTo(new Vector3f(3, 4, 5)), Is.EqualTo(3));
            Assert.That(plane.GetDistanceTo(new Vector3f(3, 4, 0)), Is.EqualTo(-2));
            Vector3f projected = plane.ProjectTo(new Vector3f(3, 4, 5));
            Assert.That(new[] { projected.X, projected.Y, projected.Z }, Is.EqualTo(new[] { 3f, 4f, 2f }));
        }

        [Test]
        public void LineIntersectsUnlessParallel()
        {
            Plane3f plane = new Plane3f(new Vector3f(0, 0, 1), 2);
            Vector3f p;
            // The segment from z = 0 to z = 4 crosses z = 2 at (1, 1, 2), reported with result 0;
            // a segment lying in z = 0 is parallel and gives 1.
            Assert.That(plane.IntersectWith(out p, new Vector3f(1, 1, 0), new Vector3f(1, 1, 4)), Is.EqualTo(0));
            Assert.That(p.ToString(), Is.EqualTo(new Vector3f(1, 1, 2).ToString()));
            Assert.That(plane.IntersectWith(out p, new Vector3f(0, 0, 0), new Vector3f(1, 1, 0)), Is.EqualTo(1));
            Assert.That(new[] { p.X, p.Y, p.Z }, Is.EqualTo(new[] { 0f, 0f, 1f }));
        }

        private static List<Vector3f> Square()
        {
            return new List<Vector3f> { new Vector3f(0, 0, 0), new Vector3f(2, 0, 0), new Vector3f(2, 2, 0), new Vector3f(0, 2, 0) };
        }

        [Test]
        public void ClippingKeepsThePositiveSide()
        {
            List<Vector3f> poly = Square();
            // The plane x = -1 leaves the whole square, from x = 0 to 2, on the positive side, so
            // the square is unchanged.
            new Plane3f(1, 0, 0, -1).ClipPolygon(ref poly);
            Assert.That(poly, Is.EqualTo(Square()), "wholly on the kept side");

            poly = Square();
            new Plane3f(1, 0, 0, 1).ClipPolygon(ref poly);
            // The plane x = 1 cuts the square; the kept half starts at the new vertex (1, 0, 0)
            // and keeps the original order.
            Assert.That(poly, Is.EqualTo(new List<Vector3f> { new Vector3f(1, 0, 0), new Vector3f(2, 0, 0), new Vector3f(2, 2, 0), new Vector3f(1, 2, 0) }));

            poly = Square();
            new Plane3f(1, 0, 0, 2).ClipPolygon(ref poly);
            Assert.That(poly, Is.Empty, "only an edge touches the plane: removed");

            poly = Square();
            // With x = 5, every vertex lies on the negative side.
            new Plane3f(1, 0, 0, 5).ClipPolygon(ref poly);
            Assert.That(poly, Is.Empty);
        }
    }

    [TestFixture]
    public class CompareAndTrigTests
    {
        [Test]
        public void AbsoluteAndRelativeTolerances()
        {
            // The default absolute tolerance lies between 5e-11 and 2e-10, and a third argument
            // sets another one, here 0.1.
            Assert.That(Compare.EqualAbsolute(1.0, 1.0 + 5e-11), Is.True);
            Assert.That(Compare.EqualAbsolute(1.0, 1.0 + 2e-10), Is.False);
            Assert.That(Compare.EqualAbsolute(1.0, 1.05, 0.1), Is.True);
            // A difference of 50 on 1e12 passes, but 1e-12 against 2e-12 fails, so tiny values get
            // no absolute floor.
            Assert.That(Compare.EqualRelative(1e12, 1e12 + 50), Is.True);
            Assert.That(Compare.EqualRelative(1e-12, 2e-12), Is.False);
            Assert.That(Compare.EqualRelative(-2, 2, 3), Is.True);
            // Zero equals only zero: even 1e-30 differs from it.
            Assert.That(Compare.EqualRelative(0, 0), Is.True);
            Assert.That(Compare.EqualRelative(0, 1e-30), Is.False);
        }

        [Test]
        public void DegreesAndRadians()
        {
            // 180 degrees converts exactly to Trig.PI, while the way back is allowed a tolerance
            // of 1e-12.
            Assert.That(Trig.ConvertToRadians(180), Is.EqualTo(Trig.PI));
            Assert.That(Trig.ConvertToDegrees(Trig.TwoPI), Is.EqualTo(360).Within(1e-12));
        }
    }
}
