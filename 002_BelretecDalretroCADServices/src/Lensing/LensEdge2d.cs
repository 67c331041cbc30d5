/*
 * Keeps a 2D segment between two nodes and caches its midpoint, which the public start and end
 * setters refresh, so moving either end keeps it current. Its end depths are independent settable
 * values that start at zero and feed no midpoint.
 */
using Belretec.Dalretro.Domain;
using Autodesk.AutoCAD.Geometry;
using System;

namespace Belretec.Dalretro.CADServices.Lensing
{
    /// <summary>
    /// This class represents a line on which we can lens on the 2D surface
    /// </summary>
    public class LensEdge2d : IDisposable
    {
        private Point2d _startPoint;
        private Point2d _endPoint;
        private Point2d _midPoint;

        public Node Node1 { get; set; }
        public Node Node2 { get; set; }

        public Point2d StartPoint
        {
            get => _startPoint;
            set
            {
                _startPoint = value;
                _midPoint = _startPoint.Add(_endPoint.GetAsVector()) / 2;
            }
        }
        public Point2d EndPoint
        {
            get => _endPoint;
            set
            {
                _endPoint = value;
                _midPoint = _startPoint.Add(_endPoint.GetAsVector()) / 2;
            }
        }
        public Point2d MidPoint { get => _midPoint; }

        public double StartPointDepth { get; set; }
        public double EndPointDepth { get; set; }

        /// <summary>
        /// Start is set before end, so the cached midpoint is correct only after both assignments;
        /// Node2 stays null until a caller sets it.
        /// </summary>
        public LensEdge2d(Node node1, Point2d startPoint, Point2d endPoint)
        {
            Node1 = node1;
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        #region IDisposable
        private bool _disposedValue;

        protected virtual void Dispose(bool isDisposing)
        {
            // Clears only the node references; the flag makes later calls do nothing.
            if (!_disposedValue)
            {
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
