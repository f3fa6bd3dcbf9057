// Stand-in for the space-planning host: planograms come from the Planogram table of the
// selected database, and printing writes a one-page PDF in place of the JDA PDF Writer printer.
using System;
using System.IO;
using System.Text;
using Mono.Data.Sqlite;

namespace JDA.Intactix.Automation
{
    public enum SpaceSelection
    {
        Complete
    }

    public class Planogram
    {
        public string Name { get; set; }
        public string LayoutFileName { get; set; }
    }

    public class SpacePlanning : IDisposable
    {
        public SpacePlanning(bool option1, bool option2, bool option3, bool option4, string name)
        {
        }

        public Planogram ActivePlanogram { get; private set; }

        // There is no window to hide.
        public void HideApplication()
        {
        }

        // Null selects the default database, SpacePlanning.db in the working directory.
        public void SelectDatabase(string name)
        {
            Database.FileName = name ?? "SpacePlanning.db";
        }

        public void OpenPlanogramFromDatabase(int dbKey)
        {
            using (var connection = Database.Open())
            using (var command = new SqliteCommand("SELECT Name, LayoutFileName FROM Planogram WHERE DBKey = @DBKey", connection))
            {
                command.Parameters.AddWithValue("@DBKey", dbKey);
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        throw new InvalidOperationException("No planogram " + dbKey + " in the database.");
                    }
                    ActivePlanogram = new Planogram { Name = reader[0] as string, LayoutFileName = reader[1] as string };
                }
            }
        }

        public void PrintUsingLayout(string layout, SpaceSelection selection, string printer, string path)
        {
            string text = ("Planogram " + ActivePlanogram.Name + ", layout " + layout).Replace(@"\", @"\\").Replace("(", @"\(").Replace(")", @"\)");
            string content = "BT /F1 12 Tf 72 720 Td (" + text + ") Tj ET";
            string[] objects =
            {
                "<</Type/Catalog/Pages 2 0 R>>",
                "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 612 792]/Resources<</Font<</F1 4 0 R>>>>/Contents 5 0 R>>",
                "<</Type/Font/Subtype/Type1/BaseFont/Helvetica>>",
                "<</Length " + content.Length + ">>\nstream\n" + content + "\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var xref = new StringBuilder("xref\n0 6\n0000000000 65535 f \n");
            for (int i = 0; i < objects.Length; i++)
            {
                xref.Append(pdf.Length.ToString("D10")).Append(" 00000 n \n");
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int start = pdf.Length;
            pdf.Append(xref).Append("trailer\n<</Size 6/Root 1 0 R>>\nstartxref\n").Append(start).Append("\n%%EOF\n");
            File.WriteAllText(path, pdf.ToString(), Encoding.GetEncoding("ISO-8859-1"));
        }

        public void CloseProjectFile()
        {
            ActivePlanogram = null;
        }

        public void Dispose()
        {
            CloseProjectFile();
        }
    }
}
