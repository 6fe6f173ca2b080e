// Stand-in for Revit's geometry classes (XYZ, Transform, Line): see README. Plain vector maths in feet.
using System;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public XYZ() : this(0, 0, 0) { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);
        public XYZ Add(XYZ p) => new XYZ(X + p.X, Y + p.Y, Z + p.Z);
        public XYZ Subtract(XYZ p) => new XYZ(X - p.X, Y - p.Y, Z - p.Z);
        public XYZ Multiply(double f) => new XYZ(X * f, Y * f, Z * f);
        public XYZ Negate() => Multiply(-1);
        public double DotProduct(XYZ p) => X * p.X + Y * p.Y + Z * p.Z;
        public XYZ CrossProduct(XYZ p) => new XYZ(Y * p.Z - Z * p.Y, Z * p.X - X * p.Z, X * p.Y - Y * p.X);
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public bool IsZeroLength() => GetLength() < 1e-9;
        public XYZ Normalize() { double l = GetLength(); return l < 1e-12 ? Zero : Multiply(1 / l); }
        public double DistanceTo(XYZ p) => Subtract(p).GetLength();
        public double AngleTo(XYZ p)
        {
            double c = Normalize().DotProduct(p.Normalize());
            return Math.Acos(Math.Max(-1, Math.Min(1, c)));
        }
        public bool IsAlmostEqualTo(XYZ p, double tolerance) =>
            Math.Abs(X - p.X) <= tolerance && Math.Abs(Y - p.Y) <= tolerance && Math.Abs(Z - p.Z) <= tolerance;
        public override string ToString() => FormattableString.Invariant($"({X:0.######}, {Y:0.######}, {Z:0.######})");
    }

    /// <summary>An origin and three axes; maps local points and vectors to the model.</summary>
    public class Transform
    {
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;
        public static Transform CreateTranslation(XYZ v) => new Transform { Origin = v };
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ point)
        {
            // Rodrigues' rotation of each basis vector, then the origin chosen so that point stays put.
            XYZ k = axis.Normalize();
            Func<XYZ, XYZ> rot = v => v.Multiply(Math.Cos(angle)).Add(k.CrossProduct(v).Multiply(Math.Sin(angle)))
                                       .Add(k.Multiply(k.DotProduct(v) * (1 - Math.Cos(angle))));
            var t = new Transform { BasisX = rot(XYZ.BasisX), BasisY = rot(XYZ.BasisY), BasisZ = rot(XYZ.BasisZ) };
            t.Origin = point.Subtract(t.OfVector(point));
            return t;
        }
        public XYZ OfVector(XYZ v) => BasisX.Multiply(v.X).Add(BasisY.Multiply(v.Y)).Add(BasisZ.Multiply(v.Z));
        public XYZ OfPoint(XYZ p) => Origin.Add(OfVector(p));
        public Transform Multiply(Transform right) => new Transform
        {
            Origin = OfPoint(right.Origin), BasisX = OfVector(right.BasisX),
            BasisY = OfVector(right.BasisY), BasisZ = OfVector(right.BasisZ)
        };
        /// <summary>
        /// Revit's Inverse also inverts scaled transforms, but this transpose is the inverse only
        /// while the three axes are orthonormal.
        /// </summary>
        public Transform Inverse
        {
            get
            {
                // The axes stay orthonormal under rotations and moves, so the inverse is the transpose.
                var t = new Transform
                {
                    BasisX = new XYZ(BasisX.X, BasisY.X, BasisZ.X),
                    BasisY = new XYZ(BasisX.Y, BasisY.Y, BasisZ.Y),
                    BasisZ = new XYZ(BasisX.Z, BasisY.Z, BasisZ.Z)
                };
                t.Origin = t.OfVector(Origin).Negate();
                return t;
            }
        }
    }

    public abstract class GeometryObject { }

    public abstract class Face : GeometryObject { }

    /// <summary>A picked plane face: its point and normal.</summary>
    public class PlanarFace : Face
    {
        public XYZ Origin { get; internal set; }
        public XYZ FaceNormal { get; internal set; }
    }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
    }

    public class Line : Curve
    {
        readonly XYZ p0, p1;
        Line(XYZ a, XYZ b) { p0 = a; p1 = b; }
        /// <summary>
        /// Revit refuses any line shorter than the application's ShortCurveTolerance. This stub
        /// only refuses endpoints within 1e-6 of each other on every axis, so it makes short lines
        /// that Revit rejects.
        /// </summary>
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            if (endpoint1.IsAlmostEqualTo(endpoint2, 1e-6))
                throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance.");
            return new Line(endpoint1, endpoint2);
        }
        /// <summary>
        /// Revit throws for an index other than 0 or 1, while this stub gives the second endpoint
        /// for any nonzero index.
        /// </summary>
        public override XYZ GetEndPoint(int index) => index == 0 ? p0 : p1;
        public XYZ Origin => p0;
        public XYZ Direction => p1.Subtract(p0).Normalize();
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.ApplicationException { public ApplicationException(string m) : base(m) { } }
    public class ArgumentException : System.ArgumentException { public ArgumentException(string m) : base(m) { } }
    public class ArgumentsInconsistentException : ArgumentException { public ArgumentsInconsistentException(string m) : base(m) { } }
    public class InvalidOperationException : System.InvalidOperationException { public InvalidOperationException(string m) : base(m) { } }
    public class ModificationOutsideTransactionException : InvalidOperationException
    {
        public ModificationOutsideTransactionException() : base("Attempt to modify the model outside of transaction.") { }
    }
    /// <summary>Thrown when the user cancels a pick.</summary>
    public class OperationCanceledException : ApplicationException
    {
        public OperationCanceledException() : base("The user aborted the pick operation.") { }
    }
}
