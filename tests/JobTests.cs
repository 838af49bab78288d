/*
 * Tests the whole program against a live database, driving MainForm through its own controls. A
 * static constructor connects once from a temporary config folder; helpers build a fresh table per
 * test, read its ids back, open a form on it and press buttons by caption. Boxes closes message
 * boxes from a timer and counts them, so tests assert how many messages an action showed as well
 * as what it left in tables, grid and count labels.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LittleQuery;
using Xunit;

// AA_DB keeps its connection and its last result in static fields.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test makes its own tables in the database that the default settings name, which
// tests/run.sh starts; the window is driven through its own controls.
public class JobTests
{
    static JobTests()
    {
        // A temporary folder gets its own connection.txt with the defaults.
        Program.Connect(Path.Combine(Path.GetTempPath(), "littlequery-tests"));
        // The invariant culture separates lists with a comma, which the grid's CSV test expects;
        // the de-DE test restores this culture afterwards.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
    }

    // A table (id, name) holding one row a given id, each named "name " + id.
    static void Table(string table, params string[] ids)
    {
        // Dropping first gives each test an empty table whatever an earlier run left; the primary
        // key on id makes a repeated id fail in BackEndCalls_ReportErrors.
        AA_DB.ExecuteNonQuery("drop table if exists `" + table + "`");
        AA_DB.ExecuteNonQuery("create table `" + table + "` (id varchar(20) primary key, name varchar(50))");
        foreach (string id in ids)
            AA_DB.InsertHide(table, new Dictionary<string, string> { { "id", id }, { "name", "name " + id } });
    }

    static List<string> Ids(string table)
    {
        return AA_DB.GetDataTable("select id from `" + table + "` order by id").Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
    }

    static MainForm Open(string table)
    {
        MainForm form = new MainForm();
        form.Show();
        // Choosing the table raises SelectedIndexChanged, which fills the query box, runs it into
        // the grid and lists the table's columns.
        form.listTables.SelectedItem = table;
        return form;
    }

    // Runs the call, closing each message box that it shows; returns how many were shown.
    static int Boxes(Action call)
    {
        int shown = 0;
        // A Windows Forms timer ticks on this thread's message loop, which an open message box
        // keeps pumping, so ticks arrive while call waits on the box; each tick closes and counts
        // every open modal form, so two boxes in turn count 2.
        using (Timer timer = new Timer { Interval = 50 })
        {
            timer.Tick += (s, e) => {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) { shown++; box.Close(); }
            };
            timer.Start();
            call();
        }
        return shown;
    }

    static int Click(Control parent, string text)
    {
        // Searches nested panels too; First throws if no button has that caption.
        Button button = Controls(parent).OfType<Button>().First(b => b.Text == text);
        return Boxes(button.PerformClick);
    }

    static IEnumerable<Control> Controls(Control parent)
    {
        return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
    }

    [Fact]
    public void Start_MakesDefaultSettingsAndListsTables()
    {
        // A new folder each time, so connection.txt is missing and Connect writes the defaults,
        // one setting per line.
        string folder = Path.Combine(Path.GetTempPath(), "littlequery-start-" + Guid.NewGuid());
        Program.Connect(Path.Combine(folder, "config"));
        Assert.Equal(new[] { "server=localhost", "port=3306", "database=littlequery", "user id=littlequery", "password=littlequery" },
            File.ReadAllLines(Path.Combine(folder, "config", "connection.txt")));
        Table("t_start", "A1");
        using (MainForm form = new MainForm())
            Assert.Contains("t_start", form.listTables.Items.Cast<string>());
    }

    [Fact]
    public void ChoosingTable_ShowsItsRowsAndColumns()
    {
        Table("t_choose", "A1", "B1");
        using (MainForm form = Open("t_choose"))
        {
            Assert.Equal("select * from `t_choose`", form.txtQuery.Text);
            Assert.Equal(new[] { "id", "name" }, form.listColumns.Items.Cast<string>());
            Assert.Equal(new[] { "A1", "B1" }, new[] { form.grid[0, 0].Value, form.grid[0, 1].Value });
        }
    }

    [Fact]
    public void Run_ShowsResultAndCounts_OrTellsTheError()
    {
        Table("t_run", "A1", "A2", "B1");
        using (MainForm form = Open("t_run"))
        {
            form.txtQuery.Text = "select id from t_run where id like 'A%'";
            // Only A1 and A2 match, one column and two rows with no box; the unknown column next
            // gives exactly one box.
            Assert.Equal(0, Click(form, "Run"));
            Assert.Equal("1", form.countc.Text);
            Assert.Equal("2", form.countr.Text);
            form.txtQuery.Text = "select nothing from t_run";
            Assert.Equal(1, Click(form, "Run"));
        }
    }

    // Types into a cell as a user does: the cell's editor, then leaving it.
    static void Type(DataGridView grid, int column, int row, string text)
    {
        grid.CurrentCell = grid[column, row];
        // BeginEdit makes the editing control that takes the text; EndEdit raises CellEndEdit,
        // where MainForm commits the row.
        grid.BeginEdit(true);
        grid.EditingControl.Text = text;
        grid.EndEdit();
    }

    [Fact]
    public void SaveRow_UpdatesAnExistingKeyAndInsertsRowsTypedOnTheLastLine()
    {
        Table("t_save", "A1");
        using (MainForm form = Open("t_save"))
        {
            Type(form.grid, 1, 0, "changed");
            Assert.Equal(1, Click(form, "Save row"));
            foreach (string id in new[] { "C1", "D1" })
            {
                // Typing on the last line makes a new row, and the name goes to the current cell's
                // row, that new row, not the fresh last line; Save row reruns the query, which
                // lets D1 be typed after C1.
                Type(form.grid, 0, form.grid.NewRowIndex, id);
                Type(form.grid, 1, form.grid.CurrentCell.RowIndex, "typed " + id);
                Assert.Equal(1, Click(form, "Save row"));
            }
            Assert.Equal("3", form.countr.Text);
        }
        // Read from the database after the form is disposed, so the values were stored, not only
        // shown.
        Assert.Equal("changed", AA_DB.ExecuteScalar("select name from t_save where id = 'A1'"));
        Assert.Equal("typed D1", AA_DB.ExecuteScalar("select name from t_save where id = 'D1'"));
        Assert.Equal(new[] { "A1", "C1", "D1" }, Ids("t_save"));
    }

    [Fact]
    public void DeleteRow_RemovesTheCurrentRowFromTableAndGrid_OrOnlyTellsTheError()
    {
        // A child left by an earlier run references t_delete, so it is dropped first, since a
        // referenced table cannot be dropped.
        AA_DB.ExecuteNonQuery("drop table if exists t_delete_child");
        Table("t_delete", "A1", "B1", "C1");
        AA_DB.ExecuteNonQuery("create table t_delete_child (id varchar(20), foreign key (id) references t_delete (id))");
        AA_DB.ExecuteNonQuery("insert into t_delete_child values ('C1')");
        using (MainForm form = Open("t_delete"))
        {
            form.grid.CurrentCell = form.grid[0, 1];
            // Row 1 holds B1, which nothing references, so it leaves the table and, after the
            // rerun, the grid.
            Click(form, "Delete row");
            Assert.Equal(new[] { "A1", "C1" }, Ids("t_delete"));
            Assert.Equal(new[] { "A1", "C1" }, new[] { form.grid[0, 0].Value, form.grid[0, 1].Value });
            Assert.Equal("2", form.countr.Text);
            form.grid.CurrentCell = form.grid[0, 1];
            // Row 1 is now C1, referenced by t_delete_child, so the delete is refused with one box
            // and both ids stay.
            Assert.Equal(1, Click(form, "Delete row"));
            Assert.Equal(new[] { "A1", "C1" }, Ids("t_delete"));
        }
    }

    [Fact]
    public void ChangeId_RenamesTheCurrentRowsKey()
    {
        Table("t_change", "A1", "B1");
        using (MainForm form = Open("t_change"))
        {
            form.grid.CurrentCell = form.grid[1, 1];
            form.txtValue.Text = "B9";
            // Change ID takes the key from the current row's cell in the column selected in
            // listColumns, not the current cell, so with id selected B1 becomes B9 though the name
            // cell is current.
            Click(form, "Change ID");
            Assert.Equal(new[] { "A1", "B9" }, Ids("t_change"));
            Assert.Equal("B9", form.grid[0, 1].Value);
        }
    }

    [Fact]
    public void Find_ShowsTheLastValueWithThePrefix_OrNoExist()
    {
        Table("t_find", "A1", "A2", "B1");
        using (MainForm form = Open("t_find"))
        {
            form.txtValue.Text = "A";
            Click(form, "Find");
            Assert.Equal("A2", form.lblFound.Text);
            form.txtValue.Text = "Z";
            Click(form, "Find");
            Assert.Equal("(no exist)", form.lblFound.Text);
        }
        // The found row's listed columns, id and name, come back joined by two spaces.
        Assert.Equal("A2  name A2", AA_DB.checkExist("t_find", "id", "A", new[] { "id", "name" }, "id"));
    }

    [Fact]
    public void ClearTable_EmptiesTableAndGrid()
    {
        Table("t_clear", "A1", "B1");
        using (MainForm form = Open("t_clear"))
        {
            Click(form, "Clear table");
            Assert.Empty(Ids("t_clear"));
            Assert.Equal("0", form.countr.Text);
        }
        Assert.False(AA_DB.ClearTable("t_missing"));
    }

    [Fact]
    public void ClearDB_EmptiesEveryTableOfTheDatabase()
    {
        Table("t_cleardb_a", "A1");
        Table("t_cleardb_b", "B1", "B2");
        // Every table of the database is emptied, other tests' too; each test builds its own rows
        // and tests run one at a time.
        Assert.True(AA_DB.ClearDB());
        Assert.Empty(Ids("t_cleardb_a"));
        Assert.Empty(Ids("t_cleardb_b"));
    }

    [Fact]
    public void Csv_WritesTheGridsRowsUnderExport()
    {
        Table("t_csv", "A1", "B1");
        string file = Path.Combine(Application.StartupPath, "export", "t_csv.csv");
        // Deleted first so the file read below is the one this click wrote.
        File.Delete(file);
        using (MainForm form = Open("t_csv"))
            Assert.Equal(1, Click(form, "CSV"));
        Assert.Equal(new[] { "\"id\",\"name\"", "\"A1\",\"name A1\"", "\"B1\",\"name B1\"" }, File.ReadAllLines(file));
    }

    [Fact]
    public void Csv_SplitsHeaderAndRowsOnTheCulturesSeparator_OrFails()
    {
        DataTable table = new DataTable();
        table.Columns.Add("id");
        table.Columns.Add("name");
        table.Rows.Add("A1", "x");
        string file = Path.Combine(Path.GetTempPath(), "littlequery-de.csv");
        // de-DE separates lists with a semicolon; finally restores the invariant culture even if
        // the export fails.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { Assert.True(TheTool.export_dataTable_to_CSV(file, table, false)); }
        finally { CultureInfo.CurrentCulture = CultureInfo.InvariantCulture; }
        Assert.Equal(new[] { "id;name", "A1;x" }, File.ReadAllLines(file));
        // A folder below an existing file cannot be made, so the export reports false.
        Assert.False(TheTool.export_dataTable_to_CSV(Path.Combine(file, "no folder", "x.csv"), table, false));
    }

    [Fact]
    public void Excel_PutsTitleHeaderAndRowsOnTheSheet()
    {
        Table("t_excel", "A1", "B1");
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        using (MainForm form = Open("t_excel"))
        {
            // Entering the last line and leaving it gives Mono's grid an empty row.
            form.grid.CurrentCell = form.grid[0, form.grid.NewRowIndex];
            // Leaving the last line commits an empty row, which the Excel export must take; Run
            // has already dropped the key and null rules that would refuse it.
            form.grid.CurrentCell = form.grid[0, 0];
            // The Excel Range indexer prints each cell written, so the sheet is read back from
            // output.
            Console.SetOut(output);
            try { Assert.Equal(0, Click(form, "Excel")); }
            finally { Console.SetOut(console); }
        }
        string[] cells = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal("1,1: t_excel", cells[0]);
        // Title at row 1, column 1; after three unchecked lines the header sits at row 5 and data
        // from row 6, one line per cell.
        Assert.Equal(new[] { "5,1: id", "5,2: name", "6,1: A1", "6,2: name A1", "7,1: B1", "7,2: name B1" }, cells.Skip(3).Take(6));
    }

    [Fact]
    public void BackEndCalls_WriteAndReadTheTable()
    {
        Table("t_calls");
        // InsertHide shows no box and Insert one; the apostrophe checks that a quote in a value is
        // stored as typed.
        Assert.True(AA_DB.InsertHide("t_calls", new Dictionary<string, string> { { "id", "A1" }, { "name", "it's" } }));
        Assert.Equal(1, Boxes(() => Assert.True(AA_DB.Insert("t_calls", new Dictionary<string, string> { { "id", "A2" }, { "name", "b" } }))));
        Boxes(() => Assert.True(AA_DB.Insert("insert into t_calls values ('A3', 'c')")));
        Boxes(() => Assert.True(AA_DB.InsertMultiple("t_calls", "id, name", new List<string> { "'A4', 'd'", "'A5', 'e'" })));
        Boxes(() => Assert.True(AA_DB.Update("t_calls", new Dictionary<string, string> { { "name", "B" } }, "id", "A2")));
        Assert.True(AA_DB.UpdateHide("t_calls", new Dictionary<string, string> { { "name", "C" } }, "id", "A3"));
        Assert.True(AA_DB.Delete("t_calls", "id = 'A5'"));
        Assert.Equal(1, AA_DB.ExecuteNonQuery("update t_calls set name = 'D' where id = 'A4'"));
        Assert.Equal("it's", AA_DB.ExecuteScalar("select name from t_calls where id = 'A1'"));
        string connections = "select count(*) from information_schema.PROCESSLIST where USER = 'littlequery'";
        string before = AA_DB.ExecuteScalar(connections);
        AA_DB.ExecuteScalar("select 1");
        // The user's connection count matches before and after a scalar query, so ExecuteScalar
        // leaves no connection open.
        Assert.Equal(before, AA_DB.ExecuteScalar(connections));
        using (var reader = AA_DB.ExecuteQuery("select name from t_calls order by id"))
        {
            List<string> names = new List<string>();
            while (reader.Read()) names.Add(reader.GetString(0));
            Assert.Equal(new[] { "it's", "B", "C", "D" }, names);
        }
    }

    [Fact]
    public void BackEndCalls_ReportErrors()
    {
        Table("t_errors", "A1");
        // Repeating id A1 breaks the primary key: Insert returns false after two boxes.
        Assert.Equal(2, Boxes(() => Assert.False(AA_DB.Insert("t_errors", new Dictionary<string, string> { { "id", "A1" } }))));
        // On an error ExecuteScalar shows one box and returns an empty string, Delete one box and
        // false, while GetDataTable throws.
        Assert.Equal(1, Boxes(() => Assert.Equal("", AA_DB.ExecuteScalar("select nothing from t_errors"))));
        Assert.Equal(1, Boxes(() => Assert.False(AA_DB.Delete("t_errors", "nothing = 1"))));
        Assert.Throws<Exception>(() => AA_DB.GetDataTable("select nothing from t_errors"));
    }
}
