using Autodesk.Gis.Map.ObjectData;
using OSGeo.MapGuide;
using MgPoint = OSGeo.MapGuide.MgPoint;

namespace Belretec.Dalretro.CADServices
{
    using DomainPersistence;
    using System;
    using MapApplication = Autodesk.Gis.Map.MapApplication;

    public class CoordinateSystemManager
    {
        private MapApplication _mapApp;
        private MapServices _mapServices;

        public CoordinateSystemManager(MapServices mapServices)
        {
            _mapServices = mapServices;
            // The map application is also fetched again on each call, so this cached field is not
            // relied on by the methods shown.
            _mapApp = _mapServices.GetMapApplication();
        }

        /// <summary>
        /// Gets the current CSCode for the active project
        /// </summary>
        /// <returns>CSCode used by all objects in the current project</returns>
        public string GetCurrentCoordinateSystem()
        {
            var mapApp = _mapServices.GetMapApplication();
            // Read live from the active project so a change made elsewhere is seen.
            return mapApp.ActiveProject.Projection;
        }

        /// <summary>
        /// Gets the CoordinateSystemDefinition of the current project
        /// </summary>
        /// <returns>Coordinate System Definition object</returns>
        public MgCoordinateSystem GetCurrentCoordinateSystemDefinition()
        {
            MgCoordinateSystem cs = null;

            var csCode = GetCurrentCoordinateSystem();
            // An empty code means the project has no coordinate system, and null is returned.
            if (csCode != String.Empty)
            {
                cs = GetCoordinateSystemDefinition(csCode);
            }
            return cs;
        }

        public MgCoordinateSystem GetCoordinateSystemDefinition(string csCode)
        {
            // Blank codes return null instead of querying the dictionary.
            if (string.IsNullOrWhiteSpace(csCode))
            {
                return null;
            }
            MgCoordinateSystemFactory cf = new MgCoordinateSystemFactory();
            MgCoordinateSystemCatalog csc = cf.GetCatalog();
            MgCoordinateSystemDictionary dict = csc.GetCoordinateSystemDictionary();
            return dict.GetCoordinateSystem(csCode);
        }

        /// <summary>
        /// Find and return a Coordinate System Definition for the specified EPSG Code
        /// </summary>
        /// <param name="epsgCode">EPSG code of the Coordinate System to find</param>
        /// <returns>The Coordinate System Definition found or NULL if not found</returns>
        public MgCoordinateSystem GetCoordinateSystemDefinition(int? epsgCode)
        {
            MgCoordinateSystemFactory cf = new MgCoordinateSystemFactory();
            MgCoordinateSystemCatalog csc = cf.GetCatalog();
            MgCoordinateSystemDictionary dict = csc.GetCoordinateSystemDictionary();
            MgCoordinateSystemEnum enumeration = dict.GetEnum();
            int size = dict.GetSize();
            // Fetches every entry in one batch, sized to the dictionary count.
            MgDisposableCollection coordinateSystems = enumeration.Next(size);
            for (int i = 0; i < size; i++)
            {
                MgCoordinateSystem cs = coordinateSystems.GetItem(i) as MgCoordinateSystem;
                // A null epsgCode compares equal only to systems whose EpsgCode is also null under
                // lifted nullable equality.
                if (cs.EpsgCode == epsgCode)
                {
                    return cs;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the coordinate system for the active project
        /// </summary>
        /// <param name="csCode">csCode of the new coordinate system for the current project</param>
        /// <returns>The coordinate system definition for the set coordinate system (NULL if not found)</returns>
        public MgCoordinateSystem SetCurrentCoordinateSystem(string csCode)
        {
            if (csCode == null)
            {
                // Null is stored as empty, which clears the project's coordinate system.
                csCode = "";
            }
            _mapServices.GetMapApplication().ActiveProject.Projection = csCode;
            return GetCoordinateSystemDefinition(csCode);
        }

        /// <summary>
        /// Sets the coordinate system for the active project
        /// </summary>
        /// <param name="EpsgCode">EPSG Code of the new coordinate system for the current project</param>
        /// <returns>The coordinate system definition for the set coordinate system (NULL if not found)</returns>
        public MgCoordinateSystem SetCurrentCoordinateSystem(int? EpsgCode)
        {
            var cs = GetCoordinateSystemDefinition(EpsgCode);
            // An unknown EPSG code leaves the project projection unchanged.
            if (cs != null)
            {
                _mapServices.GetMapApplication().ActiveProject.Projection = cs.CsCode;
            }

            return cs;
        }
    }
}
