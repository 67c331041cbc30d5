/*
 * Manages Civil 3D point groups in the drawing through the civil document held by LandServices. It
 * reorders draw order, reads and rewrites a group's membership, and builds lookups from point
 * numbers or borehole ids to COGO points. Membership changes by rebuilding the comma-separated
 * IncludeNumbers string of the group's StandardPointGroupQuery and writing it back with SetQuery.
 * Several lookups treat the group named "GM - All Boreholes" as the set of borehole points and key
 * them by each point's raw description. Style getters fetch fixed named styles and throw when one
 * is missing. Objects are opened with ObjectId.GetObject, so calls need an open transaction.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using System;
using System.Collections.Generic;
using System.Linq;

using Belretec.Dalretro.Domain;

namespace Belretec.Dalretro.CADServices {
	public partial class PointGroupManager {
		/// <summary>
		/// Set in the constructor from the LandServices and logger passed in.
		/// </summary>
		LandServices _landServices;
		AcadDocumentService _docService;
		DebugLogger _logger;

		public PointGroupManager(LandServices landServices, DebugLogger logger) {
			_landServices = landServices;
			_docService = landServices.DocService;
			_logger = logger;
		}

		/// <summary>
		/// The id is removed first so it does not appear twice, then reinserted at index 0, and the
		/// whole collection is assigned back. Example: order [A,B,C] with C moved gives [C,A,B].
		/// </summary>
		public void MovePointGroupToTop(PointGroup ptGroupToMove) {
			ObjectIdCollection filteredIds = _landServices.CivilDoc.PointGroups.DrawOrder;
			filteredIds.Remove(ptGroupToMove.ObjectId);
			filteredIds.Insert(0, ptGroupToMove.ObjectId);
			_landServices.CivilDoc.PointGroups.DrawOrder = filteredIds;
		}

		/// <summary>
		/// Skips null ids and opens each remaining group read-only; callers that modify a group
		/// must upgrade it or rely on the API to do so.
		/// </summary>
		public List<PointGroup> GetPointGroups() {
			return _landServices.CivilDoc.PointGroups
				.Where(o => o != ObjectId.Null)
				.Select(o => (PointGroup)o.GetObject(OpenMode.ForRead, false))
				.ToList();
		}

		/// <summary>
		/// Matching ignores case by lower-casing both sides; the first match wins, and null is
		/// returned when nothing matches.
		/// </summary>
		public PointGroup GetPointGroup(string pointGroupName) {
			return GetPointGroups().Where(o => o.Name.ToLower() == pointGroupName.ToLower()).FirstOrDefault();
		}

		/// <summary>
		/// Returns the point count read before clearing, or 0 when the group is not found. Only the
		/// query's included numbers are emptied; no points are deleted here.
		/// </summary>
		public int ClearPointGroup(String pointGroupName) {
			var pointGroup = GetPointGroup(pointGroupName);
			if (pointGroup == null) { return 0; }

			int count = (int)pointGroup.PointsCount;
			var query = (StandardPointGroupQuery)pointGroup.GetQuery();
			query.IncludeNumbers = "";
			pointGroup.SetQuery(query);

			return count;
		}

		/// <summary>
		/// The id is taken out of the document's point group collection, then the group object is
		/// erased. It is upgraded to write first because GetPointGroups opened it read-only. The
		/// count is read before erasing, and 0 also means the group was not found.
		/// </summary>
		public int ErasePointGroup(String pointGroupName) {
			var pointGroup = GetPointGroup(pointGroupName);
			if (pointGroup == null) { return 0; }

			uint count = pointGroup.PointsCount;
			var pgId = pointGroup.ObjectId;

			CivilApplication.ActiveDocument.PointGroups.Remove(pgId);
			if (!pointGroup.IsWriteEnabled) { pointGroup.UpgradeOpen(); }
			pointGroup.Erase();

			return (int)count;
		}

		/// <summary>
		/// A null group yields an empty list rather than an exception.
		/// </summary>
		public List<uint> GetPointNumbersInPointGroup(PointGroup pointGroup) {
			if (pointGroup == null) {
				return new List<uint>();
			}

			return pointGroup.GetPointNumbers().Select(o => (uint)o).ToList();
		}

		/// <summary>
		/// Replaces the included numbers outright. An empty list returns without any change, so
		/// this cannot clear a group. Example: [5,7,9] becomes "5,7,9".
		/// </summary>
		public void SetPointGroupPoints(PointGroup pointGroup, List<uint> pointNumbers) {
			if (pointNumbers.Count == 0) { return; }
			string pointsString = String.Join(",", pointNumbers);

			var query = (StandardPointGroupQuery)pointGroup.GetQuery();
			query.IncludeNumbers = pointsString;
			pointGroup.SetQuery(query);
		}

		/// <summary>
		/// Merges existing and new numbers, drops duplicates and returns how many were actually
		/// new. Example: current [1,2] with [2,3,3] added gives merged [1,2,3] and returns 1.
		/// </summary>
		public int AddPointsToPointGroup(PointGroup pointGroup, List<uint> pointNumbers) {
			if (pointNumbers.Count == 0) { return 0; }

			var query = (StandardPointGroupQuery)pointGroup.GetQuery();

			var currentPointNumbers = GetPointNumbersInPointGroup(pointGroup);
			List<uint> mergedPointNumbers = currentPointNumbers.ToList();
			mergedPointNumbers.AddRange(pointNumbers);
			mergedPointNumbers = mergedPointNumbers.Distinct().ToList();
			String mergedPointsString = String.Join(",", mergedPointNumbers);

			query.IncludeNumbers = mergedPointsString;
			int result = (mergedPointNumbers.Count - currentPointNumbers.Count);

			pointGroup.SetQuery(query);

			return result;
		}

		/// <summary>
		/// Keeps the boreholes, in input order, whose BoringId matches, ignoring case, the raw
		/// description of a borehole point in the group.
		/// </summary>
		public List<Borehole> GetBoreholesFromPointGroup(PointGroup pointGroup, List<Borehole> boreholeList) {
			List<Borehole> tBoreholeList = new List<Borehole>();

			Dictionary<String, CogoPoint> boringIdCogoPointLookup = GetBoringIdCogoPointLookup(pointGroup);

			foreach (var borehole in boreholeList) {
				if (boringIdCogoPointLookup.ContainsKey(borehole.BoringId)) {
					tBoreholeList.Add(borehole);
				}
			}

			return tBoreholeList;
		}

		/// <summary>
		/// Builds a case-insensitive map from raw description to point, limited to points in "GM -
		/// All Boreholes" that have a non-blank description. When two points share a description,
		/// the first one scanned stays in the map. Point numbers are searched in a list, so each
		/// check is linear in the group size.
		/// </summary>
		public Dictionary<String, CogoPoint> GetBoringIdCogoPointLookup() {
			Dictionary<String, CogoPoint> boringIdCogoPointLookup = new Dictionary<string, CogoPoint>(StringComparer.InvariantCultureIgnoreCase);
			var boreholePointNumbers = GetPointGroup("GM - All Boreholes").GetPointNumbers().ToList();

			List<String> duplicatedBoringIdList = new List<string>();
			var allPointIds = _landServices.CivilDoc.CogoPoints;
			foreach (ObjectId pointObjectId in allPointIds) {
				CogoPoint point = (CogoPoint)pointObjectId.GetObject(OpenMode.ForRead, false);
				if (boreholePointNumbers.Contains(point.PointNumber) && !string.IsNullOrWhiteSpace(point.RawDescription)) {
					if (boringIdCogoPointLookup.ContainsKey(point.RawDescription)) {
						duplicatedBoringIdList.Add(point.RawDescription);
					} else {
						boringIdCogoPointLookup.Add(point.RawDescription, point);
					}
				}
			}

			return boringIdCogoPointLookup;
		}

		/// <summary>
		/// Narrows the all-borehole lookup to points whose numbers are also in the given group.
		/// Keys stay unique because they come from that lookup.
		/// </summary>
		public Dictionary<String, CogoPoint> GetBoringIdCogoPointLookup(PointGroup pointGroup) {
			Dictionary<String, CogoPoint> boringIdCogoPointLookup = new Dictionary<string, CogoPoint>(StringComparer.InvariantCultureIgnoreCase);
			var pointNumbersInPointGroup = GetPointNumbersInPointGroup(pointGroup);
			Dictionary<String, CogoPoint> boreholeLookup = GetBoringIdCogoPointLookup();

			foreach (var boreholeInfo in boreholeLookup) {
				uint pointNumber = boreholeInfo.Value.PointNumber;
				if (pointNumbersInPointGroup.Contains(pointNumber)) {
					boringIdCogoPointLookup.Add(boreholeInfo.Key, boreholeInfo.Value);
				}
			}

			return boringIdCogoPointLookup;
		}

		/// <summary>
		/// Maps point number to raw description for points in "GM - All Boreholes", skipping null
		/// ids. Returns an empty map when that group is absent.
		/// </summary>
		public Dictionary<uint, string> GetPointNumberLookup() {
			var pointNumberLookup = new Dictionary<uint, string>();

			var filteredPointGroup = GetPointGroup("GM - All Boreholes");
			if (filteredPointGroup == null) {
				return pointNumberLookup;
			}

			var filteredPointNumbers = filteredPointGroup.GetPointNumbers().ToList();

			var allPointIds = _landServices.CivilDoc.CogoPoints;
			foreach (ObjectId pointObjecId in allPointIds) {
				if (pointObjecId == ObjectId.Null) { continue; }
				CogoPoint point = (CogoPoint)pointObjecId.GetObject(OpenMode.ForRead, false);

				if (filteredPointNumbers.Contains(point.PointNumber)) {
					pointNumberLookup.Add(point.PointNumber, point.RawDescription);
				}
			}

			return pointNumberLookup;
		}

		/// <summary>
		/// The same mapping, limited to the given group; a null group gives an empty map through
		/// GetPointNumbersInPointGroup.
		/// </summary>
		public Dictionary<uint, string> GetPointNumberLookup(PointGroup pointGroup) {
			var pointNumberLookup = new Dictionary<uint, string>();

			var pointNumbersInPointGroup = GetPointNumbersInPointGroup(pointGroup);

			var allPointIds = _landServices.CivilDoc.CogoPoints;
			foreach (ObjectId pointObjecId in allPointIds) {
				CogoPoint point = (CogoPoint)pointObjecId.GetObject(OpenMode.ForRead, false);

				if (pointNumbersInPointGroup.Contains(point.PointNumber)) {
					pointNumberLookup.Add(point.PointNumber, point.RawDescription);
				}
			}

			return pointNumberLookup;
		}

		/// <summary>
		/// Maps point number to point for the "GM - All Boreholes" group, skipping null ids.
		/// </summary>
		public Dictionary<uint, CogoPoint> GetCogoPointByPointNumberLookup() {
			var result = new Dictionary<uint, CogoPoint>();

			var filteredPointGroup = GetPointGroup("GM - All Boreholes");
			var filteredPointNumbers = filteredPointGroup.GetPointNumbers().ToList();

			var allPointIds = _landServices.CivilDoc.CogoPoints;
			foreach (ObjectId pointObjecId in allPointIds) {
				if (pointObjecId == ObjectId.Null) { continue; }
				CogoPoint point = (CogoPoint)pointObjecId.GetObject(OpenMode.ForRead, false);

				if (filteredPointNumbers.Contains(point.PointNumber)) {
					result.Add(point.PointNumber, point);
				}
			}

			return result;
		}

		/// <summary>
		/// Returns early when the group is null or empty, which avoids scanning every point in the
		/// drawing.
		/// </summary>
		public Dictionary<uint, CogoPoint> GetCogoPointByPointNumberLookup(PointGroup pointGroup) {
			var result = new Dictionary<uint, CogoPoint>();

			var pointNumbersInPointGroup = GetPointNumbersInPointGroup(pointGroup);
			if (pointNumbersInPointGroup.Count == 0) {
				return result;
			}

			var allPointIds = _landServices.CivilDoc.CogoPoints;
			foreach (ObjectId pointObjecId in allPointIds) {
				if (pointObjecId == ObjectId.Null) { continue; }
				CogoPoint point = (CogoPoint)pointObjecId.GetObject(OpenMode.ForRead, false);

				if (pointNumbersInPointGroup.Contains(point.PointNumber)) {
					result.Add(point.PointNumber, point);
				}
			}

			return result;
		}

		/// <summary>
		/// Works on a set of the current numbers, so adds ignore numbers already present and
		/// removals ignore absent ones. Only numbers that actually changed are returned, each once,
		/// in input order. Example: current {1,2} with add [2,3,3] returns [3] and sets the query
		/// to 1, 2 and 3.
		/// </summary>
		public List<int> AddOrRemovePointsFromPointGroup(PointGroup pointGroup, int[] pointNumbers, bool isAdd) {
			HashSet<int> new_PointNumbers_HS = new HashSet<int>();

			foreach (uint _pointNumber in pointGroup.GetPointNumbers()) {
				int new_PointNumbers_HS_Int = (int)_pointNumber;
				new_PointNumbers_HS.Add(new_PointNumbers_HS_Int);
			}

			//Add or remove points to point group: skip duplicate point numbers because it causes an exception
			List<int> pointsCreatedOrRemoved = new List<int>();

			if (isAdd) {
				foreach (int pNum in pointNumbers) {
					if (!new_PointNumbers_HS.Contains(pNum)) {
						new_PointNumbers_HS.Add(pNum);
						pointsCreatedOrRemoved.Add(pNum);
					}
				}
			} else {
				foreach (int pNum in pointNumbers) {
					if (new_PointNumbers_HS.Contains(pNum)) {
						new_PointNumbers_HS.Remove(pNum);
						pointsCreatedOrRemoved.Add(pNum);
					}
				}
			}

			StandardPointGroupQuery spgq = (StandardPointGroupQuery)pointGroup.GetQuery();
			string included_numbers = string.Join(",", new_PointNumbers_HS);
			spgq.IncludeNumbers = included_numbers;
			pointGroup.SetQuery(spgq);

			return pointsCreatedOrRemoved;
		}

		/// <summary>
		/// Delegates to the wider overload with an empty string as the second argument.
		/// </summary>
		public PointGroup CreatePointGroup(string name, string pointStyleName, string labelStyleName, string layerName, 
				int layerRed, int layerGreen, int layerBlue, bool layerIsFrozen) {
			return CreatePointGroup(name, "", pointStyleName, labelStyleName, layerName, layerRed, layerGreen, layerBlue, layerIsFrozen);
		}

		/// <summary>
		/// Throws if a group with this name already exists, compared ignoring case. Otherwise it
		/// adds the group, opens it for write and assigns the named label and point styles. The
		/// override flags make the group's styles apply to its points.
		/// </summary>
		public PointGroup CreateAllBoreholesPointGroup(string name, string pointStyleName, string labelStyleName) {
			if (GetPointGroup(name) != null) {
				throw new Exception($"Point Group named '{name}' already exists.");
			}

			var pgId = _landServices.CivilDoc.PointGroups.Add(name);
			var pointGroup = (PointGroup)pgId.GetObject(OpenMode.ForWrite, false);

			var pointLabelStyle = _landServices.GetPointLabelStyle(labelStyleName);
			pointGroup.PointLabelStyleId = pointLabelStyle.ObjectId;

			var pointStyle = _landServices.GetPointStyle(pointStyleName);
			pointGroup.PointStyleId = pointStyle.ObjectId;

			pointGroup.IsPointStyleOverridden = true;
			pointGroup.IsPointLabelStyleOverridden = true;

			return pointGroup;
		}

		/// <summary>
		/// When deletePoints is true, the group's points are deleted from the drawing before the
		/// query is cleared; otherwise only membership is cleared.
		/// </summary>
		public void EmptyPointGroup(PointGroup pointGroup, bool deletePoints) {
			if (deletePoints) {
				pointGroup.DeletePoints();
			}

			var query = (StandardPointGroupQuery)pointGroup.GetQuery();
			query.IncludeNumbers = "";
			pointGroup.SetQuery(query);
		}

		/// <summary>
		/// Does nothing when no group has this name.
		/// </summary>
		public void EmptyPointGroup(string pointGroupName, bool deletePoints) {
			PointGroup sourcePointGroup = GetPointGroup(pointGroupName);
			if (sourcePointGroup != null) {
				EmptyPointGroup(sourcePointGroup, deletePoints);
			}
		}

		/// <summary>
		/// Each style getter throws with a message built by LandServices that names the style kind
		/// and the style name when the style is not found.
		/// </summary>
		public LabelStyle GetHiddenPointLabelStyle() {
			var pointLabelStyle = _landServices.GetPointLabelStyle("GM - Hidden");
			if (pointLabelStyle == null) { throw new Exception(_landServices.CreateMissingStyleErrorMessage("Point Label", "GM - Hidden")); }
			return pointLabelStyle;
		}

		public Autodesk.Civil.DatabaseServices.Styles.PointStyle GetHiddenPointStyle() {
			var pointStyle = _landServices.GetPointStyle("GM - Hidden");
			if (pointStyle == null) { throw new Exception(_landServices.CreateMissingStyleErrorMessage("Point", "GM - Hidden")); }
			return pointStyle;
		}

		public LabelStyle GetBoreholePointLabelStyle() {
			var pointLabelStyle = _landServices.GetPointLabelStyle("GM - Borehole");
			if (pointLabelStyle == null) { throw new Exception(_landServices.CreateMissingStyleErrorMessage("Point Label", "GM - Borehole")); }
			return pointLabelStyle;
		}

		/// <summary>
		/// The point style name here differs from the label style name used by
		/// GetBoreholePointLabelStyle.
		/// </summary>
		public Autodesk.Civil.DatabaseServices.Styles.PointStyle GetBoreholePointStyle() {
			var pointStyle = _landServices.GetPointStyle("GM - BH");
			if (pointStyle == null) { throw new Exception(_landServices.CreateMissingStyleErrorMessage("Point", "GM - BH")); }
			return pointStyle;
		}

		public LabelStyle GetBoreholeLocationPointLabelStyle() {
			var pointLabelStyle = _landServices.GetPointLabelStyle("GM - BoreholeLocation");
			if (pointLabelStyle == null) { throw new Exception(_landServices.CreateMissingStyleErrorMessage("Point Label", "GM - BoreholeLocation")); }
			return pointLabelStyle;
		}

		public Autodesk.Civil.DatabaseServices.Styles.PointStyle GetBoreholeLocationPointStyle() {
			var pointStyle = _landServices.GetPointStyle("GM - Location");
			if (pointStyle == null) { throw new Exception(_landServices.CreateMissingStyleErrorMessage("Point", "GM - Location")); }
			return pointStyle;
		}
	}
}
