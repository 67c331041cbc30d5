/*
 * Builds a Project table row from an AGS PROJ record. The project id comes from the caller, not
 * from the record, and this constructor leaves CSCode null.
 */
using Belretec.Dalretro.Domain.AGS;
using Dapper.Contrib.Extensions;

namespace Belretec.Dalretro.Domain.AGM
{
    [TableAttribute("Project")]
    public class DbProject
    {
        public int Id { get; set; }
        public string ProjectId { get; set; }
        public string ProjectName { get; set; }
        public string ProjectLocation { get; set; }
        public string CSCode { get; set; }

        public DbProject()
        {

        }

        public DbProject(string projectId, PROJ proj)
        {
            ProjectId = projectId;
            ProjectName = proj.PROJ_NAME;
            ProjectLocation = proj.PROJ_LOC;
        }
    }
}
