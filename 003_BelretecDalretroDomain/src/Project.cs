/*
 * Identifies a project by id, name, location and CSCode, and turns that into a display label
 * through ToString.
 */
using System;

namespace Belretec.Dalretro.Domain;

public class Project
{
    public Project() { }

    public Project(string projectId, string projectName, string projectLocation, string csCode)
    {
        ProjectId = projectId;
        ProjectName = projectName;
        ProjectLocation = projectLocation;
        CSCode = csCode;
    }

    public int Id { get; set; }

    public string ProjectId { get; set; }

    public string ProjectName { get; set; }

    public string ProjectLocation { get; set; }

    public string CSCode { get; set; }

    public override string ToString()
    {
        // Shows "id | name" when both are present and the id alone when only the id is present.
        // The result is an empty string whenever the id is blank, even if a name exists.
        if (!String.IsNullOrWhiteSpace(ProjectId) && !String.IsNullOrWhiteSpace(ProjectName))
        {
            return ProjectId + " | " + ProjectName;
        }
        else if (!String.IsNullOrWhiteSpace(ProjectId))
        {
            return ProjectId;
        }
        else
        {
            return ""; // just show empty
        }
    }
}
