// Stand-in for the CAD host's hatch entity: pattern or gradient fill of boundary loops taken from curves.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Pattern and gradient settings are only stored, and each boundary loop is kept as 2D vertices
    /// with bulges in the hatch's plane, from which extents and transforms are worked out; no fill
    /// is ever generated here, unlike the host.
    /// </summary>
    public enum HatchPatternType
    {
        PreDefined = 1
    }

    [Flags]
    public enum HatchLoopTypes
    {
        Default = 0,
        Outermost = 16
    }

    public enum HatchObjectType
    {
        HatchObject,
        GradientObject
    }

    public enum GradientPatternType
    {
        PreDefinedGradient
    }

    public struct GradientColor
    {
        private Color _color;
        private float _value;

        public GradientColor(Color color, float value)
        {
            _color = color;
            _value = value;
        }

        public Color Color => _color;
    }

    // One boundary loop in the hatch's plane: its vertices with the bulges of the segments starting there.
    public class HatchLoop
    {
        internal HatchLoopTypes _loopType;
        internal List<Point2d> _points = new List<Point2d>();
        internal List<double> _bulges = new List<double>();
    }

    public class Hatch : Entity
    {
        private HatchObjectType _hatchObjectType = HatchObjectType.HatchObject;
        private string _patternName = "";
        private double _patternScale = 1;
        private double _patternAngle;
        private string _gradientName = "";
        private GradientColor[] _gradientColors = new GradientColor[0];
        private Color _backgroundColor;
        private bool _associative;
        private List<HatchLoop> _loops = new List<HatchLoop>();
        private Vector3d _normal = Vector3d.ZAxis;
        private double _elevation;

        public HatchObjectType HatchObjectType
        {
            get => _hatchObjectType;
            set
            {
                Touch();
                _hatchObjectType = value;
            }
        }

        public string PatternName => _patternName;

        public double PatternScale
        {
            get => _patternScale;
            set
            {
                Touch();
                _patternScale = value;
            }
        }

        public double PatternAngle
        {
            get => _patternAngle;
            set
            {
                Touch();
                _patternAngle = value;
            }
        }

        public bool Associative
        {
            get => _associative;
            set
            {
                Touch();
                _associative = value;
            }
        }

        public Color BackgroundColor
        {
            get => _backgroundColor;
            set
            {
                Touch();
                _backgroundColor = value;
            }
        }

        /// <summary>
        /// The pattern type is ignored and the name is only stored, while the host uses the type to
        /// tell predefined patterns from user-defined or custom ones.
        /// </summary>
        public void SetHatchPattern(HatchPatternType patType, string patName)
        {
            Touch();
            _hatchObjectType = HatchObjectType.HatchObject;
            _patternName = patName ?? throw new ArgumentNullException(nameof(patName));
        }

        /// <summary>
        /// The gradient type is ignored here, unlike in the host.
        /// </summary>
        public void SetGradient(GradientPatternType gradType, string gradName)
        {
            Touch();
            _hatchObjectType = HatchObjectType.GradientObject;
            _gradientName = gradName;
        }

        public void SetGradientColors(GradientColor[] colors)
        {
            if (colors.Any(c => c.Color == null))
                throw new ArgumentNullException(nameof(colors));
            Touch();
            _gradientColors = colors.ToArray();
        }

        // A loop through the given curves one after the other, in the order given.
        public void AppendLoop(HatchLoopTypes loopType, ObjectIdCollection dbObjIds)
        {
            Touch();
            var loop = new HatchLoop { _loopType = loopType };
            var pieces = new List<Piece>();
            foreach (ObjectId id in dbObjIds)
                pieces.AddRange((id.Find() as Entity ?? throw new Runtime.Exception(ErrorStatus.NullObjectId)).Pieces(false));
            if (pieces.Count > 0 && !pieces[0].A.IsEqualTo(pieces[pieces.Count - 1].B))
                pieces.Add(new Piece(pieces[pieces.Count - 1].B, pieces[0].A));
            Plane ocs = CurveMath.Ocs(_normal);
            foreach (var piece in pieces)
            {
                Point3d p = CurveMath.ToOcs(ocs, piece.A);
                loop._points.Add(new Point2d(p.X, p.Y));
                loop._bulges.Add(piece.Bulge);
                if (_loops.Count == 0 && loop._points.Count == 1)
                    _elevation = p.Z;
            }
            _loops.Add(loop);
        }

        // The fill is drawn from the loops and the pattern whenever the hatch is shown; nothing is kept from it.
        public void EvaluateHatch(bool underestimateNumLines)
        {
        }

        public override Extents3d GeometricExtents
        {
            get
            {
                var pieces = _loops.SelectMany(l => CurveMath.PlanarPieces(l._points, l._bulges, true, _normal, _elevation)).ToList();
                if (pieces.Count == 0)
                    throw new Runtime.Exception(ErrorStatus.InvalidExtents);
                return CurveMath.Extents(pieces);
            }
        }

        public override void TransformBy(Matrix3d transform)
        {
            Touch();
            _patternScale *= CurveMath.Scale(transform, _normal);
            CurveMath.TransformPlanar(transform, ref _normal, ref _elevation, _loops.Select(l => ((IList<Point2d>)l._points, (IList<double>)l._bulges)));
        }
    }
}
