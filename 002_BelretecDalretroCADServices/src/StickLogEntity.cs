using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;

namespace Belretec.Dalretro.CADServices
{
    /// <summary>
    /// Shared base for stick log pieces: the document service, the metric flag and the insertion
    /// point X, Y.
    /// </summary>
    public abstract class StickLogEntity
    {
        protected AcadDocumentService _docService;
        protected bool _isMetric;

        /// <summary>
        /// the x-coordinate of the label.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// the y-coordinate of the label.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Set the color of the provided AutoCAD entity using a standard .NET color type.
        /// </summary>
        /// <param name="entity">the AutoCAD entity for which to set the color.</param>
        /// <param name="color">the color to apply to the entity.</param>
        public void SetColor(Entity entity, System.Drawing.Color color)
        {
            // Only the RGB channels are copied; the alpha of the .NET color is dropped.
            var acColor = Autodesk.AutoCAD.Colors.Color.FromRgb(color.R, color.G, color.B);
            entity.Color = acColor;
        }

        public void SetColor(Entity entity, int colorIndex)
        {
            entity.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByAci, (short)colorIndex);
        }
    }
}
