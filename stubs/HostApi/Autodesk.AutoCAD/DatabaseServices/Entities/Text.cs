// Stand-in for the CAD host's text entities (single-line text and multiline text); their size on paper is
// estimated from the character count and the text height.
using System;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Both text classes share this helper for their boxes and for carrying rotation, plane and
    /// height through a transform; the text style id is only stored, so font, width factor and
    /// oblique angle play no part, and in multiline contents only the paragraph break is read as
    /// formatting, other codes counting as characters, unlike the host.
    /// </summary>
    internal static class TextLayout
    {
        // Average character width as a share of the text height, and line spacing for multiline text.
        public const double CharWidth = 0.6, LineSpacing = 5.0 / 3;

        // Share of the width left of the anchor (0, ½, 1) for an attachment's left/centre/right.
        public static double Horizontal(AttachmentPoint a) => a.ToString().EndsWith("Left") ? 0 : a.ToString().EndsWith("Center") ? 0.5 : 1;

        // The box x in [0, width], y in [bottom, top] of the text's own frame at origin, in world coordinates.
        public static Extents3d Box(Point3d origin, double rotation, Vector3d normal, double width, double bottom, double top)
        {
            Vector3d x = CurveMath.DirectionAt(rotation, normal), y = normal.CrossProduct(x);
            var ext = new Extents3d();
            foreach (var (u, v) in new[] { (0, bottom), (width, bottom), (0, top), (width, top) })
                ext.AddPoint(origin + x * u + y * v);
            return ext;
        }

        // Position, in-plane rotation and height of text carried through a transform.
        public static void Transform(Matrix3d m, ref double rotation, ref Vector3d normal, ref double height)
        {
            Vector3d dir = CurveMath.DirectionAt(rotation, normal).TransformBy(m);
            normal = normal.TransformBy(m).GetNormal();
            rotation = CurveMath.AngleIn(dir, normal);
            height *= dir.Length;
        }
    }

    public class DBText : Entity
    {
        private Point3d _position;
        private Point3d _alignmentPoint;
        private double _height = 2.5;
        private double _rotation;
        private Vector3d _normal = Vector3d.ZAxis;
        private string _textString = "";
        private AttachmentPoint _justify = AttachmentPoint.BaseLeft;
        private ObjectId _textStyleId;
        private bool _isMirroredInX;

        // The text's start on its baseline.
        public Point3d Position
        {
            get => _position;
            set
            {
                Touch();
                _position = value;
            }
        }

        // Where a justified (not base-left) text is anchored.
        public Point3d AlignmentPoint
        {
            get => _alignmentPoint;
            set
            {
                Touch();
                _alignmentPoint = value;
            }
        }

        public double Height
        {
            get => _height;
            set
            {
                Touch();
                _height = value;
            }
        }

        public string TextString
        {
            get => _textString;
            set
            {
                Touch();
                _textString = value ?? "";
            }
        }

        public AttachmentPoint Justify
        {
            get => _justify;
            set
            {
                Touch();
                _justify = value;
            }
        }

        public ObjectId TextStyleId
        {
            get => _textStyleId;
            set
            {
                Touch();
                _textStyleId = value;
            }
        }

        /// <summary>
        /// Only stored: the alignment and the extents ignore it, while the host draws and measures
        /// the text mirrored.
        /// </summary>
        public bool IsMirroredInX
        {
            get => _isMirroredInX;
            set
            {
                Touch();
                _isMirroredInX = value;
            }
        }

        private double Width => _textString.Length * _height * TextLayout.CharWidth;

        // The baseline start that puts a justified text at its alignment point.
        private Point3d Origin()
        {
            if (_justify == AttachmentPoint.BaseLeft)
                return _position;
            string name = _justify.ToString();
            double up = name.StartsWith("Top") ? _height : name.StartsWith("Middle") ? _height / 2 : name.StartsWith("Bottom") ? -_height * 0.3 : 0;
            Vector3d x = CurveMath.DirectionAt(_rotation, _normal), y = _normal.CrossProduct(x);
            return _alignmentPoint - x * (Width * TextLayout.Horizontal(_justify)) - y * up;
        }

        /// <summary>
        /// The database argument is ignored; the host uses it in place of the text's own database.
        /// </summary>
        public void AdjustAlignment(Database alternateDatabaseToUse)
        {
            Touch();
            _position = Origin();
        }

        public override Extents3d GeometricExtents => TextLayout.Box(Origin(), _rotation, _normal, Width, -_height * 0.3, _height);

        public override void TransformBy(Matrix3d transform)
        {
            Touch();
            _position = _position.TransformBy(transform);
            _alignmentPoint = _alignmentPoint.TransformBy(transform);
            TextLayout.Transform(transform, ref _rotation, ref _normal, ref _height);
        }
    }

    public class MText : Entity
    {
        private string _contents = "";
        private Point3d _location;
        private AttachmentPoint _attachment = AttachmentPoint.TopLeft;
        private double _textHeight = 2.5;
        private double _rotation;
        private Vector3d _normal = Vector3d.ZAxis;
        private ObjectId _textStyleId;

        public string Contents
        {
            get => _contents;
            set
            {
                Touch();
                _contents = value ?? "";
            }
        }

        public Point3d Location
        {
            get => _location;
            set
            {
                Touch();
                _location = value;
            }
        }

        public AttachmentPoint Attachment
        {
            get => _attachment;
            set
            {
                Touch();
                _attachment = value;
            }
        }

        public double TextHeight
        {
            get => _textHeight;
            set
            {
                Touch();
                _textHeight = value;
            }
        }

        public double Rotation
        {
            get => _rotation;
            set
            {
                Touch();
                _rotation = value;
            }
        }

        public ObjectId TextStyleId
        {
            get => _textStyleId;
            set
            {
                Touch();
                _textStyleId = value;
            }
        }

        private string[] Lines => _contents.Split(new[] { "\\P", "\n" }, StringSplitOptions.None);

        private double ActualWidth => Lines.Max(l => l.Length) * _textHeight * TextLayout.CharWidth;

        private double ActualHeight => _textHeight * (1 + (Lines.Length - 1) * TextLayout.LineSpacing);

        public override Extents3d GeometricExtents
        {
            get
            {
                string name = _attachment.ToString();
                double w = ActualWidth, h = ActualHeight;
                double down = name.StartsWith("Top") ? 0 : name.StartsWith("Middle") ? h / 2 : h;
                Vector3d x = CurveMath.DirectionAt(_rotation, _normal);
                return TextLayout.Box(_location - x * (w * TextLayout.Horizontal(_attachment)), _rotation, _normal, w, down - h, down);
            }
        }

        public override void TransformBy(Matrix3d transform)
        {
            Touch();
            _location = _location.TransformBy(transform);
            TextLayout.Transform(transform, ref _rotation, ref _normal, ref _textHeight);
        }
    }
}
