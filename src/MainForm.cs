using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace LittleQuery
{
    public class MainForm : Form
    {
        internal ListBox listTables = new ListBox { Dock = DockStyle.Top, Height = 250 };
        internal ListBox listColumns = new ListBox { Dock = DockStyle.Fill };
        internal TextBox txtQuery = new TextBox { Width = 500 };
        internal DataGridView grid = new DataGridView { Dock = DockStyle.Fill };
        internal Label countc = new Label { AutoSize = true };
        internal Label countr = new Label { AutoSize = true };
        internal TextBox txtValue = new TextBox { Width = 150 };
        internal Label lblFound = new Label { AutoSize = true };
        // Mono's grid leaves this flag set once a row is typed on its last line, and its next
        // bind then takes the last data row for that line; the field is Mono's alone.
        static readonly FieldInfo monoNewRowEditing = typeof(DataGridView).GetField("new_row_editing", BindingFlags.NonPublic | BindingFlags.Instance);

        public MainForm()
        {
            Text = "Little Query";
            Size = new System.Drawing.Size(1000, 650);
            Panel left = new Panel { Dock = DockStyle.Left, Width = 200 };
            left.Controls.AddRange(new Control[] { listColumns, listTables });
            FlowLayoutPanel top = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            top.Controls.AddRange(new Control[] {
                txtQuery, MakeButton("Run", (s, e) => Run()),
                new Label { Text = "Columns:", AutoSize = true }, countc,
                new Label { Text = "Rows:", AutoSize = true }, countr });
            FlowLayoutPanel bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            bottom.Controls.AddRange(new Control[] {
                MakeButton("Save row", (s, e) => { AA_DB.table_UpdateR(grid, Table); Run(); }),
                MakeButton("Delete row", (s, e) => { AA_DB.table_DeleteR(grid, Table); Run(); }),
                MakeButton("Clear table", (s, e) => { AA_DB.ClearTable(Table); Run(); }),
                MakeButton("CSV", (s, e) => ExportCsv()),
                MakeButton("Excel", (s, e) => TheSys.excelcreate(Table, grid)),
                txtValue,
                MakeButton("Find", (s, e) => AA_DB.callLastExist(lblFound, Table, Column, txtValue.Text)),
                lblFound,
                MakeButton("Change ID", (s, e) => {
                    if (!grid.CurrentRow.IsNewRow) AA_DB.ChangeID(Table, Column, grid.CurrentRow.Cells[Column].Value.ToString(), txtValue.Text);
                    Run();
                }) });
            Controls.AddRange(new Control[] { grid, top, bottom, left });
            // Mono's grid crashes when a row typed on its last line is left before the row it
            // added to the DataTable is committed, so each finished cell commits it. It removes
            // the wrong row from the view, and takes a second typed row only after a new bind, so
            // Save row and Delete row run the query again.
            grid.CellEndEdit += (s, e) => BindingContext[grid.DataSource].EndCurrentEdit();
            listTables.Items.AddRange(AA_DB.getListTables().ToArray());
            listTables.SelectedIndexChanged += (s, e) => {
                txtQuery.Text = "select * from `" + Table + "`";
                Run();
                listColumns.DataSource = AA_DB.getListColumns(Table);
            };
        }

        String Table { get { return (String)listTables.SelectedItem; } }
        String Column { get { return (String)listColumns.SelectedItem; } }

        void Run()
        {
            if (monoNewRowEditing != null) monoNewRowEditing.SetValue(grid, false);
            AA_DB.getTable_fromCmd(grid, txtQuery.Text);
            // Mono's grid also commits an empty row when its last line is entered, which the
            // key's constraints that the result brings along would refuse.
            AA_DB.temp_dataTable.PrimaryKey = null;
            foreach (DataColumn column in AA_DB.temp_dataTable.Columns) column.AllowDBNull = true;
            TheSys.ReCount(grid, countc, countr);
        }

        void ExportCsv()
        {
            String folder = Path.Combine(Application.StartupPath, "export");
            TheTool.folder_CreateIfMissing(folder);
            String file = Path.Combine(folder, Table + ".csv");
            MessageBox.Show(TheTool.export_dataTable_to_CSV(file, AA_DB.temp_dataTable, true) ? "Saved " + file : "Could not save " + file);
        }

        static Button MakeButton(String text, EventHandler click)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += click;
            return button;
        }
    }
}
