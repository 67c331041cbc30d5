/*
 * Wraps a named drawing group that holds label entities, and tags the group with its parent
 * diagram's id through extended data. The constructor looks the group up by name and reads the
 * tag. CreateGroup makes a fresh group under the same name and writes ParentId to it. Delete
 * erases the member entities and then the group.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace Belretec.Dalretro.CADServices
{
    public class StickLogLabels
    {
        private string _parentId;

        AcadDocumentService _docService;

        LandServices _landServices;

        Group _hatchAreaGroup;

        public StickLogLabels(LandServices landServices, string Id)
        {
            _docService = landServices.DocService;
            _landServices = landServices;
            GroupName = Id;

            // When the lookup yields no group, ReadParentId returns null.
            GetAcadHatchAreaObject();

            // get AutoCAD extended data
            ParentId = ReadParentId();
        }

        public string GroupName { get; set; }

        public string ParentId
        {
            get
            {
                return _parentId;
            }
            set
            {
                _parentId = value;
            }
        }

        void StoreParentId()
        {
            XDataRepository.SetObjectTag(_docService, _hatchAreaGroup, "StickLogDiagramId", _parentId);
        }

        string ReadParentId()
        {
            string id = null;
            if (_hatchAreaGroup != null)
            {
                id = XDataRepository.GetObjectTag(_docService, _hatchAreaGroup, "StickLogDiagramId");
            }

            return id;
        }

        void GetAcadHatchAreaObject()
        {
            _hatchAreaGroup = _docService.GetGroup(GroupName);
        }

        public Group? GetAutoCADObjects()
        {
            return _hatchAreaGroup;
        }

        public void Add(Entity entity)
        {
            // Requires a group, either found by the constructor lookup or made by CreateGroup.
            _hatchAreaGroup.Append(entity.ObjectId);
        }

        /// <summary>
        /// Creates a new group.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Replaces the group, if it already exists.
        /// </para>
        /// </remarks>
        public void CreateGroup()
        {
            // creates a new group under the group name
            // (replaces the group if it already exists)
            DBDictionary gd = _docService.GetGroupDbDictionary();

            // create group
            Group styleGroup = new Group("", false);
            gd.SetAt(GroupName, styleGroup);
            _docService.AddNewlyCreatedDBObject(styleGroup, true);
            _hatchAreaGroup = styleGroup;
            // Only CreateGroup stores the tag, so ParentId must be set beforehand for the group to
            // carry it.
            StoreParentId();
        }

        public void Delete()
        {
            // Member entities are each opened for write and erased first; the group is then
            // upgraded and erased.
            foreach (var entityId in _hatchAreaGroup.GetAllEntityIds())
            {
                _docService.GetObject(entityId, OpenMode.ForWrite, false).Erase();
            }

            if (!_hatchAreaGroup.IsWriteEnabled)
            {
                _hatchAreaGroup.UpgradeOpen();
            }

            _hatchAreaGroup.Erase();
        }
    }
}
