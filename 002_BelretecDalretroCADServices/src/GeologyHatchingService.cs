/*
 * Creates AutoCAD hatch entities from geology hatch styles and links borehole strata to the styles
 * held in a hatch style configuration. RenderHatch chooses a renderer from the style, and
 * RenderByHatchPattern builds a pattern or gradient hatch bound associatively to a polyline.
 * AssignHatchStylesToBoreholeStrata loads the configuration and assigns styles to strata. When
 * none match and the user agrees, it calls CreateHatchStylesForUnassignedGeologyNames to generate
 * and save new styles, then loads and assigns again.
 */
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.DomainPersistence;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GradientType = Autodesk.AutoCAD.GraphicsInterface.GradientType;

namespace Belretec.Dalretro.CADServices;

public static class GeologyHatchingService
{
    /// <summary>
    /// Returns null for a null style or one with neither a pattern nor a block name; a pattern
    /// takes precedence when both are set.
    /// </summary>
    public static Hatch RenderHatch(AcadDocumentService docService, BlockTableRecord blockDef, Polyline hatchBoundary, GeologyHatchStyle hatchStyle, double drawingScale)
    {
        if (hatchStyle == null)
            return null;

        if (!string.IsNullOrWhiteSpace(hatchStyle.HatchPattern))
        {
            return RenderByHatchPattern(docService, blockDef, hatchBoundary, hatchStyle, drawingScale);
        }
        else if (!string.IsNullOrWhiteSpace(hatchStyle.BlockName))
        {
            return RenderByBlock(docService, blockDef, hatchBoundary, hatchStyle, drawingScale);
        }

        return null;
    }

    private static Hatch RenderByHatchPattern(AcadDocumentService docService, BlockTableRecord blockDef, Polyline boundary, GeologyHatchStyle hatchStyle, double drawingScale)
    {
        // HatchPatternExists is set only by ValidatePatternsAndBlocks, so styles loaded without
        // validation produce no hatch here.
        if (!hatchStyle.HatchPatternExists)
            return null;

        Hatch newHatch = new Hatch();
        // A null blockDef appends the hatch through docService.AppendEntity; otherwise it is
        // appended to that block record and passed to docService.AddNewlyCreatedDBObject. Either
        // way the hatch is added before the associative boundary loop is appended below.
        if (blockDef == null)
            docService.AppendEntity(newHatch);
        else
        {
            blockDef.AppendEntity(newHatch);
            docService.AddNewlyCreatedDBObject(newHatch, true);
        }

        // Boilerplate settings
        newHatch.SetDatabaseDefaults();
        newHatch.Associative = true;

        // Special gradient hatch styles
        string hatchPattern = hatchStyle.HatchPattern;

        try
        {
            // Patterns starting with GR_ make a gradient; the nine names below map to predefined
            // gradient names, and any other GR_ name leaves a gradient object with no gradient
            // set.
            if (hatchPattern.StartsWith("GR_"))
            {
                newHatch.HatchObjectType = HatchObjectType.GradientObject;
                string gradType = null;

                switch (hatchStyle.HatchPattern)
                {
                    case "GR_LINEAR":
                        // The predefined gradient name is the enum name in upper case without its
                        // "GRAD" prefix, for example "LINEAR".
                        gradType = GradientType.GradLinear.ToString().ToUpper();
                        break;
                    case "GR_CYLIN":
                        gradType = GradientType.GradCylinder.ToString().ToUpper();
                        break;
                    case "GR_INVCYL":
                        gradType = GradientType.GradInvCylinder.ToString().ToUpper();
                        break;
                    case "GR_SPHER":
                        gradType = GradientType.GradSpherical.ToString().ToUpper();
                        break;
                    case "GR_HEMISP":
                        gradType = GradientType.GradHemispherical.ToString().ToUpper();
                        break;
                    case "GR_CURVED":
                        gradType = GradientType.GradCurved.ToString().ToUpper();
                        break;
                    case "GR_INVSPH":
                        gradType = GradientType.GradInvSpherical.ToString().ToUpper();
                        break;
                    case "GR_INVHEM":
                        gradType = GradientType.GradInvHemispherical.ToString().ToUpper();
                        break;
                    case "GR_INVCUR":
                        gradType = GradientType.GradInvCurved.ToString().ToUpper();
                        break;
                    default:
                        break;
                }

                if (gradType != null)
                    newHatch.SetGradient(GradientPatternType.PreDefinedGradient, gradType.Substring("GRAD".Length));

                // Hatch colour sits at the start of the gradient and background colour at the end;
                // without a background colour, the gradient colours are not set here.
                if (hatchStyle.BackgroundColor != null)
                {
                    List<GradientColor> gradientColors = new List<GradientColor>()
                    {
                        new GradientColor(hatchStyle.HatchColor, 0.0f),
                        new GradientColor(hatchStyle.BackgroundColor, 1.0f)
                    };
                    newHatch.SetGradientColors(gradientColors.ToArray());
                }
            }
            else
            {
                newHatch.SetHatchPattern(HatchPatternType.PreDefined, hatchPattern);
            }
        }
        catch (Exception)
        {
            // Any failure setting the gradient or pattern, such as a pattern name the drawing does
            // not know, falls back to a solid fill.
            newHatch.SetHatchPattern(HatchPatternType.PreDefined, "SOLID");
        }

        // Scale and angle apply only to pattern hatches, not gradients. The scale is multiplied by
        // the drawing scale, so 0.5 at drawing scale 100 gives 50; the angle is converted from
        // degrees, so 45 becomes about 0.785 radians.
        if (newHatch.HatchObjectType == HatchObjectType.HatchObject)
        {
            if (hatchStyle.HatchScale != null)
            {
                newHatch.PatternScale = (double)hatchStyle.HatchScale.Value * drawingScale;
            }
            if (hatchStyle.Angle != null)
            {
                // Convert to radians. Set angle is in radians.
                newHatch.PatternAngle = (double)hatchStyle.Angle.Value * Math.PI / 180;
            }
        }

        if (hatchStyle.HatchColor != null)
        {
            newHatch.Color = hatchStyle.HatchColor;
        }

        // A background colour is not applied to the SOLID pattern.
        if (hatchStyle.BackgroundColor != null && hatchStyle.HatchPattern != "SOLID")
        {
            newHatch.BackgroundColor = hatchStyle.BackgroundColor;
        }

        // The boundary is referenced by ObjectId, so the polyline must already be in the database;
        // with Associative set, the hatch follows later edits of that polyline.
        newHatch.AppendLoop(HatchLoopTypes.Outermost, new ObjectIdCollection(new ObjectId[] { boundary.ObjectId }));
        newHatch.EvaluateHatch(true);
        
        return newHatch;
    }

    private static Hatch RenderByBlock(AcadDocumentService docService, BlockTableRecord blockDef, Polyline boundary, GeologyHatchStyle hatchStyle, double drawingScale)
    {
        return null;
    }

    /// <summary>
    /// Creates an unassociative solid hatch.
    /// </summary>
    public static Hatch RenderSolidHatch(AcadDocumentService docService, Polyline boundary, Autodesk.AutoCAD.Colors.Color color = null)
    {
        Hatch newHatch = new Hatch();
        docService.AppendEntity(newHatch);

        // Boilerplate settings
        newHatch.SetDatabaseDefaults();
        newHatch.SetHatchPattern(HatchPatternType.PreDefined, "SOLID");
        // Not associative, so later edits of the boundary polyline do not update this hatch; a
        // null colour leaves the database default.
        newHatch.Associative = false;

        if (color != null)
        {
            newHatch.Color = color;
        }

        newHatch.AppendLoop(HatchLoopTypes.Outermost, new ObjectIdCollection(new ObjectId[] { boundary.ObjectId }));
        newHatch.EvaluateHatch(true);

        return newHatch;
    }

    /// <summary>
    /// Throws with the text from GetErrorMessage when the file has parse errors. Returns the
    /// configuration it loaded, reloaded if styles were generated.
    /// </summary>
    public static GeologyHatchStyleConfiguration AssignHatchStylesToBoreholeStrata(AcadDocumentService docService, string geologyHatchStyleConfigurationPath, string projectId, List<Borehole> stickLogBoreholes, string geologyField)
    {
        // Assign Hatch Styles
        GeologyHatchStyleConfiguration config = new GeologyHatchStyleConfiguration(docService, geologyHatchStyleConfigurationPath);
        config.LoadFromFile(validateHatchPatternsAndBlockDefinitions: true);
        if (config.Errors.Count > 0)
        {
            throw new Exception(config.GetErrorMessage());
        }

        int hatchStylesAssigned = 0;
        foreach (var borehole in stickLogBoreholes)
        {
            hatchStylesAssigned += borehole.AssignHatchStylesToStrata(geologyField, config.HatchStyleLookup, config.DefaultHatchStyle);
        }

        // Zero assignments across all boreholes means no stratum matched, so the user is asked
        // whether to generate styles.
        if (hatchStylesAssigned == 0)
        {
            DialogResult result = System.Windows.Forms.MessageBox.Show($"None of the strata in the current project have matching hatch styles in the following config file.\r\n{geologyHatchStyleConfigurationPath}\r\n" +
                $"\r\nHatch styles are automatically generated when you import borehole data using Manage Data, and are used to assign colors/hatching to strata. Once the hatch styles have been generated, you can modify them by editing the file referenced above." +
                $"\r\nThe hatch styles may not exist if they were manually deleted from the config file or the database was copied from another location." +
                $"\r\n\r\nWould you like to generate the hatch styles now?", "Generate Hatch Styles?", MessageBoxButtons.YesNo);

            if(result == DialogResult.Yes)
            {
                // This writes the new styles to the same file through a separate configuration
                // instance, so config must be reloaded from the file to see them.
                CreateHatchStylesForUnassignedGeologyNames(docService, geologyHatchStyleConfigurationPath, projectId);

                config.LoadFromFile(validateHatchPatternsAndBlockDefinitions: true);

                foreach (var borehole in stickLogBoreholes)
                {
                    hatchStylesAssigned += borehole.AssignHatchStylesToStrata(geologyField, config.HatchStyleLookup, config.DefaultHatchStyle);
                }
            }
        }

        return config;
    }

    /// <summary>
    /// Loads without validation because only codes and colours are generated here, then saves the
    /// merged lookup back to the file with a backup. If the file has parse errors, the lookup stays
    /// empty and Save writes nothing.
    /// </summary>
    public static void CreateHatchStylesForUnassignedGeologyNames(AcadDocumentService docService, string geologyHatchStyleConfigurationPath, string projectId)
    {
        // Generate Hatch Styles
        GeologyHatchStyleConfiguration config = new GeologyHatchStyleConfiguration(docService, geologyHatchStyleConfigurationPath);
        config.LoadFromFile(validateHatchPatternsAndBlockDefinitions: false);

        var standardHatchColors = config.GenerateHatchStyleColors();
        var hatchStyleLookup = config.HatchStyleLookup;

        // Strata are read for the whole project, not only for the boreholes being drawn.
        var strata = IoC.Container.Resolve<AGMBoringRepository>().GetStrata(projectId);

        // Create hatch styles for borehole strata geology names that are missing from the hatch style collection.
        var geologyNames = strata.Select(o => o.LegendCode).Where(o => !string.IsNullOrWhiteSpace(o)).Distinct();
        // The four passes share one lookup, so a name added in an earlier pass, such as a legend
        // code that also appears as a geology code, is skipped in later passes. Colour choice
        // restarts from the front of the list in each pass.
        config.GenerateHatchStylesForGeologyNames(hatchStyleLookup, standardHatchColors, geologyNames);

        geologyNames = strata.Select(o => o.GeologyCode1).Where(o => !string.IsNullOrWhiteSpace(o)).Distinct();
        config.GenerateHatchStylesForGeologyNames(hatchStyleLookup, standardHatchColors, geologyNames);

        geologyNames = strata.Select(o => o.GeologyCode2).Where(o => !string.IsNullOrWhiteSpace(o)).Distinct();
        config.GenerateHatchStylesForGeologyNames(hatchStyleLookup, standardHatchColors, geologyNames);

        geologyNames = strata.Select(o => o.BGSCode).Where(o => !string.IsNullOrWhiteSpace(o)).Distinct();
        config.GenerateHatchStylesForGeologyNames(hatchStyleLookup, standardHatchColors, geologyNames);

        // Update the geology hatch style config file.
        config.Save();
    }
}
