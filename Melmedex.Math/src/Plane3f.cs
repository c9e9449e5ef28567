using System;
using System.Collections.Generic;

namespace Melmedex.Math
{
    public struct Plane3f : ICloneable
    {
        public Vector3f Normal;
        public float D;

        public Plane3f(Vector3f normal, float d)
        {
            this.Normal = normal;
            this.Normal.Normalize();
            this.D = d;
        }

        public Plane3f(float a, float b, float c, float d)
        {
            this.Normal.X = a;
            this.Normal.Y = b;
            this.Normal.Z = c;
            float length = (float)System.Math.Sqrt(this.Normal.DotProduct(this.Normal));
            this.Normal.Normalize();
            this.D = length > 0 ? d / length : d;
        }

        public Plane3f(Vector3f normal, Vector3f point)
        {
            this.Normal = normal;
            this.Normal.Normalize();
            this.D = this.Normal.DotProduct(point);
        }

        public Plane3f(Vector3f point1, Vector3f point2, Vector3f point3)
        {
            this.Normal = Vector3f.Cross(point3 - point2, point1 - point2);
            this.Normal.Normalize();
            this.D = this.Normal.DotProduct(point2);
        }

        public Plane3f(Plane3f plane3)
        {
            this.Normal.X = plane3.A;
            this.Normal.Y = plane3.B;
            this.Normal.Z = plane3.C;
            this.D = plane3.D;
        }

        object ICloneable.Clone()
        {
            return new Plane3f(this);
        }

        public float A
        {
            get => this.Normal.X;

            set => this.Normal.X = value;
        }

        public float B
        {
            get
            {
                return this.Normal.Y;
            }

            set
            {
                this.Normal.Y = value;
            }
        }

        public float C
        {
            get
            {
                return this.Normal.Z;
            }

            set
            {
                this.Normal.Z = value;
            }
        }

        public float GetDistanceTo(Vector3f point)
        {
            return this.Normal.DotProduct(point) - this.D;
        }

        public Vector3f ProjectTo(Vector3f point)
        {
            return point + (this.D - this.Normal.DotProduct(point)) * this.Normal;
        }

        public int IntersectWith(out Vector3f intersectionPoint, Vector3f point1, Vector3f point2)
        {
            // Line: Pt = p1 + t*(p2-p1)
            // Plane: N*Pt = d  => N*p1 + t*N*(p2-p1) = d => t = (d - N*p1)/(N*(p2-p1))
            Vector3f vecP = point2 - point1;
            float denom = this.Normal.DotProduct(vecP);
            intersectionPoint = new Vector3f(0, 0, 1);
            if (denom != 0)
            {
                float t = (this.D - this.Normal.DotProduct(point1)) / denom;
                intersectionPoint = point1 + t * vecP;
                return 0;
            }
            else
            {
                return 1;
            }
        }

        // Given a polygon (as a set of vertices, and the containing plane (that contains the poly),
        // return a polygon inside the plane that represents the bottom part of the original polygon.
        public void ClipPolygon(ref List<Vector3f> poly)
        {
            List<Vector3f> newPoly = new List<Vector3f>(2 * poly.Count);

            int last = poly.Count - 1;

            Vector3f p1 = poly[last];
            float p1dist = this.GetDistanceTo(p1);

            for (int i = 0; i <= last; ++i)
            {
                Vector3f p2 = poly[i];
                float p2dist = this.GetDistanceTo(p2);

                //      +    +   <== P2
                //  +---+----+-----
                //      |    |\
                //      |    | \   New point
                //      |    |  \  created via
                //      | p2 |   \ clipping
                //      +    +    \
                //      |    |     --
                //      |    |      --
                //      |    |       --
                //      |    |
                //      | p1 |
                //      +    +
                //
                // Case 1: distance(p1) > 0 > distance(p2)
                //      Create a new point. Push only the new point
                // Case 2: distance(p1) > 0 && distance(p2) >= 0
                //      Do nothing, as p2 is inside. Just push p2
                // Case 3: distance(p1) == 0 (within tolerance) && distance(p2) >= 0
                //      Just push p2 without creating a new point
                // Case 4: distance(p1) < 0 < distance(p2)
                //      Create a new point. Push the new point and p2
                // Case 5: distance(p1) < 0 && distance(p2) == 0 (within tolerance)
                //      Do nothing, as p2 is inside. Just push p2
                // Case 6: distance(p1) < 0 && distance(p2) < 0
                //      Push nothing

                if (p1dist > 1e-06f) // p1 is outside
                {
                    if (p2dist >= -1e-06f)
                    {
                        // Current point is inside. I.e. Case 2
                        newPoly.Add(p2);
                    }
                    else
                    {
                        // Current point is outside (negative side). I.e. Case 1
                        // Newly clipped point is outside.
                        Vector3f p;
                        int error = this.IntersectWith(out p, p1, p2);
                        if (error == 0)
                        {
                            newPoly.Add(p);
                        }
                        else
                        {
                            // This should never happen (since p1-p2 isn't parallel with plane, which is guaranteed
                            // due to difference in signs of distance(p1) and distance(p2), but handle it anyway)
                            // Just add the current point.
                            newPoly.Add(p2);
                        }
                    }
                }
                else if (p1dist < -1e-06f)
                {
                    if (p2dist > 1e-06f) // Case 4
                    {
                        Vector3f p;
                        int error = this.IntersectWith(out p, p1, p2);
                        if (error == 0)
                        {
                            newPoly.Add(p);
                        }
                        else
                        {
                            newPoly.Add(p1);
                        }

                        newPoly.Add(p2);
                    }
                    else if (p2dist >= -1e-06f) // Case 5
                    {
                        newPoly.Add(p2);
                    }

                    // Case 6 does nothing, not necessarily a mistake.
                }
                else if (p2dist >= -1e-06f)
                {
                    newPoly.Add(p2);
                }

                p1 = p2;
                p1dist = p2dist;
            }

            if (newPoly.Count > 2)
            {
                poly.Clear();
                poly.AddRange(newPoly);
            }
            else
            {
                poly.Clear();
            }
        }

        public override string ToString()
        {
            return "[ Plane equation: " + this.Normal.ToString() + " * Pt = " + this.D + " ]";
        }
    }
}
