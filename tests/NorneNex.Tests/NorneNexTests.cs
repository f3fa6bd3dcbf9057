/*
 * Each test builds a SQLite database in a new temporary working directory, runs NorneNex.Main
 * against it, and checks three things: the log file named in log/LogHeader.txt, the PDFs under
 * pdf, and the last line of log/Processed.txt. Run seeds the database and header, and Dispose
 * removes everything. Because Schema is resolved from the assembly's base directory, it still
 * loads after the working directory has moved.
 */
using System;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using Xunit;

namespace NorneNex.Tests
{
    // Each test runs NorneNex.Main in a fresh working directory with its own SpacePlanning.db. They
    // change the working directory, so they stay in this one class, which xunit runs one at a time.
    public class NorneNexTests : IDisposable
    {
        /// <summary>
        /// This is static, so it is read once for the class. SpacePlanning.sql must sit beside the
        /// test assembly.
        /// </summary>
        private static readonly string Schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SpacePlanning.sql"));
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the directory from
        /// before the move to the temporary one.
        /// </summary>
        private readonly string previousDirectory = Environment.CurrentDirectory;

        public NorneNexTests()
        {
            // GetRandomFileName gives each test its own directory name, so one test's files never
            // reach another.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            Directory.CreateDirectory("log");
            File.WriteAllText("layout.psl", "layout");
        }

        public void Dispose()
        {
            string directory = Environment.CurrentDirectory;
            // The working directory is moved back before the temporary directory is deleted
            // recursively with its database, logs and PDFs.
            Environment.CurrentDirectory = previousDirectory;
            Directory.Delete(directory, true);
        }

        // Creates SpacePlanning.db from the schema with the given planogram rows, names run.log on the
        // last line of the header file, runs NorneNex and returns the log.
        private static string Run(string schema, params object[][] planograms)
        {
            using (var connection = new SqliteConnection("Data Source=SpacePlanning.db"))
            {
                connection.Open();
                // The whole schema script runs as one command, so a test can pass any CREATE
                // statements, including ones that break NorneNex.
                new SqliteCommand(schema, connection).ExecuteNonQuery();
                foreach (object[] row in planograms)
                {
                    // For a row of three values this builds "INSERT INTO Planogram VALUES (@p0,
                    // @p1, @p2)", so each row must give every column in table order.
                    var insert = new SqliteCommand("INSERT INTO Planogram VALUES (" + string.Join(", ", row.Select((value, i) => "@p" + i)) + ")", connection);
                    for (int i = 0; i < row.Length; i++)
                    {
                        insert.Parameters.AddWithValue("@p" + i, row[i]);
                    }
                    insert.ExecuteNonQuery();
                }
            }
            // The run log is read from run.log below, so the test fails if Main takes the file
            // name from any line but the last.
            File.WriteAllLines("log/LogHeader.txt", new[] { "old.log", "run.log" });
            NorneNex.Main();
            return File.ReadAllText("log/run.log");
        }

        private static string LastProcessedLine()
        {
            return File.ReadAllLines("log/Processed.txt").Last();
        }

        [Fact]
        public void PrintsEachPlanogramToPdfAndLogsTheRun()
        {
            // Splitting on Environment.NewLine and dropping empty entries leaves only the logged
            // lines, which must number exactly four.
            string[] log = Run(Schema, new object[] { 1, "Dairy", "layout.psl" }, new object[] { 2, "Bakery", "layout.psl" }).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            Assert.Equal(4, log.Length);
            Assert.StartsWith("Start LCM PDF Script ", log[0]);
            Assert.Equal("PDF directory - pdf", log[1]);
            // Each key is followed by a comma, so two planograms give "1,2," with a trailing
            // comma.
            Assert.Equal("Successfully created PDF for :1,2,", log[2]);
            Assert.StartsWith("End LCM PDF Script ", log[3]);
            Assert.StartsWith("%PDF", File.ReadAllText("pdf/Dairy.pdf"));
            Assert.StartsWith("%PDF", File.ReadAllText("pdf/Bakery.pdf"));
            Assert.Equal("1,2,", LastProcessedLine());
        }

        [Fact]
        public void SkipsPlanogramsWithoutAUsableLayoutOrPrint()
        {
            string log = Run(Schema,
                new object[] { 1, "Empty", "" },
                new object[] { 2, "Drive", @"C:\layouts\layout.psl" },
                new object[] { 3, "Missing", "missing.psl" },
                new object[] { 4, "nofolder/Broken", "layout.psl" });

            Assert.Contains("Layout field not populated for Planogram 1", log);
            Assert.Contains("Invalid layout path defined for Planogram 2", log);
            Assert.Contains("Layout file not found for Planogram 3", log);
            // The name holds a folder, so the stub writes to pdf/nofolder/Broken.pdf, a folder
            // that does not exist, and File.WriteAllText throws.
            Assert.Contains("Error printing nofolder/Broken.pdf: ", log);
            Assert.DoesNotContain("Successfully created PDF", log);
            // The pdf folder must exist for GetFiles not to throw, yet it holds no file, even in
            // subfolders.
            Assert.Empty(Directory.GetFiles("pdf", "*", SearchOption.AllDirectories));
            // All four count as processed even though none was printed.
            Assert.Equal("1,2,3,4,", LastProcessedLine());
        }

        [Fact]
        public void LogsAPlanogramThatCannotBeOpenedAndLeavesItUnprocessed()
        {
            // The table has no Name or LayoutFileName column, so the stub's SELECT fails when it
            // opens key 7.
            string log = Run("CREATE TABLE Planogram (DBKey INTEGER PRIMARY KEY)", new object[] { 7 });

            Assert.Contains("Error opening planogram 7 from the database: ", log);
            // The last line exists but is empty, so 7 was not recorded.
            Assert.Equal("", LastProcessedLine());
        }

        [Fact]
        public void LogsAFailedQueryAndStillEndsTheRun()
        {
            // There is no Planogram table, so the planogram query itself fails.
            string log = Run("CREATE TABLE Other (Id INTEGER)");

            Assert.Contains("Could not retrieve planograms from the database: ", log);
            Assert.StartsWith("End LCM PDF Script ", log.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Last());
            Assert.Equal("", LastProcessedLine());
        }

        [Fact]
        public void StopsBeforeLoggingWhenTheHeaderFileIsMissingOrEmpty()
        {
            // Run has not been called, so LogHeader.txt is missing. ThrowsAny also accepts derived
            // types such as FileNotFoundException.
            Assert.ThrowsAny<IOException>(() => NorneNex.Main());
            File.WriteAllText("log/LogHeader.txt", "");
            Assert.Throws<InvalidOperationException>(() => NorneNex.Main());
            // After both failures only the header file is in log, so neither a run log nor
            // Processed.txt was created.
            Assert.Equal(new[] { Path.Combine("log", "LogHeader.txt") }, Directory.GetFiles("log"));
        }
    }
}
