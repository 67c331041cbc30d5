/*
 * Backs a geology hatch-style editor window: it loads a configuration that maps geology codes to
 * hatch styles, shows it in the view, and saves, imports or exports those styles. Each public
 * operation opens a transaction on the active AutoCAD document and locks the document. It then
 * builds a fresh GeologyHatchStyleConfiguration from the path in the application config and works
 * on it. It always aborts the transaction at the end, so no drawing changes are committed.
 * Exceptions are shown through MessageHelper instead of being passed up. During import,
 * GetHatchStyleDifferences and NumbersAreEqual sort the incoming styles into groups before the
 * user chooses how to merge them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belretec.Dalretro.AutoCADPlugin.CommonUI;
using Belretec.Dalretro.AutoCADPlugin;
using Belretec.Dalretro.AutoCADPlugin.GeologyHatchStyleEditor;
using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.Domain;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Belretec.Dalretro.AutoCADPlugin.GeologyHatchStyleEditor
{
    /// <summary>
    /// Presenter half of the editor's view/presenter pair; the view calls back into these public
    /// methods after the constructor registers this instance with it.
    /// </summary>
    public class GeologyHatchStyleEditorPresenter : PresenterBase, IGeologyHatchStyleEditorPresenter
    {
        /// <summary>
        /// View that supplies grid contents, the deleted-code map and the import flag, and that
        /// receives the styles to display.
        /// </summary>
        private IGeologyHatchStyleEditorView _view;
        /// <summary>
        /// Holds the concrete config type because the hatch-style configuration path is read from
        /// it on every operation.
        /// </summary>
        private ApplicationConfig _appConfig;




        /// <summary>
        /// The view learns its presenter before anything else is stored, and appConfig must be an
        /// ApplicationConfig or the cast throws InvalidCastException.
        /// </summary>
        public GeologyHatchStyleEditorPresenter(IGeologyHatchStyleEditorView view, IApplicationConfig appConfig, AcadDocumentService docService)
        {
            _view = view;
            _view.SetPresenter(this);

            _appConfig = (ApplicationConfig)appConfig;
            _docService = docService;
        }

        /// <summary>
        /// Populates the editor when the form loads by reading the configuration file once.
        /// </summary>
        public void OnFormLoad()
        {
            RetrieveAndDisplayHatchStyles();
        }

        /// <summary>
        /// Reads the hatch patterns from the document and the style configuration from disk, then
        /// passes both to the view; a failure is shown to the user rather than thrown.
        /// </summary>
        public void RetrieveAndDisplayHatchStyles()
        {
            // The transaction is only read from and is aborted in the finally block, so opening it
            // never changes the drawing.
            using (AcadTransactionManager trans = _docService.StartTransaction(Application.DocumentManager.MdiActiveDocument))
            {
                using (Autodesk.AutoCAD.ApplicationServices.DocumentLock l = _docService.AcadDoc.LockDocument())
                {
                    try
                    {
                        List<string> allHatchPatterns = _docService.GetHatchPatterns();

                        List<string> patterns = allHatchPatterns.OrderBy(o => o).ToList();
                        if (patterns.Count() > 0 && !string.IsNullOrWhiteSpace(patterns[0]))
                        {
                            patterns.Add("");
                        }

                        GeologyHatchStyleConfiguration config = new GeologyHatchStyleConfiguration(_docService, _appConfig.GeologyHatchStyleConfigurationPath);
                        config.LoadFromFile(true);
                        // Errors stop the display by throwing into the catch below, so the view
                        // keeps its previous contents; warnings only show a message box and
                        // loading continues.
                        if (config.Errors.Count > 0)
                        {
                            throw new Exception("The following errors were found in the configuration file found at the following location.\r\n" + config.ConfigFilePath + "\r\n\r\n" + string.Join("\r\n", config.Errors.Select(o => o.Location + "    |    " + o.Message)));
                        }
                        if (config.Warnings.Count > 0)
                        {
                            MessageBox.Show("The following warnings were found in the configuration file found at the following location.\r\n" + config.ConfigFilePath + "\r\n\r\n" + string.Join("\r\n", config.Warnings.Select(o => o.Location + "    |    " + o.Message)));
                        }
                        _view.DisplayHatchStyles(allHatchPatterns, config);
                    }
                    catch (Exception exc)
                    {
                        MessageHelper.ShowException(_view, exc);
                    }
                    finally
                    {
                        // Runs whether loading succeeded or failed, which guarantees the read-only
                        // transaction is discarded before the lock and transaction are disposed.
                        trans.AbortTransaction();
                    }
                }
            }
        }

        /// <summary>
        /// Merges the grid's styles with the ones on disk and writes the result; returns false only
        /// when an exception was caught and shown, true otherwise.
        /// </summary>
        public bool SaveHatchStyles()
        {
            using (AcadTransactionManager trans = _docService.StartTransaction(Application.DocumentManager.MdiActiveDocument))
            {
                using (Autodesk.AutoCAD.ApplicationServices.DocumentLock l = _docService.AcadDoc.LockDocument())
                {
                    try
                    {
                        GeologyHatchStyleConfiguration config = new GeologyHatchStyleConfiguration(_docService, _appConfig.GeologyHatchStyleConfigurationPath);
                        config.LoadFromFile(true);
                        // After an import, the styles on disk are dropped so that the saved result
                        // comes from the grid alone; the flag is reset first so the next save
                        // merges normally.
                        if (_view.StylesWereImported)
                        {
                            _view.StylesWereImported = false;
                            config.HatchStyleLookup.Clear();
                        }
                        // This check still runs after the lookup was cleared, so a file with
                        // errors blocks saving even after an import.
                        if (config.Errors.Count > 0)
                        {
                            throw new Exception("The following errors were found in the configuration file found at the following location.\r\n" + config.ConfigFilePath + "\r\n\r\n" + string.Join("\r\n", config.Errors.Select(o => o.Location + "    |    " + o.Message)));
                        }
                        if (config.Warnings.Count > 0)
                        {
                            MessageBox.Show("The following warnings were found in the configuration file found at the following location.\r\n" + config.ConfigFilePath + "\r\n\r\n" + string.Join("\r\n", config.Warnings.Select(o => o.Location + "    |    " + o.Message)));
                        }


                        // Merge rule: grid entries win, and file entries whose codes are neither
                        // in the grid nor in the deleted map are kept. Example: file has A, B, C;
                        // grid has an edited A; deleted has B; result is the grid's A plus the
                        // file's C.
                        Dictionary<string, GeologyHatchStyle> newHatchStyles = _view.RetrieveHatchStylesFromGrid();
                        Dictionary<string, string> deletedHatchStyles = _view.DeletedHatchStyles;
                        foreach (GeologyHatchStyle entry in config.HatchStyleLookup.Values)
                        {
                            if (!newHatchStyles.ContainsKey(entry.GeologyCode)
                                && !deletedHatchStyles.ContainsKey(entry.GeologyCode))
                            {
                                newHatchStyles.Add(entry.GeologyCode, entry);
                            }
                        }

                        // The lookup is rebuilt from the merged dictionary, whose keys are already
                        // unique, so Add cannot hit a duplicate key here.
                        config.HatchStyleLookup.Clear();
                        foreach (KeyValuePair<string, GeologyHatchStyle> style in newHatchStyles)
                        {
                            config.HatchStyleLookup.Add(style.Key, style.Value);
                        }
                        config.SaveEditorChanges(newHatchStyles.Values.ToList());
                    }
                    catch (Exception exc)
                    {
                        MessageHelper.ShowException(_view, exc);
                        return false;
                    }
                    finally
                    {
                        trans.AbortTransaction();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Lets the user pick a config file and merge its styles into the current ones for display.
        /// Returns false if either dialog is cancelled, and true otherwise, including after an
        /// error was shown.
        /// </summary>
        public bool ImportHatchStyles()
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Filter = "Config files (*.config)|*.config|All files (*.*)|*.*";
            dlg.Title = "Import Geology Hatch Styles";
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return false;
            }

            using (AcadTransactionManager trans = _docService.StartTransaction(Application.DocumentManager.MdiActiveDocument))
            {
                using (Autodesk.AutoCAD.ApplicationServices.DocumentLock l = _docService.AcadDoc.LockDocument())
                {
                    try
                    {
                        GeologyHatchStyleConfiguration existingStyleConfig = new GeologyHatchStyleConfiguration(_docService, _appConfig.GeologyHatchStyleConfigurationPath);
                        existingStyleConfig.LoadFromFile(true);
                        // This variable refers to the same dictionary as the configuration's
                        // lookup, so the additions and replacements below change
                        // existingStyleConfig directly.
                        Dictionary <string, GeologyHatchStyle> existingStyles = existingStyleConfig.HatchStyleLookup;
                        if (existingStyleConfig.Errors.Count > 0)
                        {
                            throw new Exception("The following errors were found in the configuration file found at the following location.\r\n" + existingStyleConfig.ConfigFilePath + "\r\n\r\n" + string.Join("\r\n", existingStyleConfig.Errors.Select(o => o.Location + "    |    " + o.Message)));
                        }

                        // The imported file is loaded the same way as the saved one, but its
                        // Errors and Warnings are not inspected.
                        GeologyHatchStyleConfiguration importStyleConfig = new GeologyHatchStyleConfiguration(_docService, dlg.FileName);
                        importStyleConfig.LoadFromFile(true);
                        Dictionary<string, GeologyHatchStyle> importStyles = importStyleConfig.HatchStyleLookup;

                        (List<GeologyHatchStyle> NoChange, List<GeologyHatchStyle> StyleChange, List<GeologyHatchStyle> NotInConfig) compared = GetHatchStyleDifferences(existingStyleConfig.HatchStyleLookup, importStyles);

                        // The options dialog shows the saved and imported totals and the size of
                        // each comparison group, so the user can choose erase, add or overwrite
                        // with those figures in view.
                        ImportOptions dialog = new ImportOptions();
                        dialog.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                        dialog.SetHatchStyleCounts(existingStyles.Count, importStyles.Count, compared.NoChange.Count, compared.StyleChange.Count, compared.NotInConfig.Count);
                        // The dialog's group box is disabled when no imported style matches a
                        // saved one exactly.
                        if (compared.NoChange.Count == 0)
                        {
                            dialog.DisableGroupBox();
                        }
                        // Cancelling here returns false from inside the using blocks, and the
                        // finally block still aborts the transaction.
                        if (MessageHelper.ShowModalDialog(_view, dialog) != System.Windows.Forms.DialogResult.OK)
                        {
                            return false;
                        }

                        // Erasing replaces the saved set with the imported one. The config is
                        // given the application path so that the configuration handed to the view
                        // points at the application file, not at the imported file.
                        if (dialog.EraseExistingStyles)
                        {
                            importStyleConfig.ConfigFilePath = _appConfig.GeologyHatchStyleConfigurationPath;
                            existingStyleConfig = importStyleConfig;
                        }
                        else
                        {
                            // Codes in NotInConfig are by definition absent from the saved lookup,
                            // so these Add calls cannot collide.
                            foreach (GeologyHatchStyle style in compared.NotInConfig)
                            {
                                existingStyles.Add(style.GeologyCode, style);
                            }
                            // Changed styles replace the saved entry under the same geology code;
                            // without this option they are left as saved, and only new codes are
                            // added.
                            if (dialog.OverwriteExistingStyles)
                            {
                                foreach (GeologyHatchStyle style in compared.StyleChange)
                                {
                                    GeologyHatchStyle existingStyle;
                                    if (existingStyles.TryGetValue(style.GeologyCode, out existingStyle))
                                    {
                                        existingStyles.Remove(existingStyle.GeologyCode);
                                        existingStyles.Add(existingStyle.GeologyCode, style);
                                    }
                                    else
                                    {
                                        existingStyles.Add(existingStyle.GeologyCode, style);
                                    }
                                }
                            }
                        }

                        List<string> allHatchPatterns = _docService.GetHatchPatterns();
                        List<string> patterns = allHatchPatterns.OrderBy(o => o).ToList();
                        if (patterns.Count() > 0 && !string.IsNullOrWhiteSpace(patterns[0]))
                        {
                            patterns.Add("");
                        }
                        // Only the view is updated here, and nothing is written to disk; writing
                        // happens later through SaveHatchStyles.
                        _view.DisplayImportedHatchStyles(allHatchPatterns, existingStyleConfig);
                    }
                    catch (Exception exc)
                    {
                        MessageHelper.ShowException(_view, exc);
                    }
                    finally
                    {
                        trans.AbortTransaction();
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the styles currently in the grid, including unsaved edits, to a file the user
        /// picks. Returns false only when the save dialog is cancelled.
        /// </summary>
        public bool ExportHatchStyles()
        {
            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();

            dlg.Filter = "Config files (*.config)|*.config|All files (*.*)|*.*";
            dlg.Title = "Export Geology Hatch Styles";
            dlg.FileName = "Geology Hatch Styles Export";
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return false;
            }

            using (AcadTransactionManager trans = _docService.StartTransaction(Application.DocumentManager.MdiActiveDocument))
            {
                using (Autodesk.AutoCAD.ApplicationServices.DocumentLock l = _docService.AcadDoc.LockDocument())
                {
                    try
                    {
                        // The configuration is loaded only so that its Export method can write the
                        // file; its own lookup is not what gets exported.
                        GeologyHatchStyleConfiguration config = new GeologyHatchStyleConfiguration(_docService, _appConfig.GeologyHatchStyleConfigurationPath);
                        config.LoadFromFile(true);
                        Dictionary<string, GeologyHatchStyle> newHatchStyles = _view.RetrieveHatchStylesFromGrid();
                        config.Export(newHatchStyles.Values.ToList(), dlg.FileName);
                    }
                    catch (Exception exc)
                    {
                        MessageHelper.ShowException(_view, exc);
                    }
                    finally
                    {
                        trans.AbortTransaction();
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Splits imported styles by geology code into unchanged, changed and new relative to the
        /// saved lookup. Saved codes absent from the import are ignored.
        /// </summary>
        private (List<GeologyHatchStyle> NoChange, List<GeologyHatchStyle> StyleChange, List<GeologyHatchStyle> NotInConfig) GetHatchStyleDifferences(Dictionary<string, GeologyHatchStyle> savedHatchStyles, Dictionary<string, GeologyHatchStyle> importHatchStyles)
        {
            List<GeologyHatchStyle> noChange = new List<GeologyHatchStyle>();
            List<GeologyHatchStyle> styleChanges = new List<GeologyHatchStyle>();
            List<GeologyHatchStyle> notInConfig = new List<GeologyHatchStyle>();
            foreach (GeologyHatchStyle importStyle in importHatchStyles.Values)
            {
                GeologyHatchStyle savedStyle;
                // A code present in both sets is compared field by field, and the first difference
                // found marks it as changed.
                if (savedHatchStyles.TryGetValue(importStyle.GeologyCode, out savedStyle))
                {
                    bool styleChange = false;
                    // Patterns are compared without regard to case, so "ansi31" and "ANSI31" count
                    // as the same pattern.
                    if (importStyle.HatchPattern.ToUpper() != savedStyle.HatchPattern.ToUpper())
                    {
                        styleChange = true;
                    }
                    else if (!NumbersAreEqual(importStyle.HatchScale, savedStyle.HatchScale))
                    {
                        styleChange = true;
                    }
                    else if (!NumbersAreEqual(importStyle.Angle, savedStyle.Angle))
                    {
                        styleChange = true;
                    }
                    else if (importStyle.GetHatchColorString() != savedStyle.GetHatchColorString())
                    {
                        styleChange = true;
                    }
                    if (styleChange)
                    {
                        styleChanges.Add(importStyle);
                    }
                    else
                    {
                        noChange.Add(importStyle);
                    }
                }
                else
                {
                    notInConfig.Add(importStyle);
                }
            }
            return (noChange, styleChanges, notInConfig);
        }



        /// <summary>
        /// Compares two optional doubles within a tolerance. Two nulls are equal and a single null
        /// is unequal; otherwise they are equal when the absolute difference is below precision.
        /// Example: 2.0 and 2.005 differ by 0.005 and are equal, while 2.0 and 2.015 differ by
        /// 0.015 and are not.
        /// </summary>
        private bool NumbersAreEqual(double? number1, double? number2, double precision = 0.01)
        {
            if (!number1.HasValue && !number2.HasValue)
            {
                return true;
            }
            if (!number1.HasValue && number2.HasValue)
            {
                return false;
            }
            if (number1.HasValue && !number2.HasValue)
            {
                return false;
            }
            // The comparison is ≥, so a difference exactly equal to precision counts as unequal.
            if (Math.Abs(number1.Value - number2.Value) >= precision)
            {
                return false;
            }
            return true;
        }

    }

}
