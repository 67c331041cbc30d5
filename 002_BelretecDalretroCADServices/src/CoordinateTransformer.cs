/*
 * Converts X/Y coordinates from a given coordinate system, named by CS code or EPSG number, into
 * the active project's system. The constructor builds an MgCoordinateSystemTransform only when
 * both systems resolve and differ. Otherwise the field stays null and both transform methods
 * return their input unchanged, so callers can use the object whether or not a conversion is
 * needed.
 */
using Autodesk.AutoCAD.Geometry;
using OSGeo.MapGuide;

namespace Belretec.Dalretro.CADServices
{
    using System;

    public class CoordinateTransformer
    {
        private CoordinateSystemManager _coordinateSystemManager;
        /// <summary>
        /// Null means no conversion. It is set only when the source and project systems are both
        /// known and different.
        /// </summary>
        private MgCoordinateSystemTransform _tranformer;

        /// <summary>
        /// Sets up the CoordinateSystemManager to convert all points in and out of the crrent AutoCAD project CSCode
        /// </summary>
        /// <param name="coordinateSystemManager">the initialized coordinate system manager</param>
        public CoordinateTransformer(CoordinateSystemManager coordinateSystemManager, string CSCode)
        {
            _coordinateSystemManager = coordinateSystemManager;
            MgCoordinateSystem currentCS = _coordinateSystemManager.GetCurrentCoordinateSystemDefinition();
            MgCoordinateSystemFactory csFactory = new MgCoordinateSystemFactory();

            var targetCS = _coordinateSystemManager.GetCoordinateSystemDefinition(CSCode);
            if (targetCS != null && currentCS != null && currentCS.CsCode != targetCS.CsCode)
            {
                // The conversion runs from the supplied system to the project's current one.
                _tranformer = csFactory.GetTransform(targetCS, currentCS);
            }
        }

        public CoordinateTransformer(CoordinateSystemManager coordinateSystemManager, int? epsgCode)
        {
            _coordinateSystemManager = coordinateSystemManager;
            MgCoordinateSystem currentCS = _coordinateSystemManager.GetCurrentCoordinateSystemDefinition();
            MgCoordinateSystemFactory csFactory = new MgCoordinateSystemFactory();
            
            var targetCS = _coordinateSystemManager.GetCoordinateSystemDefinition(epsgCode);
            // This overload compares EPSG numbers, not CS codes, to decide whether a conversion is
            // needed.
            if (targetCS != null && currentCS != null && currentCS.EpsgCode != targetCS.EpsgCode)
            {
                _tranformer = csFactory.GetTransform(targetCS, currentCS);
            }
        }

        public (Double X, Double Y) Transform(Double X, Double Y)
        {
            Double outX = X;
            Double outY = Y;

            if (_tranformer != null)
            {
                MgCoordinate newPt = _tranformer.Transform(X, Y);
                outX = newPt.X;
                outY = newPt.Y;
            }
            
            return (outX, outY); 
        }

        public Point3d TransformToPoint3d(double X, double Y, double elev)
        {
            Double outX = X;
            Double outY = Y;

            if (_tranformer != null)
            {
                MgCoordinate newPt = _tranformer.Transform(X, Y);
                outX = newPt.X;
                outY = newPt.Y;
            }

            // Elevation passes through untouched; only X and Y go through the transform.
            return new Point3d(outX, outY, elev);
        }

    }
}
