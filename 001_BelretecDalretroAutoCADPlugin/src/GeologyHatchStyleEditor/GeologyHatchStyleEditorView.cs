/*
 * Edits a GeologyHatchStyleConfiguration as a grid and leaves loading, saving, importing and
 * exporting to IGeologyHatchStyleEditorPresenter. The presenter fills the grid through
 * DisplayHatchStyles or DisplayImportedHatchStyles. It reads the grid back with
 * RetrieveHatchStylesFromGrid, along with DeletedHatchStyles and StylesWereImported, both of which
 * reset each time the grid is filled. Each row's Tag holds the style it came from. Validation
 * keeps edited codes unique and numbers and colours parsable before a cell can be left. Rows
 * change only through the buttons, so each deletion of a named row is recorded.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Belretec.Dalretro.AutoCADPlugin.CommonUI;
using Belretec.Dalretro.CADServices;
using Belretec.Dalretro.Domain;

namespace Belretec.Dalretro.AutoCADPlugin.GeologyHatchStyleEditor;

/// <summary>
/// One grid row per geology code: hatch pattern, scale, angle, hatch colour and background colour.
/// Colours are an ACI index or "R,G,B"; double-clicking a colour cell opens a colour picker.
/// </summary>
public class GeologyHatchStyleEditorView : DialogView, IGeologyHatchStyleEditorView, IViewBase
{
    private IGeologyHatchStyleEditorPresenter _presenter;

    private DataGridView dataGridView1;
    private DataGridViewTextBoxColumn colGeologyCode;
    private DataGridViewComboBoxColumn colHatchPattern;
    private DataGridViewTextBoxColumn colHatchScale;
    private DataGridViewTextBoxColumn colAngle;
    private DataGridViewTextBoxColumn colHatchColor;
    private DataGridViewTextBoxColumn colBackgroundColor;
    private Button btnAddRow;
    private Button btnDeleteRow;
    private Button btnImport;
    private Button btnExport;
    private Button btnSave;
    private Button btnClose;

    public GeologyHatchStyleEditorView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Keys and values are both the deleted code, compared without case, so deleting the same code
    /// twice keeps one entry.
    /// </summary>
    public Dictionary<string, string> DeletedHatchStyles { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public bool StylesWereImported { get; set; }

    public void SetPresenter(IGeologyHatchStyleEditorPresenter presenter)
    {
        _presenter = presenter;
    }

    private void GeologyHatchStyleEditorView_Load(object sender, EventArgs e)
    {
        _presenter.OnFormLoad();
    }

    public void DisplayHatchStyles(List<string> drawingHatchPatternNames, GeologyHatchStyleConfiguration hatchStyleConfig)
    {
        var styles = hatchStyleConfig.HatchStyleLookup.Values.OrderBy(o => o.GeologyCode).ToList();
        // The Default entry, which the lookup keeps apart, heads the list so that it is saved again and can be edited.
        if (hatchStyleConfig.DefaultHatchStyle != null)
        {
            hatchStyleConfig.DefaultHatchStyle.GeologyCode = "Default";
            styles.Insert(0, hatchStyleConfig.DefaultHatchStyle);
        }

        // The pattern cells only accept listed names, so the styles' own patterns and the default
        // of a new row are listed too.
        colHatchPattern.Items.Clear();
        // A blank first entry lets a row have no pattern.
        colHatchPattern.Items.Add("");
        // Distinct keeps the first spelling it meets, so a drawing's ANSI31 wins over a style's
        // ansi31, and the result is sorted.
        colHatchPattern.Items.AddRange(drawingHatchPatternNames.Concat(styles.Select(o => o.HatchPattern)).Append(new GeologyHatchStyle().HatchPattern)
            .Where(o => !string.IsNullOrWhiteSpace(o)).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(o => o).ToArray());

        dataGridView1.Rows.Clear();
        foreach (var style in styles)
        {
            AddRow(style);
        }

        // Reset here so that deletions and the import flag describe only what changed since this
        // fill.
        DeletedHatchStyles.Clear();
        StylesWereImported = false;
    }

    public void DisplayImportedHatchStyles(List<string> drawingHatchPatternNames, GeologyHatchStyleConfiguration hatchStyleConfig)
    {
        DisplayHatchStyles(drawingHatchPatternNames, hatchStyleConfig);
        // Set after DisplayHatchStyles, which clears the flag.
        StylesWereImported = true;
        SetStripStatusText("Hatch styles imported. Save to keep them.", false);
    }

    private void AddRow(GeologyHatchStyle style)
    {
        // The cell gets the listed spelling of the pattern, because a combo box cell needs a value
        // that matches one of its items; a blank or unlisted pattern becomes the blank entry.
        var pattern = colHatchPattern.Items.Cast<string>().FirstOrDefault(o => string.Equals(o, style.HatchPattern, StringComparison.OrdinalIgnoreCase)) ?? "";
        var index = dataGridView1.Rows.Add(style.GeologyCode, pattern, style.HatchScale?.ToString(), style.Angle?.ToString(),
            style.GetHatchColorString(), style.GetBackgroundColorString());
        // The row keeps its style so the block name, which the grid does not show, is saved again.
        dataGridView1.Rows[index].Tag = style;
    }

    public Dictionary<string, GeologyHatchStyle> RetrieveHatchStylesFromGrid()
    {
        var styles = new Dictionary<string, GeologyHatchStyle>(StringComparer.OrdinalIgnoreCase);
        foreach (DataGridViewRow row in dataGridView1.Rows)
        {
            // Codes are trimmed and blank ones skipped; two codes that differ only in case end up
            // as one entry, and the later row wins.
            var code = CellText(row, colGeologyCode).Trim();
            if (code.Length > 0)
            {
                // Cell text is passed on unparsed, with empty cells as empty strings; a row from
                // Add Row carries the block name of a new GeologyHatchStyle.
                styles[code] = new GeologyHatchStyle(code, CellText(row, colHatchPattern), CellText(row, colHatchScale), CellText(row, colAngle),
                    CellText(row, colHatchColor), CellText(row, colBackgroundColor)) { BlockName = (row.Tag as GeologyHatchStyle)?.BlockName };
            }
        }
        return styles;
    }

    private static string CellText(DataGridViewRow row, DataGridViewColumn column) => row.Cells[column.Index].Value?.ToString() ?? "";

    private void dataGridView1_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
    {
        // Clears every earlier error first, so only the cell being left can be flagged.
        errorProvider1.Clear();
        var text = e.FormattedValue?.ToString().Trim() ?? "";
        string error = null;
        if (e.ColumnIndex == colGeologyCode.Index)
        {
            if (dataGridView1.Rows.Cast<DataGridViewRow>().Any(o => o.Index != e.RowIndex && string.Equals(CellText(o, colGeologyCode).Trim(), text, StringComparison.OrdinalIgnoreCase)))
            {
                error = "This geology code is already in the list";
            }
        }
        else if (e.ColumnIndex == colHatchScale.Index || e.ColumnIndex == colAngle.Index)
        {
            if (text.Length > 0 && !double.TryParse(text, out _))
            {
                error = "Invalid number";
            }
        }
        else if (e.ColumnIndex == colHatchColor.Index || e.ColumnIndex == colBackgroundColor.Index)
        {
            // A blank scale, angle or colour is accepted; otherwise the colour text must parse
            // through GetColorFromString.
            if (text.Length > 0 && GeologyHatchStyle.GetColorFromString(text) == null)
            {
                error = "Enter a colour index (1-255) or R,G,B";
            }
        }
        if (error != null)
        {
            // Cancelling keeps the user in the cell until the text is fixed, with the message
            // shown against the whole grid.
            e.Cancel = true;
            errorProvider1.SetError(dataGridView1, error);
        }
    }

    private void dataGridView1_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
    {
        // Header clicks arrive with row -1 and are ignored, as are all columns other than the two
        // colour ones.
        if (e.RowIndex < 0 || (e.ColumnIndex != colHatchColor.Index && e.ColumnIndex != colBackgroundColor.Index))
        {
            return;
        }
        using (var dlg = new ColorDialog { FullOpen = true })
        {
            var color = GeologyHatchStyle.GetColorFromString(CellText(dataGridView1.Rows[e.RowIndex], dataGridView1.Columns[e.ColumnIndex]));
            // Only true colours preselect the picker; an index colour opens at the dialog's
            // default.
            if (color != null && color.IsByColor)
            {
                dlg.Color = System.Drawing.Color.FromArgb(color.Red, color.Green, color.Blue);
            }
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                // The pick is always written as R,G,B, so it replaces a colour index; pure red
                // gives 255,0,0.
                dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = $"{dlg.Color.R},{dlg.Color.G},{dlg.Color.B}";
            }
        }
    }

    private void btnAddRow_Click(object sender, EventArgs e)
    {
        AddRow(new GeologyHatchStyle());
        // The new row is last; focus moves to its code cell and editing starts with the text
        // selected.
        dataGridView1.CurrentCell = dataGridView1.Rows[dataGridView1.Rows.Count - 1].Cells[colGeologyCode.Index];
        dataGridView1.BeginEdit(true);
    }

    private void btnDeleteRow_Click(object sender, EventArgs e)
    {
        // The deleted codes are kept so that saving drops them from the configuration file.
        var rows = dataGridView1.SelectedRows.Cast<DataGridViewRow>().ToList();
        // Falls back to the current row when no whole row is selected.
        if (rows.Count == 0 && dataGridView1.CurrentRow != null)
        {
            rows.Add(dataGridView1.CurrentRow);
        }
        foreach (var row in rows)
        {
            var code = CellText(row, colGeologyCode).Trim();
            // Rows with a blank code are removed without being recorded.
            if (code.Length > 0)
            {
                DeletedHatchStyles[code] = code;
            }
            dataGridView1.Rows.Remove(row);
        }
    }

    private void btnSave_Click(object sender, EventArgs e)
    {
        // The status appears only when the presenter reports success.
        if (_presenter.SaveHatchStyles())
        {
            SetStripStatusText("Hatch styles saved", true);
        }
    }

    private void btnImport_Click(object sender, EventArgs e)
    {
        _presenter.ImportHatchStyles();
    }

    private void btnExport_Click(object sender, EventArgs e)
    {
        if (_presenter.ExportHatchStyles())
        {
            SetStripStatusText("Hatch styles exported", true);
        }
    }

    private void btnClose_Click(object sender, EventArgs e)
    {
        Close();
    }

    private static Button NewButton(string text, int x, EventHandler click)
    {
        // Every button sits on one line near the bottom, anchored bottom-left; Save and Close are
        // later re-anchored bottom-right so they follow the right edge when the dialog is resized.
        var button = new Button { Anchor = AnchorStyles.Bottom | AnchorStyles.Left, Location = new Point(x, 440), Size = new Size(90, 23), Text = text, UseVisualStyleBackColor = true };
        button.Click += click;
        return button;
    }

    /// <summary>
    /// The grid's own add and delete are turned off, so rows change only through Add Row and Delete
    /// Row. The dialog is made sizable and maximisable before LayOut, overriding DialogView's fixed
    /// frame.
    /// </summary>
    private void InitializeComponent()
    {

        colGeologyCode = new DataGridViewTextBoxColumn { HeaderText = "Geology Code", Name = "colGeologyCode", Width = 180 };
        colHatchPattern = new DataGridViewComboBoxColumn { HeaderText = "Pattern", Name = "colHatchPattern", Width = 130 };
        colHatchScale = new DataGridViewTextBoxColumn { HeaderText = "Scale", Name = "colHatchScale", Width = 70 };
        colAngle = new DataGridViewTextBoxColumn { HeaderText = "Angle", Name = "colAngle", Width = 70 };
        colHatchColor = new DataGridViewTextBoxColumn { HeaderText = "Colour", Name = "colHatchColor", Width = 90 };
        colBackgroundColor = new DataGridViewTextBoxColumn { HeaderText = "Background Colour", Name = "colBackgroundColor", Width = 110 };
        dataGridView1 = new DataGridView
        {
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
            Location = new Point(12, 12),
            RowHeadersWidth = 24,
            Size = new Size(716, 416)
        };
        dataGridView1.Columns.AddRange(colGeologyCode, colHatchPattern, colHatchScale, colAngle, colHatchColor, colBackgroundColor);
        dataGridView1.CellValidating += dataGridView1_CellValidating;
        dataGridView1.CellDoubleClick += dataGridView1_CellDoubleClick;

        btnAddRow = NewButton("Add Row", 12, btnAddRow_Click);
        btnDeleteRow = NewButton("Delete Row", 108, btnDeleteRow_Click);
        btnImport = NewButton("Import...", 230, btnImport_Click);
        btnExport = NewButton("Export...", 326, btnExport_Click);
        btnSave = NewButton("Save", 542, btnSave_Click);
        btnClose = NewButton("Close", 638, btnClose_Click);
        btnSave.Anchor = btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

        FormBorderStyle = FormBorderStyle.Sizable;
        MaximizeBox = true;
        LayOut("GeologyHatchStyleEditorView", "Geology Hatch Style Editor", new Size(740, 497), GeologyHatchStyleEditorView_Load, dataGridView1, btnAddRow, btnDeleteRow, btnImport, btnExport, btnSave, btnClose);
    }
}
