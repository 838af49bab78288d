/*
 * Starts the program: Connect reads connection settings from a config folder beside the executable
 * and hands them to AA_DB, then MainForm runs on a single-threaded apartment thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace LittleQuery
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Connect(Path.Combine(Application.StartupPath, "config"));
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }

        // Makes connection.txt in the folder with the defaults on the first start, then connects
        // AA_DB with its key=value lines.
        internal static void Connect(String folder)
        {
            String file = Path.Combine(folder, "connection.txt");
            TheTool.folder_CreateIfMissing(folder);
            TheTool.file_CreateIfMissing(file, "server=localhost\nport=3306\ndatabase=littlequery\nuser id=littlequery\npassword=littlequery\n");
            Dictionary<string, string> connectionOpts = new Dictionary<string, string>();
            foreach (String line in TheTool.read_File_getListString(file))
            {
                String[] pair = TheTool.splitString(line, "=");
                // Lines without "=" are skipped, and the value is joined back from every later
                // piece, so "password=a=b" gives password "a=b"; a key repeated further down
                // replaces the earlier value.
                if (pair.Length > 1) connectionOpts[pair[0].Trim()] = String.Join("=", pair, 1, pair.Length - 1).Trim();
            }
            new AA_DB(connectionOpts);
        }
    }
}
