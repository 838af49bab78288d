/*
 * Fills labels with a grid's column and row counts, and copies a grid's headers and cell values
 * into a new, visible Excel workbook with a title block and dark styling. Both methods only read
 * the grid, and excelcreate shows any failure in a message box instead of throwing.
 */
using System;
using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace LittleQuery
{
    public static class TheSys
    {
        public static void ReCount(DataGridView show, Label countc, Label countr)
        // Recount the view
        {
            countc.Text = show.Columns.Count.ToString();

            // Subtracts one so the grid's last row is left out of the count, the same row
            // excelcreate skips when copying.
            countr.Text = (show.Rows.Count - 1).ToString();
        }

        public static void excelcreate(String theName, DataGridView dataGridView1)
        {
            try
            {
                Application theExcel = new Application();
                Microsoft.Office.Interop.Excel._Workbook workbook = theExcel.Workbooks.Add(Type.Missing);
                Microsoft.Office.Interop.Excel._Worksheet worksheet = null;
                theExcel.Visible = true;
                worksheet = workbook.Sheets["Sheet1"];
                worksheet = workbook.ActiveSheet;
                worksheet.Name = theName;
                // Sheet layout: rows 1 to 3 hold title, credit and date, row 4 is blank, row 5
                // holds headers and data starts at row 6; with two columns and a grid of four
                // rows, headers go to A5:B5 and three data rows to A6:B8.
                int cell_Row = 1;

                int cRow = dataGridView1.Rows.Count - 1;
                int cCol = dataGridView1.Columns.Count;
                worksheet.Cells[cell_Row, 1] = theName; cell_Row += 1;
                worksheet.Cells[cell_Row, 1] = "Created by: Little Query"; cell_Row += 1;
                worksheet.Cells[cell_Row, 1] = "Date: " + DateTime.Now.ToString("dd/MM/yyyy") + ", " + DateTime.Now.ToShortTimeString();
                cell_Row += 1;
                cell_Row += 1;
                for (int j = 0; j < cCol; j++)
                {
                    worksheet.Cells[cell_Row, 1 + j] = dataGridView1.Columns[j].HeaderText;
                }
                cell_Row += 1;

                for (int i = 0; i < cRow; i++)
                {
                    for (int j = 0; j < cCol; j++)
                    {
                        // Convert.ToString turns a null cell value into an empty string rather
                        // than failing.
                        worksheet.Cells[cell_Row + i, 1 + j] = Convert.ToString(dataGridView1.Rows[i].Cells[j].Value);
                    }
                }

                worksheet.Columns.AutoFit();
                worksheet.Rows.RowHeight = 15;

                // Styling has its own try, so a formatting error is shown but the data already
                // written stays in the open workbook; the styled ranges stop at column X and match
                // the title, credit-and-date and header rows.
                try
                {
                    worksheet.Cells.Font.Color = System.Drawing.Color.FromArgb(255, 255, 255);
                    worksheet.Cells.Interior.Color = System.Drawing.Color.FromArgb(0, 0, 0);

                    Microsoft.Office.Interop.Excel.Range r0 = worksheet.Range["a1", "x1"];
                    r0.Font.Bold = true;
                    r0.Font.Size = 20;
                    r0.Rows.RowHeight = 25;
                    r0.Font.Color = System.Drawing.Color.FromArgb(255, 255, 0);
                    Microsoft.Office.Interop.Excel.Range r1 = worksheet.Range["a2", "x3"];
                    r1.Font.Color = System.Drawing.Color.FromArgb(255, 255, 0);
                    Microsoft.Office.Interop.Excel.Range r2 = worksheet.Range["a5", "x5"];
                    r2.Font.Bold = true;
                    r2.Font.Underline = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
    }
}
