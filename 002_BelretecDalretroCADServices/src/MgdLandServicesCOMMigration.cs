/*
 * Reads and creates Civil 3D objects in the active drawing: alignments with their profiles and
 * profile views, label, alignment, surface and profile styles, COGO points and TIN surfaces.
 * Lookups follow one pattern: a plural Get method opens every object of a kind for read into a
 * list, and the singular method returns the first entry whose name matches ignoring case. Objects
 * are opened through ObjectId.GetObject, which uses the top transaction, so callers start one
 * first, for example with OpenTransaction, and commit or dispose it themselves.
 * CreateSurfaceFromFaultFile alone opens and commits its own transaction around picking a
 * breakline file, building the surface and clipping it to a boundary.
 */
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Geometry;
using System.Collections.Generic;
using System;
using System.Windows.Forms;
using System.IO;
using Autodesk.AutoCAD.Colors;
using System.Linq;

namespace Belretec.Dalretro.CADServices
{
    public class MgdLandServicesCOMMigration
    {
        /// <summary>
        /// Both properties are read on each access, so they follow whichever drawing is active at
        /// that moment rather than the one active when this object was built.
        /// </summary>
        public CivilDocument CivilDocument => CivilApplication.ActiveDocument;
        public Autodesk.AutoCAD.ApplicationServices.Document AcadDocument => Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

        /// <summary>
        /// The caller owns the returned transaction and must commit or dispose it; objects opened
        /// by the other methods while it is the top transaction belong to it.
        /// </summary>
        public Transaction OpenTransaction()
        {
            return AcadDocument.TransactionManager.StartTransaction();
        }

        /// <summary>
        /// Loads all alignments, then keeps the first whose name equals alignmentName ignoring
        /// case, so "road a" matches "Road A". It returns null when none matches. alignmentName
        /// must not be null, because it is lowered inside the filter.
        /// </summary>
        public Alignment GetAlignment(string alignmentName)
        {
            return GetAlignments()
                    .Where(o => o.Name.ToLower() == alignmentName.ToLower())
                    .FirstOrDefault();
        }

        public List<Alignment> GetAlignments()
        {
            var alignments = new List<Alignment>();

            foreach (ObjectId alignmentId in CivilDocument.GetAlignmentIds())
            {
                var alignment = (Alignment)alignmentId.GetObject(OpenMode.ForRead);
                alignments.Add(alignment);
            }

            return alignments;
        }

        public AlignmentLabelSetStyle GetAlignmentLabelSetStyle(string styleName)
        {
            return GetAlignmentLabelSetStyles()
                    .Where(o => o.Name.ToLower() == styleName.ToLower())
                    .FirstOrDefault();
        }

        /// <summary>
        /// Each style id in the collection is opened for read. The list keeps the collection's
        /// order, which decides which entry wins in the singular lookup when two names differ only
        /// in case.
        /// </summary>
        public List<AlignmentLabelSetStyle> GetAlignmentLabelSetStyles()
        {
            var profileStyles = CivilDocument.Styles.LabelSetStyles.AlignmentLabelSetStyles
                .Select(o =>
                {

                    var style = (AlignmentLabelSetStyle)o.GetObject(OpenMode.ForRead);
                    return style;
                })
                .ToList();

            return profileStyles;
        }

        public AlignmentStyle GetAlignmentStyle(string styleName)
        {
            return GetAlignmentStyles()
                    .Where(o => o.Name.ToLower() == styleName.ToLower())
                    .FirstOrDefault();
        }

        public List<AlignmentStyle> GetAlignmentStyles()
        {
            var profileStyles = CivilDocument.Styles.AlignmentStyles
                .Select(o =>
                {

                    var style = (AlignmentStyle)o.GetObject(OpenMode.ForRead);
                    return style;
                })
                .ToList();

            return profileStyles;
        }

        /// <summary>
        /// Scans only the style's text components. Because componentName is lowered with ?., a null
        /// name is compared against null and matches nothing, so the method returns null instead of
        /// throwing.
        /// </summary>
        public LabelStyleTextComponent GetLabelStyleTextComponent(LabelStyle pointLabelStyle, string componentName)
        {
            var components = pointLabelStyle.GetComponents(LabelStyleComponentType.Text);

            foreach (ObjectId componentId in components)
            {
                var component = (LabelStyleTextComponent)componentId.GetObject(OpenMode.ForRead);

                if (component.Name.ToLower() == componentName?.ToLower())
                {
                    return component;
                }
            }

            return null;
        }

        public TinSurface CreateSurface(string surfaceName)
        {
            // Adds a new TIN surface named surfaceName to the active drawing's database and opens
            // it for read; callers that change it must upgrade the open, as
            // CreateSurfaceFromFaultFile does.
            var surfaceId = TinSurface.Create(this.AcadDocument.Database, surfaceName);
            var surface = (TinSurface)surfaceId.GetObject(OpenMode.ForRead);

            return surface;
        }

        public SurfaceStyle GetSurfaceStyle(string styleName)
        {
            return GetSurfaceStyles()
                    .Where(o => o.Name.ToLower() == styleName.ToLower())
                    .FirstOrDefault();
        }

        public List<SurfaceStyle> GetSurfaceStyles()
        {
            var styles = CivilDocument.Styles.SurfaceStyles
                .Select(o =>
                {

                    var style = (SurfaceStyle)o.GetObject(OpenMode.ForRead);
                    return style;
                })
                .ToList();

            return styles;
        }

        public SurfaceStyle GetOrCreateTrianglesSurfaceStyle()
        {
            string surfaceStyleName = "Triangles";

            var surface = GetSurfaceStyles()
                    .Where(o => o.Name.ToLower() == surfaceStyleName.ToLower())
                    .FirstOrDefault();

            // A style already named Triangles, in any letter case, is returned unchanged without
            // the display settings below.
            if (surface != null)
                return surface;

            // there was no Triangles style, so we'll create a new one and set the triangle and boundary display colour
            surface = (SurfaceStyle)CivilDocument.Styles.SurfaceStyles.Add(surfaceStyleName).GetObject(OpenMode.ForWrite);

            // A newly added style gets plan display of both triangles and boundary switched on
            // with colour index 252.
            DisplayStyle displayStyle = surface.GetDisplayStylePlan(SurfaceDisplayStyleType.Triangles);
            displayStyle.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByAci, 252);
            displayStyle.Visible = true;

            displayStyle = surface.GetDisplayStylePlan(SurfaceDisplayStyleType.Boundary);
            displayStyle.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(ColorMethod.ByAci, 252);
            displayStyle.Visible = true;

            return surface;
        }

        /// <summary>
        /// Returns the first profile view attached to the named alignment, or null when it has
        /// none; which view counts as first follows the order of GetProfileViewIds.
        /// </summary>
        public ProfileView GetProfileView(string alignmentName)
        {
            var alignment = GetAlignment(alignmentName);

            foreach (ObjectId profileViewId in alignment.GetProfileViewIds())
            {
                return (ProfileView)profileViewId.GetObject(OpenMode.ForRead);
            }

            return null;
        }

        public Profile GetSurfaceProfileForAlignment(Alignment alignment, string profileName)
        {
            // Names are matched case-insensitively: the first profile of the alignment with that
            // name is returned, or null when none matches.
            foreach (ObjectId profileId in alignment.GetProfileIds())
            {
                var profile = (Profile)profileId.GetObject(OpenMode.ForRead);
                if (profile.Name.ToLower() == profileName?.ToLower())
                {
                    return profile;
                }
            }

            return null;
        }

        public ProfileStyle GetProfileStyle(string styleName)
        {
            return GetProfileStyles()
                    .Where(o => o.Name.ToLower() == styleName.ToLower())
                    .FirstOrDefault();
        }

        public List<ProfileStyle> GetProfileStyles()
        {
            var profileStyles = CivilDocument.Styles.ProfileStyles
                .Select(o =>
                {

                    var style = (ProfileStyle)o.GetObject(OpenMode.ForRead);
                    return style;
                })
                .ToList();

            return profileStyles;
        }

        public ProfileViewStyle GetProfileViewStyle(string styleName)
        {
            return GetProfileViewStyles()
                    .Where(o => o.Name.ToLower() == styleName.ToLower())
                    .FirstOrDefault();
        }

        public List<ProfileViewStyle> GetProfileViewStyles()
        {
            var profileStyles = CivilDocument.Styles.ProfileViewStyles
                .Select(o =>
                {

                    var style = (ProfileViewStyle)o.GetObject(OpenMode.ForRead);
                    return style;
                })
                .ToList();

            return profileStyles;
        }

        public ProfileViewBandSetStyle GetProfileViewBandSetStyle(string styleName)
        {
            return GetProfileViewBandSetStyles()
                    .Where(o => o.Name.ToLower() == styleName.ToLower())
                    .FirstOrDefault();
        }

        public List<ProfileViewBandSetStyle> GetProfileViewBandSetStyles()
        {
            var styles = CivilDocument.Styles.ProfileViewBandSetStyles
                .Select(o =>
                {

                    var style = (ProfileViewBandSetStyle)o.GetObject(OpenMode.ForRead);
                    return style;
                })
                .ToList();

            return styles;
        }

        /// <summary>
        /// Adds a COGO point at the drawing origin with an empty name and opens it for write inside
        /// the caller's transaction.
        /// </summary>
        public void AddPoint()
        {
            //create a point at the origin (0,0,0).
            string pointName = "";
            CogoPoint point = (CogoPoint)CivilDocument.CogoPoints.Add(Autodesk.AutoCAD.Geometry.Point3d.Origin, pointName, true).GetObject(OpenMode.ForWrite);
        }

        public TinSurface CreateSurfaceFromFaultFile()
        {
            TinSurface surface = null;

            // Everything below runs in one transaction. If the dialog is cancelled, the
            // transaction is disposed without a commit and null is returned.
            using (Transaction tran = OpenTransaction())
            {
                //check mapsource path & filename - Using OpenFileDialog to Select FLT File for TIN Creation
                OpenFileDialog fltDlg = new OpenFileDialog();
                fltDlg.Title = "Select Breakline File To Create TIN Surface From";
                fltDlg.Filter = "FLT files (*.flt)|*.flt|All files (*.*)|*.*";

                if (fltDlg.ShowDialog() == DialogResult.OK)
                {
                    // The surface takes its name from the chosen file, so C:\data\site.flt gives a
                    // surface named site.
                    string surfaceName = Path.GetFileNameWithoutExtension(fltDlg.FileName);

                    surface = CreateSurface(surfaceName);
                    // CreateSurface opens the surface for read, and adding breaklines and
                    // boundaries changes it, so it is upgraded to write first.
                    surface.UpgradeOpen();

                    //-----create the breakline-------
                    surface.BreaklinesDefinition.ImportBreaklinesFromFile(fltDlg.FileName);

                    // create points for boundary
                    Point2dCollection points = new Point2dCollection(new Point2d[] {
                            new Point2d(579960.9164, 673120.3102),
                            new Point2d(580303.0161, 673188.6585),
                            new Point2d(580202.6476, 672988.8657),
                            new Point2d(580402.309, 672818.504),
                            new Point2d(580628.0721, 673233.0412),
                            new Point2d(580802.9716, 673187.7151),
                            new Point2d(580802.7074, 673047.728),
                            new Point2d(580802.3299, 672847.7465),
                            new Point2d(580832.148, 672752.6987),
                            new Point2d(580801.7826, 672557.7733),
                            new Point2d(580401.6862, 672488.5344),
                            new Point2d(580401.4975, 672388.5436),
                            new Point2d(580545.975, 672118.295),
                            new Point2d(580400.7427, 671988.5805),
                            new Point2d(580000.7783, 671989.3352),
                            new Point2d(580401.4975, 672388.5436),
                            new Point2d(580002.0427, 672659.2735),
                            new Point2d(579601.5688, 672390.053),
                            new Point2d(579623.8273, 672527.9988),
                            new Point2d(580002.0427, 672659.2735),
                            new Point2d(579767.2976, 672783.7054),
                            new Point2d(580002.3446, 672819.2587),
                            new Point2d(580202.6476, 672988.8657),
                            new Point2d(579960.9164, 673120.3102),
                        });

                    // Create Polyline from the array of points above
                    var polyline = new Polyline();
                    // Each point becomes a vertex in list order with bulge 0 and widths 0, giving
                    // straight segments. The list begins and ends with the same coordinate, so the
                    // outline returns to its start.
                    int i = 0;
                    foreach (var p in points)
                    {
                        polyline.AddVertexAt(i++, p, 0, 0, 0);
                    }

                    // We use the GetOffsetCurves method to "inflate" the polyline equally in all directions.
                    // The method could return a collection of dbobjects if the offset creates a fork in
                    // the original shape, so the largest polyline by area is taken from each offset.

                    // Offset the shape outside the original shape by a fixed amount

                    var outerOffsets = polyline.GetOffsetCurves(0.1);
                    // Offsetting can split the shape into several curves, so only the largest by
                    // area is kept from each side.
                    Polyline largestOuterPoly = null;
                    foreach (Polyline p in outerOffsets)
                    {
                        if (largestOuterPoly == null || p.Area > largestOuterPoly.Area)
                        {
                            largestOuterPoly = p;
                        }
                    }

                    // Offset the shape inside the original shape by a fixed amount
                    var innerOffsets = polyline.GetOffsetCurves(-0.1);
                    // Which side a positive or negative distance moves to depends on the vertex
                    // order of the outline. Comparing the two kept areas therefore picks the copy
                    // that grew outward, whichever way the points run.
                    Polyline largestInnerPoly = null;
                    foreach (Polyline p in innerOffsets)
                    {
                        if (largestInnerPoly == null || p.Area > largestInnerPoly.Area)
                        {
                            largestInnerPoly = p;
                        }
                    }
                    // Here we select the larger of the inner and outer polylines
                    Polyline shape = largestOuterPoly.Area > largestInnerPoly.Area ? largestOuterPoly : largestInnerPoly;

                    List<Point2d> boundaryPoints = new List<Point2d>();

                    // The chosen outline's vertices are copied in order to form the boundary point
                    // list.
                    for (int pnt = 0; pnt < shape.NumberOfVertices; pnt++)
                    {
                        boundaryPoints.Add(shape.GetPoint2dAt(pnt));
                    }

                    // If the first and last vertices are more than 0.000001 apart, a copy of the
                    // first point is appended so the boundary ring is explicitly closed.
                    // MultiplyBy(1) yields a point with the same coordinates.
                    if (boundaryPoints.First().GetDistanceTo(boundaryPoints.Last()) > 0.000001)
                    {
                        boundaryPoints.Add(boundaryPoints.First().MultiplyBy(1));
                    }

                    // add boundaries
                    try
                    {
                        // The boundary is added as a data clip with a mid-ordinate distance of 1.0
                        // and without non-destructive breaklines. If this throws, the exception is
                        // swallowed and the commit below still saves the surface with its
                        // breaklines.
                        surface.BoundariesDefinition.AddBoundaries(new Point2dCollection(boundaryPoints.ToArray()),
                                                                1.0, Autodesk.Civil.SurfaceBoundaryType.DataClip, false);
                    }
                    catch (Exception)
                    {
                        // the surface is kept without a boundary if it cannot be added
                    }

                    //commit transaction if ok
                    tran.Commit();
                }

                // The surface reference is returned after the transaction ends: the committed
                // surface when a file was chosen, and null otherwise.
                return surface;
            }
        }
    }
}
