using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using JDA.Intactix.Automation;

namespace NorneNex
{
    [Serializable]
    public class NorneNex : Script
    {
        public static void Main()
        {
            // This must run before any AppSettings read, because it points the configuration at a
            // shared file instead of the executable's own config.
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", "PdfBatchExecutables.config");
            NorneNex run = new NorneNex();
            run.Run(true);
        }
        public override void Run(bool isSilentMode = true)
        {

            //Retrieve Directories from App.Config
            string PdfDirectory = System.Configuration.ConfigurationManager.AppSettings["NorneNex_PdfDirectory"].ToString();
            string LogDirectory = System.Configuration.ConfigurationManager.AppSettings["NorneNex_LogDirectory"].ToString();
            string LogTxtFile = System.Configuration.ConfigurationManager.AppSettings["NorneNex_LogHeaderFileName"].ToString();


            //Check directory references, just in case.
            if (!Directory.Exists(PdfDirectory))
            {
                System.IO.Directory.CreateDirectory(PdfDirectory);
            }
            if (!Directory.Exists(LogDirectory))
            {
                System.IO.Directory.CreateDirectory(LogDirectory);
            }


            //take the last LOG file name listed in the header file
            string LogTxtFileNameDate;
            try
            {
                // The header file names the current log. Only its last line is used, so a new log
                // starts by appending one more name. A missing or empty header file ends the run
                // here, before anything is logged.
                LogTxtFileNameDate = File.ReadLines(LogDirectory + @"\" + LogTxtFile).Last();
            }
            catch
            {
                throw;
            }

            //Written to combine file directory and file name to one string
            string LogFilePath = LogDirectory + @"\" + LogTxtFileNameDate;

            //Declared variable starting values
            string PdfPlanoNumberLog = "";
            string PdfPlanoNumberListForLog = "";
            int PdfSuccessfulPrints = 0;

            //Write into the log file
            File.AppendAllLines(LogFilePath, new[]
                {
                    "Start LCM PDF Script " + System.DateTime.Now.ToString("M/dd/yyyy h:mm:ss tt")
                });


            using (var spacePlanning = new SpacePlanning(false, false, false, false, "Run"))
            {
                //Turn Off CERES
                spacePlanning.HideApplication();
                // With null, no database is named here. Everything that follows depends on this
                // selection having worked.
                spacePlanning.SelectDatabase(null);
                var dt = new DataTable();
                try
                {
                    //Run query via app.config to store the dt 
                    string Query = System.Configuration.ConfigurationManager.AppSettings["NorneNex_QueryName"].ToString();
                    dt = Database.ExecuteQuery(Query, true);
                }
                catch (Exception ex)
                {
                    // A failed query is logged and not rethrown. dt stays an empty table, so the
                    // loop is skipped and the run still writes its end marker and the processed
                    // file.
                    File.AppendAllLines(LogFilePath, new[] { "Could not retrieve planograms from the database: " + ex.ToString() });
                }

                //Turn Off CERES
                spacePlanning.HideApplication();

                //check rows to output if blank
                if (dt != null && dt.Rows.Count > 0)
                {
                    //write pdf directory to log file
                    File.AppendAllLines(LogFilePath, new[] { "PDF directory - " + PdfDirectory });

                    //open plano from database
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Only the first column of each row is read. A value that is not an
                        // integer throws here, and nothing in the loop catches it, so the run
                        // stops and the end marker and processed file are never written.
                        int PdfOpenSuccessPlanoId = int.Parse(dr.ItemArray[0].ToString());
                        try
                        {
                            spacePlanning.OpenPlanogramFromDatabase(PdfOpenSuccessPlanoId);
                        }
                        catch (Exception ex)
                        {
                            File.AppendAllLines(LogFilePath, new[] { "Error opening planogram " + PdfOpenSuccessPlanoId.ToString() + " from the database: " + ex.ToString() });
                            // The project is closed before skipping, so the next row starts with
                            // nothing open.
                            spacePlanning.CloseProjectFile();
                            continue;
                        }

                        //Turn Off CERES
                        spacePlanning.HideApplication();

                        //store layout
                        string PdfPrintLayoutPath = spacePlanning.ActivePlanogram.LayoutFileName;
                        if (!string.IsNullOrWhiteSpace(PdfPrintLayoutPath))
                        {
                            //check layout path and file validity
                            if (PdfPrintLayoutPath.Contains(":\\"))
                            {
                                File.AppendAllLines(LogFilePath, new[] { "Invalid layout path defined for Planogram " + PdfOpenSuccessPlanoId.ToString() });
                            }
                            else if (!File.Exists(PdfPrintLayoutPath))
                            {
                                File.AppendAllLines(LogFilePath, new[] { "Layout file not found for Planogram " + PdfOpenSuccessPlanoId.ToString() });
                            }
                            else
                            {
                                //get plano name for pdf name
                                string PdfPlanoName = spacePlanning.ActivePlanogram.Name;

                                //set pdf path
                                string PdfPlanoPath = PdfDirectory + @"\" + PdfPlanoName + ".pdf";

                                //Application Offset - wait x time in milliseconds based on App.Config entry
                                string PdfPrintSleepTimer = ConfigurationManager.AppSettings["SleepTimeInMilliseconds"];
                                // The wait before each print comes from a setting that is not
                                // prefixed with "NorneNex_". If it is missing or not an integer,
                                // Int32.Parse throws and the run stops.
                                System.Threading.Thread.Sleep(Int32.Parse(PdfPrintSleepTimer));

                                //print plano to pdf folder using layout
                                try
                                {
                                    spacePlanning.PrintUsingLayout(PdfPrintLayoutPath, SpaceSelection.Complete, "JDA PDF Writer", PdfPlanoPath);
                                    // The ID is added only after PrintUsingLayout returns, so a
                                    // failed print stays out of the success list.
                                    PdfPlanoNumberListForLog = PdfPlanoNumberListForLog + PdfOpenSuccessPlanoId.ToString() + @",";
                                    PdfSuccessfulPrints = PdfSuccessfulPrints + 1;
                                }
                                catch (Exception ex)
                                {
                                    File.AppendAllLines(LogFilePath, new[] { "Error printing " + PdfPlanoName + ".pdf: " + ex.ToString() });
                                }

                            }
                        }
                        else { File.AppendAllLines(LogFilePath, new[] { "Layout field not populated for Planogram " + PdfOpenSuccessPlanoId.ToString() }); }

                        //record processed planogram
                        PdfPlanoNumberLog = PdfPlanoNumberLog + PdfOpenSuccessPlanoId.ToString() + @",";

                        //close plano
                        spacePlanning.CloseProjectFile();
                    }
                    // The success list is written only if at least one print worked. The processed
                    // file below gets every ID that opened, whether or not its PDF was made.
                    if (PdfSuccessfulPrints > 0)
                    {
                        File.AppendAllLines(LogFilePath, new[] { "Successfully created PDF for :" + PdfPlanoNumberListForLog });
                    }
                }
            }

            //write the log file
            File.AppendAllLines(LogFilePath, new[]
            {
            "End LCM PDF Script " + System.DateTime.Now.ToString("M/dd/yyyy h:mm:ss tt")
            });

            string PdfProcessedFileName = ConfigurationManager.AppSettings["NorneNex_ProcessedFileName"].ToString();

            //set Processed Path
            string PdfProcessedFilePath = LogDirectory + @"\" + PdfProcessedFileName;

            // One comma-separated line is appended per run. It ends with a trailing comma, and it
            // is an empty line when no planogram opened.
            File.AppendAllLines(PdfProcessedFilePath, new[] { PdfPlanoNumberLog });

        }
    }
}
