/*
 * Carries the settings of one spatial context: name, description, coordinate system code and WKT,
 * extent type, extent envelope, XY and Z tolerances, and an active flag. It can build them from a
 * coordinate system WKT, a MapGuide spatial context reader or an FDO spatial context reader. Every
 * other constructor first runs the parameterless one, so any value a source does not supply keeps
 * its default. Each reader constructor decodes the extent from bytes into an MgEnvelope: AGF bytes
 * for MapGuide and FGF bytes for FDO.
 */
using System.Xml.Serialization;
using OSGeo.FDO.ClientServices;
using OSGeo.MapGuide;
using OSGeo.FDO.Geometry;

namespace Autodesk.GisPlatformSamples.Common
{
    public class SpatialContextInfo
    {
        /// <summary>
        /// The defaults name both the context and the coordinate system Default, leave the WKT
        /// empty and set both tolerances to 0.001. The extent is a square running from -10,000,000
        /// to 10,000,000 on both axes.
        /// </summary>
        public SpatialContextInfo()
        {
            Name = "Default";
            CoordinateSystem = "Default";
            coordinateSystemWktField = "";
            descriptionField = "System generated default FDO Spatial Context";
            extentTypeField = 1; // Dynamic
            xyToleranceField = 0.001;
            zToleranceField = 0.001;
            isActiveField = false;
            extentField = new MgEnvelope(-10000000.000, -10000000.000, 10000000.000, 10000000.000);
        }

        /// <summary>
        /// Creates the coordinate system from the WKT so that its code, description and bounds can
        /// be read. Name and CoordinateSystem both take the coordinate system code.
        /// </summary>
        public SpatialContextInfo(string coordinateSystemWkt):this()
        {
            MgCoordinateSystem coordSys = (new MgCoordinateSystemFactory()).Create(coordinateSystemWkt);
            this.coordinateSystemWktField = coordinateSystemWkt;
            this.descriptionField = coordSys.Description;
            this.nameField = coordSys.CsCode;
            this.coordinateSystemField = this.nameField;

            // The assignments above replaced the defaults, so any blank value from the coordinate
            // system falls back to the same text the parameterless constructor set.
            if (string.IsNullOrWhiteSpace(nameField))
                this.nameField = "Default";
            if (string.IsNullOrWhiteSpace(this.coordinateSystemField))
                this.coordinateSystemField = "Default";
            if (string.IsNullOrWhiteSpace(this.descriptionField))
                descriptionField = "System generated default FDO Spatial Context";

            // The coordinate system's own bounds replace the default envelope. For example, bounds
            // of -180 to 180 in X and -90 to 90 in Y give an extent of exactly that box.
            double xMin = 0, xMax = 0, yMin = 0, yMax = 0;
            xMin = coordSys.MinX;
            yMin = coordSys.MinY;
            xMax = coordSys.MaxX;
            yMax = coordSys.MaxY;
            SetExtent(xMin, yMin, xMax, yMax);
        }

        /// <summary>
        /// Copies each value the MapGuide reader exposes. Tolerances and IsActive keep their
        /// defaults.
        /// </summary>
        public SpatialContextInfo(MgSpatialContextReader reader)
            : this()
        {
            this.nameField = reader.Name;
            this.descriptionField = reader.Description;
            this.coordinateSystemField = reader.CoordinateSystem;
            this.coordinateSystemWktField = reader.CoordinateSystemWkt;
            this.ExtentType = reader.ExtentType;
            // The extent arrives as AGF bytes, so it is parsed into a geometry and reduced to its
            // bounding envelope.
            MgByteReader extentReader = reader.Extent;
            MgGeometry extent = (new MgAgfReaderWriter()).Read(extentReader);
            this.Extent = extent.Envelope();
        }

        /// <summary>
        /// Applies the same mapping to an FDO reader. The extent type enum is stored as its integer
        /// value, and tolerances and IsActive again keep their defaults.
        /// </summary>
        public SpatialContextInfo(OSGeo.FDO.Commands.SpatialContext.ISpatialContextReader reader)
            : this()
        {
            this.nameField = reader.GetName();
            this.descriptionField = reader.GetDescription();
            this.coordinateSystemField = reader.GetCoordinateSystem();
            this.coordinateSystemWktField = reader.GetCoordinateSystemWkt();
            this.ExtentType = (int)reader.GetExtentType();
            // The FDO extent arrives as FGF bytes. Its envelope's minimum and maximum corners are
            // copied into a new MgEnvelope, so Extent holds the same MapGuide type as in the other
            // constructors.
            byte[] fgfExtent = reader.GetExtent();
            FgfGeometryFactory fgfFactory = new FgfGeometryFactory();
            IEnvelope extent = fgfFactory.CreateGeometryFromFgf(fgfExtent).Envelope;
            this.Extent = new MgEnvelope(extent.MinX, extent.MinY, extent.MaxX, extent.MaxY);
        }

        private string nameField;
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        private string descriptionField;
        public string Description
        {
            get
            {
                return this.descriptionField;
            }
            set
            {
                this.descriptionField = value;
            }
        }

        private string coordinateSystemField;
        public string CoordinateSystem
        {
            get
            {
                return this.coordinateSystemField;
            }
            set
            {
                this.coordinateSystemField = value;
            }
        }

        private string coordinateSystemWktField;
        public string CoordinateSystemWkt
        {
            get
            {
                return this.coordinateSystemWktField;
            }
            set
            {
                this.coordinateSystemWktField = value;
            }
        }

        private int extentTypeField;
        public int ExtentType
        {
            get
            {
                return this.extentTypeField;
            }
            set
            {
                this.extentTypeField = value;
            }
        }

        private MgEnvelope extentField;
        public MgEnvelope Extent
        {
            get
            {
                return this.extentField;
            }
            set
            {
                this.extentField = value;
            }
        }
        /// <summary>
        /// Replaces the extent with a new envelope instead of changing the current one, so an
        /// envelope obtained earlier from Extent is not altered by this call.
        /// </summary>
        public void SetExtent(double xMin, double yMin, double xMax, double yMax)
        {
            extentField = new MgEnvelope(xMin, yMin, xMax, yMax);
        }

        private double xyToleranceField;
        public double XYTolerance
        {
            get
            {
                return this.xyToleranceField;
            }
            set
            {
                this.xyToleranceField = value;
            }
        }

        private double zToleranceField;
        public double ZTolerance
        {
            get
            {
                return this.zToleranceField;
            }
            set
            {
                this.zToleranceField = value;
            }
        }

        private bool isActiveField;
        public bool IsActive
        {
            get
            {
                return this.isActiveField;
            }
            set
            {
                this.isActiveField = value;
            }
        }
    }
}
