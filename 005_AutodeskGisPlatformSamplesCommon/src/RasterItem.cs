/*
 * Holds descriptions of raster sources: a base item with a name, feature class name, description
 * and spatial context association, plus one subclass for image files on disk and one for WMS
 * layers. RasterFileItem derives its feature class name and folder from a file path, and it keeps
 * optional georeferencing that only SetPosition can fill in. RasterWmsItem adds the settings for a
 * WMS request. IsValid checks only the three base fields, so an instance of either subclass passes
 * as soon as those fields are set.
 */
using System;
using System.Text;
using OSGeo.FDO.Schema;
using OSGeo.FDO.ClientServices;
using System.IO;
using OSGeo.MapGuide;

namespace Autodesk.GisPlatformSamples.Common
{
    public class RasterItem
    {
        public RasterItem()
        {
        }
        /// <summary>
        /// Sets only Name. FeatureClassName and SpatialContextAssociation stay null, so IsValid is
        /// false until both are assigned.
        /// </summary>
        public RasterItem(string name)
        {
            Name = name;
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

        private string featureClassNameField;
        public string FeatureClassName
        {
            get
            {
                return featureClassNameField;
            }
            set
            {
                featureClassNameField = value;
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

        private string spatialContextAssociationField;
        public string SpatialContextAssociation
        {
            get
            {
                return this.spatialContextAssociationField;
            }
            set
            {
                this.spatialContextAssociationField = value;
            }
        }

        /// <summary>
        /// True only when Name, SpatialContextAssociation and FeatureClassName each contain a
        /// non-whitespace character; Description is not checked. No constructor sets
        /// SpatialContextAssociation, so a freshly built item is invalid until that property is
        /// assigned.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return !string.IsNullOrWhiteSpace(nameField) && !string.IsNullOrWhiteSpace(SpatialContextAssociation) && !string.IsNullOrWhiteSpace(featureClassNameField);
            }
        }
    }

    public class RasterFileItem : RasterItem
    {
        /// <summary>
        /// These defaults describe an unpositioned raster: an empty location, HasPosition false,
        /// unit resolution and zero rotation. SetPosition overwrites the position values later.
        /// </summary>
        public RasterFileItem()
        {
            locationField = "";
            hasPositionField = false;
            xInsertPointField = 0;
            xInsertPointField = 0;
            xResolutionField = 1;
            yResolutionField = 1;
            xRotationField = 0;
            yRotationField = 0;
        }

        /// <summary>
        /// Treats name as a file path. Name keeps the whole path, Location gets the folder, and
        /// FeatureClassName gets the file name without its last extension, with ':' and '.' turned
        /// into '_'. For example, C:\data\tile.v2.tif gives FeatureClassName tile_v2 and Location
        /// C:\data. A bare file name gives an empty Location.
        /// </summary>
        public RasterFileItem(string name) : this()
        {
            Name = name;
            StringBuilder strTemp = new StringBuilder(Path.GetFileNameWithoutExtension(name));
            strTemp = strTemp.Replace(':', '_');
            strTemp = strTemp.Replace('.', '_');
            FeatureClassName = strTemp.ToString();
            Location = Path.GetDirectoryName(name);
        }

        private string locationField;
        public string Location
        {
            get
            {
                return this.locationField;
            }
            set
            {
                this.locationField = value;
            }
        }

        /// <summary>
        /// The insertion point, resolution and rotation values are read-only from outside, and they
        /// change together only through SetPosition.
        /// </summary>
        private double xInsertPointField;
        public double XInsertionPoint
        {
            get
            {
                return this.xInsertPointField;
            }
        }

        private double yInsertPointField;
        public double YInsertionPoint
        {
            get
            {
                return this.yInsertPointField;
            }
        }

        private double xResolutionField;
        public double XResolution
        {
            get
            {
                return this.xResolutionField;
            }
        }

        private double yResolutionField;
        public double YResolution
        {
            get
            {
                return this.yResolutionField;
            }
        }

        private double xRotationField;
        public double XRotation
        {
            get
            {
                return this.xRotationField;
            }
        }

        private double yRotationField;
        public double YRotation
        {
            get
            {
                return this.yRotationField;
            }
        }

        private bool hasPositionField;
        public bool HasPosition
        {
            get
            {
                return this.hasPositionField;
            }
        }

        /// <summary>
        /// Stores the whole georeference in one call and sets HasPosition. Nothing resets
        /// HasPosition to false afterwards. Values are stored as given, with no check on zero or
        /// negative resolution.
        /// </summary>
        public void SetPosition(double xInsertionPoint, double yInsertionPoint, double xResolution, double yResolution, double xRotation, double yRotation)
        {
            hasPositionField = true;
            xInsertPointField = xInsertionPoint;
            yInsertPointField = yInsertionPoint;
            xResolutionField = xResolution;
            yResolutionField = yResolution;
            xRotationField = xRotation;
            yRotationField = yRotation;
        }
    }

    public class RasterWmsItem : RasterItem
    {
        /// <summary>
        /// By default the item requests PNG images with transparency. WmsStyle and BackgroundColor
        /// stay null until they are set.
        /// </summary>
        public RasterWmsItem()
        {
            imageFormatField = "image/png";
            transparentField = true;
        }

        public RasterWmsItem(string name)
            :base(name)
        {
        }

        private string wmsStyleField;
        public string WmsStyle
        {
            get
            {
                return wmsStyleField;
            }
            set
            {
                wmsStyleField = value;
            }
        }

        private string imageFormatField;
        public string ImageFormat
        {
            get
            {
                return imageFormatField;
            }
            set
            {
                imageFormatField = value;
            }
        }

        private bool transparentField;
        public bool Transparent
        {
            get
            {
                return transparentField;
            }
            set
            {
                transparentField = value;
            }
        }

        private MgColor backgroundColorField;
        public MgColor BackgroundColor
        {
            get
            {
                return backgroundColorField;
            }
            set
            {
                backgroundColorField = value;
            }
        }
    }
}
