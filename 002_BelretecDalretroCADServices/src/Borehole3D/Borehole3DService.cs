/*
 * Manages the drawing groups that hold 3D boreholes: it counts them, erases them, and creates one
 * per borehole through Borehole3D. Each group is keyed in the group dictionary by "GM - StickLog -
 * 3D - " followed by the boring id. Counting and deleting find groups by that prefix. Creation
 * scales sizes by the drawing scale and puts all entities on one layer, which is frozen unless the
 * current view is 3D.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Belretec.Dalretro.Domain;

namespace Belretec.Dalretro.CADServices.Borehole3D
{
	public class Borehole3DService
	{
		private AcadDocumentService _docService;
		private LandServices _landServices;

		public Borehole3DService(LandServices landServices)
		{
			_docService = landServices.DocService;
			_landServices = landServices;
		}

		public int Get3DBoreholesCount()
		{
			// Removing the placeholder leaves the same prefix that Create3DBoreholes formats with
			// the boring id.
			string groupIdPrefix = "GM - StickLog - 3D - {0}".Replace("{0}", "");
			DBDictionary groupDbDictionary = _docService.GetGroupDbDictionary();

			return _docService.GetGroupLookup().Where(o => o.Key.StartsWith(groupIdPrefix)).Count();
		}

		public void Delete3DBoreholes()
		{
			string groupIdPrefix = "GM - StickLog - 3D - {0}".Replace("{0}", "");
			DBDictionary groupDbDictionary = _docService.GetGroupDbDictionary();

			foreach (var item in _docService.GetGroupLookup())
			{
				string groupId = item.Key;
				if (groupId.StartsWith(groupIdPrefix))
				{
					Group group = item.Value;
					foreach (ObjectId id in group.GetAllEntityIds())
					{
						// Each member is opened for read and upgraded only when needed, before it
						// is erased.
						var entity = _docService.GetObject(id, OpenMode.ForRead, false);
						if (!entity.IsWriteEnabled)
							entity.UpgradeOpen();
						entity.Erase();
					}

					if (!group.IsWriteEnabled)
						group.UpgradeOpen();

					// The dictionary entry is removed only after all of the group's entities are
					// erased.
					groupDbDictionary.Remove(groupId);
				}
			}
		}

		public int Create3DBoreholes(List<Dalretro.Domain.Borehole> boreholes, double labelHeight, double diameter, double verticalExaggeration, string geologyField)
		{
			double drawingScale = _landServices.GetDrawingScale();
			// Label height and diameter follow the drawing scale; vertical exaggeration does not.
			labelHeight *= drawingScale;
			diameter *= drawingScale;
			ObjectId textStyleId = _docService.GetTextStyle("GM - Annotative").ObjectId;
			DBDictionary dbDictionary = _docService.GetGroupDbDictionary();

			ObjectId layerId = _docService.GetLayerId("GM-STICKLOG-3D", true);
			// The layer's frozen state is set from the current view on every call.
			bool is3DView = _docService.GetIs3DView();
			((LayerTableRecord)_docService.GetObject(layerId, OpenMode.ForWrite, false)).IsFrozen = !is3DView;

			var index = 0;
			foreach (Dalretro.Domain.Borehole borehole in boreholes)
			{
				string boreholeId = string.Format("GM - StickLog - 3D - {0}", borehole.BoringId);
				// The group is registered before rendering, so when Render returns false it stays
				// in the dictionary with no members and is not counted.
				Group group = new Group("", true);

				dbDictionary.SetAt(boreholeId, group);
				_docService.AddNewlyCreatedDBObject(group, true);

				Borehole3D btd = new Borehole3D(_docService, borehole, diameter, verticalExaggeration, geologyField);
				if (btd.Render(group, layerId, textStyleId, labelHeight))
					index++;
			}
			// Counts only boreholes that had strata for the given geology field.
			return index;
		}
	}
}
