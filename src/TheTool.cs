/*
 * Small file-system helpers plus a DataTable-to-CSV writer. The readers and the exporter catch
 * every exception and signal failure only through their return value, as an empty or partial list
 * or as false, so callers must check results rather than expect exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace LittleQuery
{
    internal class TheTool
    {
        public static List<String> getList_fromTxt(String fileURL)
        {
            // The list is created before the try, so a read that fails midway returns the lines
            // read so far, and a missing file returns an empty list.
            List<String> ls = new List<String>();
            try
            {
                String line;
                StreamReader file = new StreamReader(fileURL);
                while ((line = file.ReadLine()) != null)
                {
                    ls.Add(line);
                }
                file.Close();
            }
            catch
            {
            }
            return ls;
        }

        public static void Folder_CreateIfMissing(String path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public static bool export_dataTable_to_CSV(String pathSave, DataTable dataTable, bool antiComma)
        {
            // export DataTable to .csv formated file
            try
            {
                // Passing false overwrites any existing file at pathSave rather than appending to
                // it.
                StreamWriter sw = new StreamWriter(pathSave, false);
                
                String rowCSV = "";
                int cCol = dataTable.Columns.Count;
                for (int i = 0; i < cCol; i++)
                {
                    // With antiComma set, every name and value is wrapped in double quotes, with its
                    // own double quotes doubled, so commas inside values do not split fields.
                    if (antiComma)
                    {
                        rowCSV += "\"";
                    }
                    rowCSV += antiComma ? dataTable.Columns[i].ColumnName.Replace("\"", "\"\"") : dataTable.Columns[i].ColumnName;
                    if (antiComma)
                    {
                        rowCSV += "\"";
                    }
                    // The header row uses the current culture's list separator, as the data
                    // rows do.
                    if (i < cCol - 1)
                    {
                        rowCSV += CultureInfo.CurrentCulture.TextInfo.ListSeparator;
                    }
                }
                sw.Write(rowCSV);
                sw.Write(sw.NewLine);
                
                foreach (DataRow dr in dataTable.Rows)
                {
                    for (int i = 0; i < cCol; i++)
                    {
                        if (antiComma)
                        {
                            sw.Write("\"");
                        }
                        // DBNull values become empty fields, written as a pair of quotes when
                        // antiComma is set.
                        if (!Convert.IsDBNull(dr[i]))
                        {
                            // With antiComma, a value He said "hi" is written as "He said ""hi""",
                            // the form CSV readers turn back into the original text.
                            sw.Write(antiComma ? dr[i].ToString().Replace("\"", "\"\"") : dr[i].ToString());
                        }
                        if (antiComma)
                        {
                            sw.Write("\"");
                        }
                        if (i < cCol - 1)
                        {
                            // The separator depends on the current culture, for example a comma
                            // under en-US and a semicolon under many European cultures, so the
                            // same table can produce differently delimited files on different
                            // machines.
                            sw.Write(CultureInfo.CurrentCulture.TextInfo.ListSeparator);
                        }
                    }
                    sw.Write(sw.NewLine);
                }
                sw.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void folder_CreateIfMissing(String path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public static void file_CreateIfMissing(String path, String data)
        {
            // An existing file is left untouched; data is written only when the file is newly
            // created.
            if (!File.Exists(path))
            {
                File.Create(path).Dispose();
                StreamWriter myFile = new StreamWriter(path);
                myFile.Write(data);
                myFile.Close();
            }
        }

        public static List<String> read_File_getListString(String path)
        {
            try
            {
                // Unlike getList_fromTxt, any failure here returns an empty list, never partial
                // content.
                return new List<String>(File.ReadAllLines(path));
            }
            catch
            {
                return new List<String>();
            }
        }

        public static String[] splitString(String txt, String sub)
        {
            // StringSplitOptions.None keeps empty pieces, so splitting "a,,b" on "," yields "a",
            // "" and "b".
            return txt.Split(new string[] { sub }, StringSplitOptions.None);
        }
    }
}
