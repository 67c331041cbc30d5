/*
 * Adds a named Civil 3D point group to the active drawing, assigns point and label styles looked
 * up by name, and makes sure the named layer exists.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using System;

namespace Belretec.Dalretro.CADServices {
	public partial class PointGroupManager {
		// Styles that the drawing lacks are left unset; the layer is created in the given colour if it is missing.
		public PointGroup CreatePointGroup(string name, string description, string pointStyleName, string labelStyleName, string layerName,
				int layerRed, int layerGreen, int layerBlue, bool layerIsFrozen) {
			// A duplicate name throws before anything is added to the drawing.
			if (GetPointGroup(name) != null) {
				throw new Exception($"Point Group named '{name}' already exists.");
			}

			var pointGroup = (PointGroup)_landServices.CivilDoc.PointGroups.Add(name).GetObject(OpenMode.ForWrite, false);
			var pointStyle = _landServices.GetPointStyle(pointStyleName);
			if (pointStyle != null) {
				pointGroup.PointStyleId = pointStyle.ObjectId;
				// The override flag makes the group's style apply to its points in place of their
				// own styles.
				pointGroup.IsPointStyleOverridden = true;
			}

			var pointLabelStyle = _landServices.GetPointLabelStyle(labelStyleName);
			if (pointLabelStyle != null) {
				pointGroup.PointLabelStyleId = pointLabelStyle.ObjectId;
				pointGroup.IsPointLabelStyleOverridden = true;
			}

			// The colour components are cast to byte without a range check, so 256 wraps to 0 and
			// -1 to 255.
			_docService.GetLayerId(layerName, true, Autodesk.AutoCAD.Colors.Color.FromRgb((byte)layerRed, (byte)layerGreen, (byte)layerBlue), layerIsFrozen);
			return pointGroup;
		}
	}
}
