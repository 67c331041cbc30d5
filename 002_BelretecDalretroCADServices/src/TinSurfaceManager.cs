/*
 * Moves drawing surfaces whose names start with "GM - " into a folder structure and tags them with
 * typed properties. A probe call to the root-folder lookup decides whether the upgrade already
 * ran; only then is the root folder created. Non-stratum surfaces go into the root folder, and
 * stratum surfaces go into a separate full-stratum folder. Each surface's current style name is
 * read from its style object and stored with its type through XDataRepository.
 */
using System;
using System.Linq;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Belretec.Dalretro.CADServices.ValueObjects;
using Autodesk.AutoCAD.DatabaseServices;


namespace Belretec.Dalretro.CADServices
{
    public class TinSurfaceManager
    {
        private AcadDocumentService _docService;
        private LandServices _landServices;
        public TinSurfaceManager(AcadDocumentService docService, LandServices landServices)
        {
            _docService = docService;
            _landServices = landServices;
        }

        public bool UpgradeSurfacesToNewFolderStructure()
        {
            var surfaces = _landServices.GetSurfaces()
                .Where(o => o.Name.StartsWith("GM - "))
                .ToList();
            // This call passes false and is used as a probe: a non-null folder means the structure
            // exists, so the method returns false and changes nothing.
            var rootFolder = _landServices.GetOrCreateGeotechModelerRootSurfaceFolder(false);
            if (rootFolder != null)
            {
                // assume it's already been done if the root folder already exists.
                return false;
            }

            rootFolder = _landServices.GetOrCreateGeotechModelerRootSurfaceFolder(true);

            // This is a lazy query over the list, so it is re-evaluated by Contains, Any and the
            // loop below; the results stay the same because the list is not changed.
            var stratumSurfaces = surfaces.Where(o => o.Name.StartsWith("GM - Stratum - "));

            foreach (var surface in surfaces.Where(o => !stratumSurfaces.Contains(o)))
            {
                rootFolder.AddEntity(surface.ObjectId);
                var style = (SurfaceStyle)surface.StyleId.GetObject(OpenMode.ForRead, false);
                // Only these two names get properties saved; any other non-stratum "GM - " surface
                // is moved into the root folder without being tagged.
                if (surface.Name == "GM - Top Surface")
                {
                    XDataRepository.SaveTinSurfaceProperties(_docService, surface, new GmSurfaceProperties(GmSurfaceType.Top, style.Name));
                }
                else if (surface.Name == "GM - Master Graph")
                {
                    XDataRepository.SaveTinSurfaceProperties(_docService, surface, new GmSurfaceProperties(GmSurfaceType.TrianglesGraph, style.Name));
                }
            }

            // The full-stratum folder is created only when at least one stratum surface exists.
            if (stratumSurfaces.Any())
            {
                var surfaceFolder = _landServices.GetOrCreateGeotechModelerFullStratumSurfaceFolder(true);
                foreach (var surface in stratumSurfaces)
                {
                    var style = (SurfaceStyle)surface.StyleId.GetObject(OpenMode.ForRead, false);
                    surfaceFolder.AddEntity(surface.ObjectId);
                    XDataRepository.SaveTinSurfaceProperties(_docService, surface, new GmSurfaceProperties(GmSurfaceType.FullStratum, style.Name));
                }
            }

            return true;
        }
    }
}
