/*
 * Keeps each session's uploaded files in the shared ~/Uploads folder under stored names of the
 * form sessionId_ticks_originalName, and shows them to the client under display names.
 * GetSessionFileMapping is the hub: it rebuilds the display-name-to-path map from a directory
 * listing on every call, and upload, listing, delete, download and PubMed fetch all go through it
 * or its inverse. No file list is kept between calls, so the folder contents are the only shared
 * state. PubmedFetch reserves an empty file and then hands the download to PubmedFetchWorker on a
 * background task, which reports back through queues on a processing object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.IO;
using System.Web.Routing;
using BTermDiscovery;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Web.SessionState;
using System.Globalization;
using System.Text;

namespace BTermServices.Controllers
{
    /// <summary>
    /// Read-only session state does not take the exclusive session lock, so a session's requests,
    /// such as polling GetFiles during an upload, can run at the same time.
    /// </summary>
    [SessionState(SessionStateBehavior.ReadOnly)]
    public class UploadController : Controller
    {
        /// <summary>
        /// Makes a name unique among the session's display names by adding "(n)" before the
        /// extension, where n is one more than the largest existing number for that prefix and
        /// extension. With "a.txt", "a(1).txt" and "a(3).txt" present, "a.txt" becomes "a(4).txt".
        /// With only "a.txt" present, the union with 0 gives max 0, so the result is "a(1).txt". A
        /// suffix that is not a number counts as -1.
        /// </summary>
        public string GetUniqueFileName(string fileName)
        {
            string[] srv_files = GetSessionFileList();
            if (!srv_files.Contains(fileName))
            {
                return fileName;
            }
            string filePrefix = Path.GetFileNameWithoutExtension(fileName);
            string extension = Path.GetExtension(fileName) ?? "";
            int number = (from fn in srv_files
                          where fn.StartsWith(filePrefix + "(") && fn.EndsWith(")" + extension)
                          select fn.Substring(filePrefix.Length, fn.Length - filePrefix.Length - extension.Length).
                              Trim('(', ')')).Select(fn => Int32.TryParse(fn, out int x) ? x : -1).Union(new int[] { 0 }).Max();
            return filePrefix + "(" + (number + 1) + ")" + extension;
        }




        private string[] GetSessionFileList()
        {
            return GetSessionFileMapping().Select(fn => fn.Key).ToArray();
        }

        private object[] GetSessionFileListExtended()
        {
            return GetSessionFileMapping().Select(fn => new { Name = fn.Key, LastModified = TryGetDateTime(fn.Value) }).ToArray();
        }

        /// <summary>
        /// Reads the ticks between the first and second underscore of the stored name and returns
        /// them as an invariant-culture date string. Any parse or format failure yields null
        /// instead of an exception.
        /// </summary>
        private string TryGetDateTime(string filePath)
        {
            try
            {
                string fileName = Path.GetFileName(filePath);
                var date = new DateTime(long.Parse(fileName.Split('_')[1]));

                return date.ToString(CultureInfo.InvariantCulture);
            }
            catch
            {
                return null;
            }
        }

       /// <summary>
       /// Maps full stored path to display name. Paths come from a single directory listing, so the
       /// keys cannot collide.
       /// </summary>
       public Dictionary<string, string> GetSessionFileMappingInverse()
        {
            return GetSessionFileMapping().ToDictionary(kvp => kvp.Value, kvp => kvp.Key);
        }
        public Dictionary<string, string> GetSessionFileMapping()
        {
            return GetSessionFileMapping(Request.MapPath("~/Uploads"), Session.SessionID);
        }

        /// <summary>
        /// The listing is sorted by stored name, so the tick value after the session id decides the
        /// order among equal original names. The display name is everything after the underscore
        /// that follows the ticks. A repeated display name gets "(1)", "(2)" and so on appended
        /// after the whole name, for example "a.txt(1)", so every key stays unique.
        /// </summary>
        public static Dictionary<string, string> GetSessionFileMapping(string path, string sessionid)
        {
            var server_files = new DirectoryInfo(path).GetFiles(sessionid + "*").OrderBy(f => f.Name).ToArray();
            string[] server_fileNames = server_files.Select(f => f.Name).Select(f => f.Substring(f.IndexOf('_', sessionid.Length + 1) + 1)).ToArray();
            Dictionary<string, int> multipleNames = new Dictionary<string, int>();
            Dictionary<string, string> server_fileMap = new Dictionary<string, string>();
            for (int i = 0; i < server_fileNames.Length; i++)
            {
                var name = server_fileNames[i];
                if (multipleNames.ContainsKey(name))
                    server_fileNames[i] += "(" + (++multipleNames[name]) + ")";
                else
                    multipleNames[name] = 0;
                server_fileMap[server_fileNames[i]] = server_files[i].FullName;
            }
            return server_fileMap;
        }
        
        public string[] MapFiles(string[] files)
        {
            return MapFiles(files, Request.MapPath("~/Uploads"), Session.SessionID);
        }

        /// <summary>
        /// Names not in the session map are dropped silently, so the result can be shorter than the
        /// input, and callers compare counts.
        /// </summary>
        public static string[] MapFiles(string[] files, string path, string sessionid)
        {
            var server_fileMap = GetSessionFileMapping(path, sessionid);

            List<string> result = new List<string>();
            foreach (var f in files)
            {
                if (server_fileMap.ContainsKey(f))
                    result.Add(server_fileMap[f]);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Builds the stored path. Path.GetFileName removes any directory part of the name sent by
        /// the client, so only the bare name goes into sessionId_ticks_name.
        /// </summary>
        public string GetNewFilePath(string fileName)
        {
            fileName = GetUniqueFileName(fileName);
            string fileOnly = Path.GetFileName(fileName);
            string storedName = String.Format("{0}_{1}_{2}", Session.SessionID, DateTime.Now.Ticks, fileOnly);
            return Path.Combine(Request.MapPath("~/Uploads"), storedName);
        }

        /// <summary>
        /// Any exception while saving is swallowed and reported only as an error string. The
        /// response lists the session's files with their dates. It is sent as JSON with a text/html
        /// content type.
        /// </summary>
        public JsonResult AjaxUpload(HttpPostedFileBase file)
        {
            bool success = false;
            string fileNameUpload = file != null ? file.FileName : null;
            try
            {
                if (file != null)
                {
                    fileNameUpload = GetNewFilePath(file.FileName);
                    file.SaveAs(fileNameUpload);
                    success = true;
                }
            }
            catch
            {
            }
            return new JsonResult
            {
                Data = new
                {
                    result = !success ? "" : String.Format("{0} uploaded successfully{1}", file.FileName, fileNameUpload.EndsWith(file.FileName) ?
                          "." : " as " + this.GetSessionFileMappingInverse()[fileNameUpload] + "."),
                    error = !success ? "No file was uploded!" : "",
                    files = GetSessionFileListExtended()
                },
                ContentType = "text/html; charset=utf-8"
            };

        }

        public JsonResult GetFiles()
        {
            return new JsonResult
            {
                Data = new
                {
                    files = GetSessionFileListExtended(),
                },
                ContentType = "text/html; charset=utf-8"
            };
        }

        /// <summary>
        /// A result count of -1 from RetrievePM.GetResults is treated as a retrieval error, and 0
        /// as no matches. An empty file is created first so the output name is reserved and shows
        /// up in the file list at once.
        /// </summary>
        public JsonResult PubmedFetch(string query, string file, string label, int num)
        {
            int numAll = RetrievePM.GetResults(query);
            bool fail = false;
            string newFile = "";
            try
            {
                newFile = GetNewFilePath(file);
                using (StreamWriter sw = System.IO.File.CreateText(newFile))
                    sw.Write("");
            }
            catch
            {
                fail = true;
            }
            var fileNice = fail ? "" : this.GetSessionFileMappingInverse()[newFile];
            // The processing object is read on the request thread and then passed into the
            // background task.
            var procObj = SessionDataTC.Instance.ProcObjTC;
            
            // The worker starts only when the file was created and there is at least one document.
            // The response is built right away, without waiting for the worker.
            if (!fail && numAll > 0)
                Task.Factory.StartNew(() => PubmedFetchWorker(query, fileNice, newFile, label, num, numAll, procObj));
            
            return new JsonResult
            {
                Data = new
                {
                    error = fail || numAll == -1,
                    result = !fail && numAll != -1 ? "PubMed Fetch Started" : "PubMed Fetch Error",
                    msg = fail ?
                            String.Format("System cannot create a specified file '{0}' on a local hard drive!", file) :
                          numAll == -1 ?
                            "There was an error retrieving data from PubMed database." :
                          numAll == 0 ?
                            String.Format("System successfully started PubMed Fetch, " +
                                "however the PubMed database responded with no documents to correspond to your query '{0}'" +
                                ". Please rephrase your query and try again", query) :
                                String.Format("System successfully started PubMed Fetch. There are {0:#,##0} documents in the database" +
                                " corresponding to your query '{3}'. Your chose max number of retrieved documents to be {1:#,##0} therefore" +
                                " {2:#,##0} documents will be retrieved", numAll, num, Math.Min(num, numAll), query)
                },
                ContentType = "text/html; charset=utf-8"
            };
        }

        /// <summary>
        /// Runs off the request thread and reports only through procObj. The messages and function
        /// calls it queues are for the client to pick up later.
        /// </summary>
        public void PubmedFetchWorker(string query, string fileNice, string file, string label, int num, int numAll, ProcessingObjectTC procObj)
        {
            var proc = Process.GetNewUniqueProcess(procObj);
            proc.ProgressText = "initializing";
            DateTime dtStart = DateTime.Now;
            Action<string> progressText = (text) => proc.ProgressText = text;
            // The remaining time is the elapsed time multiplied by (1 - p) / p. For example, 30 s
            // elapsed at p = 0.25 gives 90 s. Below 15 % no estimate is shown. This callback
            // appends to the text set by progressText.
            Action<double> progress = (percent) =>
            {
                proc.ProgressPerc = percent * 100.0;
                proc.ProgressText += percent.ToString(" (#0.00%)");
                if (percent > 0.15)
                    proc.ProgressText += " Approximate time to finish:" + TimeSpan.FromTicks((long)((DateTime.Now.Ticks - dtStart.Ticks) * (1 - percent) / percent));
            };
            Func<bool> cancelAction = () => proc.Cancel;

            var outData = new StringBuilder();
            int count = RetrievePM.FetchAllArticles(null, query, num, 2000, 100, 3, label, 0, true, outData,
                progress, progressText, cancelAction);
            if (count > 0)
            {
                // Partial results from a cancelled run are written to "name-canceled.ext", for
                // example "a.txt" becomes "a-canceled.txt". The empty reserved file stays under
                // the original name.
                if (proc.Cancel)
                {
                    string ext = Path.GetExtension(file);
                    file = file.Substring(0, file.Length - ext.Length) + "-canceled" + ext;
                }
                System.IO.File.WriteAllText(file, outData.ToString());
            }
            if (proc.Cancel) 
                proc.Canceled = true;

            // The query and file name are HTML-encoded because the message itself contains bold
            // markup.
            var msg = proc.Canceled ?
                          new Message { type = MessageType.Error, msg = String.Format("PubMed query '{0}' was terminated upon user request.", HttpUtility.HtmlEncode(query)), title = "PubMed Retrieval Terminated" }
                        : new Message { type = MessageType.Info, msg = String.Format("PubMed query '{0}' successfully finished and created file <b>'{1}'</b> containing <b>{2}</b> documents.", HttpUtility.HtmlEncode(query), HttpUtility.HtmlEncode(fileNice), count), title = "PubMed Retrieval Successfull" };

            procObj.messages.Enqueue(msg);
            // These queue client-side calls that reload the data view and refresh the file list.
            procObj.functions.Enqueue(new Function { func = "dataVis.reloadData", args = null });
            procObj.functions.Enqueue(new Function { func = "refreshFilesFromServer", args = true });
        }
        

        /// <summary>
        /// Only the "YahFin" key is accepted. The example is copied into the session's uploads
        /// under a unique name derived from "YahooFinance.txt".
        /// </summary>
        public JsonResult ExampleData(string exampleFile)
        {
            if (exampleFile != "YahFin")
            {
                return new JsonResult
                {
                    Data = new
                    {
                        error = true,
                        result = "The selected example file is currently not available on the server. Please pick another and try again.",
                        msg = "Error"
                    },
                    ContentType = "text/html; charset=utf-8"
                };

            }
            var fiSrc = new FileInfo(Path.Combine(Request.MapPath("~/Content/Data/YahFin"), "YahooFinance.load.txt"));
            fiSrc.CopyTo(GetNewFilePath("YahooFinance.txt"));
            return new JsonResult
            {
                Data = new
                {
                    error = false,
                    result = String.Format("Example file '{0}' was successfully transferred to your repository.", "YahooFinance.txt"),
                    msg = "Success",
                    files = GetSessionFileListExtended()
                },
                ContentType = "text/html; charset=utf-8"
            };
        }

        /// <summary>
        /// Failed deletions are skipped silently. Names that do not map to a file also lower the
        /// count, so either case produces the "Warning" result.
        /// </summary>
        public JsonResult DeleteFile(List<string> files)
        {
            string[] mappedFiles = MapFiles(files.ToArray());
            int deletedFiles = 0;
            foreach (var f in mappedFiles)
            {
                try
                {
                    FileInfo fi = new FileInfo(f);
                    fi.Delete();
                    deletedFiles++;
                }
                catch { }
            }
            return new JsonResult
            {
                Data = new
                {
                    result = (deletedFiles == files.Count) ? String.Format("Specified {0} file(s) were deleted.", deletedFiles) : String.Format("Only {0} file(s) were deleted among specified {1}!", deletedFiles, files.Count),
                    msg = (deletedFiles == files.Count) ? "Success" : "Warning",
                    files = GetSessionFileListExtended()
                },
                ContentType = "text/html; charset=utf-8"
            };
        }


        /// <summary>
        /// Returns null when the name is not in the session's files. The download name is the
        /// stored name without its session and tick prefix, so a "(n)" display suffix is not
        /// included.
        /// </summary>
        public FileResult DownloadFile(string fileName)
        {
            string[] mappedFiles = MapFiles(new string[] { fileName });
            if (mappedFiles.Length == 0)
                return null;
            string fileOnly = Path.GetFileName(mappedFiles[0]);
            fileOnly = fileOnly.Substring(fileOnly.IndexOf('_', Session.SessionID.Length + 1) + 1);
            // The content type is "application/" plus the extension, for example ".txt" gives
            // "application/txt".
            string contType = "application/" + Path.GetExtension(mappedFiles[0]).TrimStart('.');
            return this.File(mappedFiles[0], contType, Path.GetFileName(fileOnly));
        }
    }
}
