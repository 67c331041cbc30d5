namespace Belretec.Dalretro.CADServices
{
    /// <summary>
    /// Plain RGB value used for persistence; components are ints, and ConvertToAcadColor casts them
    /// to bytes, so values outside 0–255 wrap.
    /// </summary>
    public class Color : IEquatable<Color>
    {
        public int R { get; set; }

        public int G { get; set; }

        public int B { get; set; }

        public Color()
        {
        }

        public Color(System.Drawing.Color color)
        {
            R = color.R;
            G = color.G;
            B = color.B;
        }

        public Color(Autodesk.AutoCAD.Colors.Color color)
        {
            R = color.ColorValue.R;
            G = color.ColorValue.G;
            B = color.ColorValue.B;
        }

        public Color(int r, int g, int b)
        {
            R = r;
            G = g;
            B = b;
        }

        public Autodesk.AutoCAD.Colors.Color ConvertToAcadColor()
        {
            return Autodesk.AutoCAD.Colors.Color.FromRgb((byte)R, (byte)G, (byte)B);
        }

        /// <summary>
        /// Compares only R, G and B; GetHashCode is not overridden to match.
        /// </summary>
        public bool Equals(Color? other)
        {
            if (other != null && other.R == R && other.G == G && other.B == B)
            {
                return true;
            }

            return false;
        }
    }

    public class StickLogBodyValue : StickLogValue
    {
        Color _color;

        string _name;

        public StickLogBodyValue()
        {
        }

        public StickLogBodyValue(double topDepth, double bottomDepth, string label, Color color) : base(topDepth, bottomDepth, label)
        {
            Color = color;
        }

        public Color Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
    }

    /// <summary>
    /// Every public property is persisted by reflection in StickLogDiagram.StoreConfiguration, so a
    /// new property needs a type that the store code can encode.
    /// </summary>
    public class StickLogConfiguration
    {
        public double ProfileViewStationStart { get; set; }

        public double ProfileViewStationEnd { get; set; }

        /// <summary>
        /// Visibility of gridlines.
        /// </summary>
        public bool GridLinesVisible { get; set; }

        /// <summary>
        /// Gets or sets the visibility of water content.
        /// </summary>
        /// <value>If true, the water content of the lithology is displayed.</value>
        public bool WaterContentVisible { get; set; }

        /// <summary>
        /// Gets or sets the visibility of sample type.
        /// </summary>
        /// <value>If true, the sample type of the lithology is displayed.</value>
        public bool SampleTypeVisible { get; set; }

        /// <summary>
        /// Gets or sets the visibility of blow count.
        /// </summary>
        /// <value>If true, the blow count of the lithology is displayed.</value>
        public bool BlowCountVisible { get; set; }

        /// <summary>
        /// Gets or sets the visibility of N value.
        /// </summary>
        /// <value>If true, the N value of the lithology is displayed.</value>
        public bool NValueVisible { get; set; }

        /// <summary>
        /// Gets or sets the visibility of sample code.
        /// </summary>
        /// <value>If true, the sample code of the lithology is displayed.</value>
        public bool SampleCodeVisible { get; set; }

        /// <summary>
        /// Gets or sets the stick log tick label height.
        /// </summary>
        public double AxisTickLabelHeight { get; set; }

        /// <summary>
        /// Gets or sets the stick log tick length.
        /// </summary>
        public double AxisTickLength { get; set; }

        /// <summary>
        /// Gets or sets the stick log axis spacing.
        /// </summary>
        public double AxisSpacing { get; set; }

        /// <summary>
        /// Visibility of sample codes.
        /// </summary>
        public bool SampleCodesVisible { get; set; }

        /// <summary>
        /// Position of the sample axis.
        /// </summary>
        public AxisSide SamplesAxisPosition { get; set; }

        /// <summary>
        /// Width of the stick log.
        /// </summary>
        public double StickLogWidth { get; set; }

        /// <summary>
        /// Label height of the stick log.
        /// </summary>
        public double StickLogLabelHeight { get; set; }

        /// <summary>
        /// Visibility of location label.
        /// </summary>
        public bool LocationLabelVisible { get; set; }

        /// <summary>
        /// Visibility of location line.
        /// </summary>
        public bool LocationLineVisible { get; set; }

        /// <summary>
        /// Width of the location line.
        /// </summary>
        public double LocationLineWidth { get; set; }

        /// <summary>
        /// Color of the location line.
        /// </summary>
        public Color LocationLineColor { get; set; }

        /// <summary>
        /// Visibility of material symbol.
        /// </summary>
        public bool MaterialSymbolVisible { get; set; }

        /// <summary>
        /// Geology Field.
        /// </summary>
        public string ProfileGeologyField { get; set; }

        public ApplicationSettings.StratumType StratumType { get; set; }

        public bool SolidFilledStrata { get; set; }

        /// <summary>
        /// Visibility of material color.
        /// </summary>
        public bool MaterialColorVisible { get; set; }

        /// <summary>
        /// Visibility of water table level.
        /// </summary>
        public bool WaterTableLevelVisible { get; set; }

        /// <summary>
        /// Visibility of material name.
        /// </summary>
        public bool MaterialNameVisible { get; set; }

        /// <summary>
        /// Visibility of material depth.
        /// </summary>
        public bool MaterialDepthVisible { get; set; }

        /// <summary>
        /// Height of the material label.
        /// </summary>
        public double MaterialLabelHeight { get; set; }

        /// <summary>
        /// Space between material lines.
        /// </summary>
        public double MaterialLabelSpace { get; set; }

        /// <summary>
        /// Draw profiles for each stratum.
        /// </summary>
        /// <value>If true the lines are drawn.</value>
        public bool StratumProfiles { get; set; }

        /// <summary>
        /// Draw water table profile.
        /// </summary>
        /// <value>If true the line is drawn.</value>
        public bool WaterTableProfile { get; set; }

        /// <summary>
        /// Gets or sets minimum elevation.
        /// </summary>
        /// <value>The profile view minimum elevation.</value>
        public double MinElev { get; set; }

        /// <summary>
        /// Gets or sets maximum elevation.
        /// </summary>
        /// <value>The profile view maximum elevation.</value>
        public double MaxElev { get; set; }

        /// <summary>
        /// Gets or sets vertical exaggeration.
        /// </summary>
        /// <value>The profile view vertical exaggeration.</value>
        public double VerticalExaggeration { get; set; }

        /// <summary>
        /// Gets or sets the diagram direction.
        /// </summary>
        public ApplicationSettings.DiagramDirectionType DiagramDirection { get; set; }
        
        public StickLogConfiguration()
        {
            // set the default values for the stick style
            StickLogWidth = 0.25;
            StickLogLabelHeight = 0.1;
            LocationLineWidth = 0.025;
            // Default location line color is pure blue (R 0, G 0, B 255).
            LocationLineColor = new Color(0, 0, 255);

            GridLinesVisible = true;
            SampleCodesVisible = false;
            WaterContentVisible = true;
            SampleTypeVisible = false;
            BlowCountVisible = false;
            NValueVisible = true;
            SampleCodeVisible = false;

            AxisTickLabelHeight = 0.05;
            AxisTickLength = 0.01;
            AxisSpacing = 0.05;

            LocationLabelVisible = true;
            LocationLineVisible = false;

            MaterialDepthVisible = false;
            MaterialSymbolVisible = true;
            MaterialNameVisible = true;
            MaterialColorVisible = false;
            WaterTableLevelVisible = false;
            SolidFilledStrata = false;
            MaterialLabelHeight = 0.1;
            MaterialLabelSpace = 0.05;

            StratumProfiles = false;
            WaterTableProfile = false;
        }

        public IDictionary<string, object> GetPropertyValues()
        {
            IDictionary<string, object> propeties = new Dictionary<string, object>();
            foreach (var propertyInfo in GetType().GetProperties())
            {
                object value = propertyInfo.GetValue(this, null);
                propeties.Add(propertyInfo.Name, value);
            }

            return propeties;
        }

        /// <summary>
        /// Returns false instead of throwing when the name is unknown or the value does not fit the
        /// property type.
        /// </summary>
        public bool SetPropertyValue(string propertyName, object value)
        {
            try
            {
                System.Reflection.PropertyInfo propertyInfo = GetType().GetProperty(propertyName);
                if (propertyInfo == null)
                {
                    return false;
                }

                propertyInfo.SetValue(this, value, null);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Throws a NullReferenceException when no property has this name.
        /// </summary>
        public Type GetPropertyType(string name)
        {
            return GetType().GetProperty(name).PropertyType;
        }
    }
}
