/*
 * Holds a 2D segment with a depth at each end and caches its midpoint and mid depth. Each setter
 * for an end point or end depth recomputes the matching cached value from both current ends. The
 * setters are private, so values are fixed once the constructor has assigned them.
 */
using Belretec.Dalretro.Domain;
using Autodesk.AutoCAD.Geometry;
using System;

namespace Belretec.Dalretro.CADServices.Lensing
{
    /// <summary>
    /// This class represents a line on which we can lens
    /// </summary>
    public class LensEdge : IDisposable
    {
        private Point2d _startPoint;
        private Point2d _endPoint;
        private Point2d _midPoint;
        private double _startPointDepth;
        private double _endPointDepth;
        private double _midPointDepth;

        public Node Node1 { get; set; }
        public Node Node2 { get; set; }

        public Point2d StartPoint
        {
            get => _startPoint;
            private set
            {
                _startPoint = value;
                // Averages both ends: start (2,4) and end (6,0) give (4,2); while the end is still
                // default, the result is only half the start.
                _midPoint = _startPoint.Add(_endPoint.GetAsVector()) / 2;
            }
        }
        public Point2d EndPoint
        {
            get => _endPoint;
            private set
            {
                _endPoint = value;
                _midPoint = _startPoint.Add(_endPoint.GetAsVector()) / 2;
            }
        }
        public Point2d MidPoint { get => _midPoint; }

        public double StartPointDepth
        {
            get => _startPointDepth;
            private set
            {
                _startPointDepth = value;
                // Same averaging for depth: end depths 3 and 5 give a mid depth of 4.
                _midPointDepth = (_startPointDepth + _endPointDepth) / 2;
            }
        }
        public double EndPointDepth
        {
            get => _endPointDepth;
            private set
            {
                _endPointDepth = value;
                _midPointDepth = (_startPointDepth + _endPointDepth) / 2;
            }
        }
        public double MidPointDepth { get => _midPointDepth; }

        public LensEdge(Node node1, Point2d startPoint, Point2d endPoint, double startPointDepth, double endPointDepth)
        {
            Node1 = node1;
            // Start is assigned before end, so the midpoint and mid depth are right only after
            // both setters run; Node2 is left null here.
            StartPoint = startPoint;
            EndPoint = endPoint;
            StartPointDepth = startPointDepth;
            EndPointDepth = endPointDepth;
        }

        #region IDisposable
        private bool _disposedValue;

        protected virtual void Dispose(bool isDisposing)
        {
            if (!_disposedValue)
            {
                // Only the node references are released; the flag turns repeated calls into
                // no-ops.
                Node1 = null;
                Node2 = null;

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
