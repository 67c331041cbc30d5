/*
 * Builds a 3D model of one borehole in the drawing: one cylinder per stratum, colored with the
 * stratum's hatch color, plus an MText label with the boring id beside the collar. Render works
 * out the hole's tilted and exaggerated direction from inclination and azimuth. It then places
 * each cylinder along that direction and adds every created entity to the caller's group. Nothing
 * is created when the chosen geology field yields no strata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Belretec.Dalretro.Domain;

namespace Belretec.Dalretro.CADServices.Borehole3D
{
	public class Borehole3D
	{
		protected AcadDocumentService _docService;
		protected bool _isMetric;
		private Borehole _borehole;
		private double _diameter;
		private string _geologyField;
		private double _verticalExaggeration = 1;

		public Borehole3D(AcadDocumentService docService, Borehole borehole, double diameter, double verticalExaggeration, string geologyField)
		{
			_docService = docService;
			_isMetric = _docService.GetIsMetric();
			_borehole = borehole;
			_diameter = diameter;
			_verticalExaggeration = verticalExaggeration;
			_geologyField = geologyField;
		}

		public bool Render(Group group, ObjectId layerId, ObjectId textStyleId, double labelHeight)
		{
			List<StratumDefinition> strata = _borehole.GetStrataByFieldName(_geologyField, false);
			// Returns before creating any entity; Borehole3DService counts only true results.
			if (strata.Count == 0)
				return false;

			// Vertical exaggeration scales the collar elevation as well as the depths, so the
			// whole hole is stretched about zero elevation.
			double elevation = _borehole.Elevation * _verticalExaggeration;

			Point3d holeTopCollar = new Point3d(_borehole.Location.X, _borehole.Location.Y, elevation);
			Point3d holeTopPoint = holeTopCollar;

			// create inclination matrix
			StratumDefinition lastStratum = strata.Last();
			// Rotates about X through the collar by 90 − inclination degrees: inclination 90 gives
			// no rotation, a vertical hole, and inclination 60 tilts it 30 degrees.
			Matrix3d inclinationMatrix = Matrix3d.Rotation((90 - _borehole.Inclination) * Math.PI / 180, Vector3d.XAxis, holeTopPoint);

			// Point straight below the collar at the last stratum's unscaled bottom depth; tilting
			// it gives the real bottom offset.
			Point3d point = new Point3d(holeTopCollar.X,
										holeTopCollar.Y,
										elevation - lastStratum.BottomDepth);

			// transform it vertical
			Point3d tempPoint = point.TransformBy(inclinationMatrix);

			// transform back up with exaggeration
			double verticalAdjustment = elevation - lastStratum.BottomDepth * _verticalExaggeration;
			// Keeps the tilted X and Y but replaces Z with the exaggerated depth, e.g. elevation
			// 100 with factor 2 is 200, and bottom depth 10 gives z = 200 − 20 = 180.
			tempPoint = new Point3d(tempPoint.X,
									tempPoint.Y,
									verticalAdjustment);

			// create rotation matrix
			Matrix3d localHoleMatrix = Matrix3d.Rotation(-_borehole.Azimuth * Math.PI / 180, Vector3d.ZAxis, holeTopPoint);

			// transform it to the correct location
			Point3d holeBottomPoint = tempPoint.TransformBy(localHoleMatrix);

			// Because only Z was stretched, the angle from straight down to this vector is the
			// tilt after exaggeration.
			Vector3d holeVector = holeTopPoint.GetVectorTo(holeBottomPoint);
			double angle = (Vector3d.ZAxis.Negate()).GetAngleTo(holeVector);

			// Rebuilt with that angle so the cylinders follow the exaggerated hole, not the raw
			// inclination.
			inclinationMatrix = Matrix3d.Rotation(angle, Vector3d.XAxis, holeTopPoint);

			// Holds the solids themselves; their ids are read after all are built.
			var solidIds = new List<Solid3d>();
			var radius = _diameter / 2;
			foreach (StratumDefinition stratum in strata)
			{
				Solid3d stratumSolid = new Solid3d();
				_docService.AppendEntity(stratumSolid);
				solidIds.Add(stratumSolid);
				stratumSolid.LayerId = layerId;
				stratumSolid.RecordHistory = true;

				// Scaled depths, e.g. top 2 and bottom 5 with factor 2 give top 4 and length 6.
				double top = stratum.TopDepth * _verticalExaggeration;
				double length = stratum.BottomDepth * _verticalExaggeration - top;
				// CreateFrustum builds the cylinder centred on the origin along Z, so it is moved
				// to its centre next.
				stratumSolid.CreateFrustum(length, radius, radius, radius);
				// Centre z is elevation − top − half length: with elevation 200 this gives 193, so
				// the cylinder spans z 196 to 190.
				var tempTop = elevation - top - (length / 2);
				Point3d tempPoint3 = new Point3d(holeTopCollar.X, holeTopCollar.Y, tempTop);
				stratumSolid.TransformBy(Matrix3d.Displacement(Point3d.Origin.GetVectorTo(tempPoint3)));
				// Tilt then azimuth, both about the collar, in the same order used for the bottom
				// point.
				stratumSolid.TransformBy(inclinationMatrix);
				stratumSolid.TransformBy(localHoleMatrix);                
                stratumSolid.Color = stratum.HatchStyle.HatchColor;
            }

			// Offset along world X by the radius plus a quarter of the label height, ignoring
			// azimuth: diameter 3 and height 2.5 give 2.125.
			var labelPoint = holeTopPoint.Add(Vector3d.XAxis * ((_diameter / 2) + (labelHeight * .25)));
			MText boreLabel = _docService.CreateMTextLabel(_borehole.BoringId, labelPoint, AttachmentPoint.MiddleLeft, null, labelHeight, null, 0);
			_docService.AppendEntity(boreLabel);
			boreLabel.LayerId = layerId;
            boreLabel.TextStyleId = textStyleId;
			boreLabel.Location = labelPoint;

			// The group receives every stratum solid plus the label.
			var objectIds = solidIds.Select(o => o.ObjectId).ToList();
			objectIds.Add(boreLabel.ObjectId);
			var ids = new ObjectIdCollection(objectIds.ToArray());
			group.Append(ids);
			return true;
		}
	}
}
