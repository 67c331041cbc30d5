/*
 * Checks AcadDocumentService on a new drawing: settings saved per group into the drawing, read
 * back in a later transaction and then erased, layers found or created by name, and colour text
 * checked by ColorValidator. Open gives each test its own drawing with a running transaction; the
 * settings test commits and starts new transactions between saving and reading.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.CADServices.Lensing;
using Xunit;
using Color = Autodesk.AutoCAD.Colors.Color;

namespace Belretec.Dalretro.Tests.CadServices;

public class DocumentServiceTests
{
    // A new drawing opened through the host stand-in, with the service's transaction running on it.
    internal static (Document doc, AcadDocumentService service, AcadTransactionManager transaction) Open()
    {
        var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.Start(TextReader.Null, TextWriter.Null);
        var service = new AcadDocumentService();
        return (doc, service, service.StartTransaction(doc));
    }

    [Fact]
    public void ApplicationSettings_SavedPerGroupIntoDrawing_ReadBack_ThenErased()
    {
        var (doc, service, transaction) = Open();
        var repository = new ApplicationSettingsRepository(service);
        var settings = repository.GetApplicationSettings();
        settings.ProjectId = "P-7";
        settings.SelectedLocationTypes = new List<string> { "BH", "TP" };
        settings.MinimumDepth = 2.5;
        settings.StratumSurfacesExistingGroundSurfaceName = "EG";
        settings.StratumSurfacesExtensionPointDistanceMethod = ExtensionPointDistanceType.UserDefined;
        // The alignment name belongs to neither group saved below, so it reads back as null.
        settings.AlignmentName = "not saved";
        repository.SaveApplicationSettings(settings, doc, ApplicationSettingsRepository.SettingsType.ManageData);
        repository.SaveApplicationSettings(settings, doc, ApplicationSettingsRepository.SettingsType.BuildSurfaces);
        transaction.CommitTransaction();

        // The read below runs in a new transaction, after the two saves have been committed.
        transaction = service.StartTransaction(doc);
        var read = repository.GetApplicationSettings();
        Assert.True(read.IsManageDataSettingsSaved && read.IsBuildSurfacesSettingsSaved);
        Assert.Equal(("P-7", 2.5, "EG"), (read.ProjectId, read.MinimumDepth, read.StratumSurfacesExistingGroundSurfaceName));
        Assert.Equal(new[] { "BH", "TP" }, read.SelectedLocationTypes);
        Assert.Equal(ExtensionPointDistanceType.UserDefined, read.StratumSurfacesExtensionPointDistanceMethod);
        // Nothing from the subsurface profiles group was saved, so its values and its saved flag
        // come back empty.
        Assert.Null(read.PolylineBoundaryHandle);
        Assert.False(read.IsSubsurfaceProfilesSettingsSaved);
        Assert.Null(read.AlignmentName);

        repository.EraseApplicationSettings();
        transaction.CommitTransaction();
        // The remaining steps run inside this new transaction, which the test does not keep.
        service.StartTransaction(doc);
        read = repository.GetApplicationSettings();
        Assert.False(read.IsManageDataSettingsSaved || read.IsBuildSurfacesSettingsSaved);
        Assert.Null(read.ProjectId);

        // Subsurface profiles that draw strata read back as strata.
        read.ProfileStickLogSettings.StratumType = Belretec.Dalretro.CADServices.ApplicationSettings.StratumType.Stratum;
        repository.SaveApplicationSettings(read, doc, ApplicationSettingsRepository.SettingsType.SubsurfaceProfiles);
        Assert.Equal(Belretec.Dalretro.CADServices.ApplicationSettings.StratumType.Stratum, repository.GetApplicationSettings().ProfileStickLogSettings.StratumType);
    }

    [Fact]
    public void GetLayerId_CreatesMissingLayerWithColourAndFrozenState_FindsExisting_RefusesWhenNotCreating()
    {
        var (_, service, _) = Open();
        // Layer created with ACI colour 1 and frozen.
        var id = service.GetLayerId("GM-TEST", true, Color.FromColorIndex(ColorMethod.ByAci, 1), true);
        var layer = (LayerTableRecord)service.GetObject(id, OpenMode.ForRead);
        Assert.Equal(("GM-TEST", (short)1, true), (layer.Name, layer.Color.ColorIndex, layer.IsFrozen));

        // For a layer that exists already, the same id comes back and the colour and frozen
        // arguments make no change: the layer stays frozen.
        Assert.Equal(id, service.GetLayerId("GM-TEST", true, Color.FromColorIndex(ColorMethod.ByAci, 3), false));
        Assert.True(layer.IsFrozen);
        Assert.Equal(id, service.GetLayerId("GM-TEST"));
        // The single-argument call gives null for a missing layer, while the explicit false below
        // throws.
        Assert.Null(service.GetLayerId("GM-NONE"));
        Assert.Throws<Exception>(() => service.GetLayerId("GM-NONE", false));

        var plain = (LayerTableRecord)service.GetObject(service.GetLayerId("GM-PLAIN", true), OpenMode.ForRead);
        // A layer created with no colour has colour index 0, is plottable and is not frozen.
        Assert.Equal(((short)0, true, false), (plain.Color.ColorIndex, plain.IsPlottable, plain.IsFrozen));
    }

    [Theory]
    [InlineData("40", "ByAci 40")]
    [InlineData(" 255, 191 ,0", "ByColor 255,191,0")]
    [InlineData("0", "color index must be between 1 and 255")]
    [InlineData("256", "color index must be between 1 and 255")]
    [InlineData("red", "must be numeric")]
    [InlineData("1,2,256", "RGB values must be between 0 and 255")]
    [InlineData("1,x,3", "RGB value must contain 3 integers (ex: 255,191,0)")]
    [InlineData("1,2", "must be a color index (ex: 40) or an RGB value (ex: 255,191,0)")]
    public void ColorValidator_AcceptsAciIndexOrRgb(string text, string expected)
    {
        var (isValid, error, color) = ColorValidator.ValidateColor(text);
        // A valid colour is shown as its method followed by its index or RGB triple, and an
        // invalid one as its error text, so one expected string covers both outcomes.
        Assert.Equal(expected, isValid
            ? $"{color.ColorMethod} {(color.IsByAci ? color.ColorIndex.ToString() : $"{color.Red},{color.Green},{color.Blue}")}"
            : error);
        // A colour is returned exactly when the text is valid.
        Assert.Equal(isValid, color != null);
    }
}
