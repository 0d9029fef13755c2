/*
 * Runs the topic-circle workflow by starting background tasks on the ProcObjTC object from
 * SessionDataTC.Instance and answering JSON queries from it. Each task registers a Process in
 * procObj.processes, updates its progress, and reports through procObj.messages and
 * procObj.functions. PrepareDataWorker turns an uploaded file into document vectors and installs
 * procObj.clusterManager. The split, delete, merge and query actions all use that manager, so
 * PrepareDataWorker must finish first. The processes list is shared across tasks and requests and
 * is always locked before it is changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using BTermServices.Models;
using Latino.TextMining;
using Latino;
using System.IO;
using System.Web.Script.Serialization;

namespace BTermServices.Controllers
{
    /// <summary>
    /// A read-only session lets requests from the same session run at the same time, which the
    /// polling and cancel requests need while a task is running.
    /// </summary>
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class TopicCircleController : Controller
    {
        private ProcessingObjectTC procObj;
        private SessionDataTC sessData = SessionDataTC.Instance;

        public TopicCircleController()
        {
            // The object is taken when the controller is built, so every action, and every task it
            // starts, works on what SessionDataTC.Instance returned at that moment.
            procObj = sessData.ProcObjTC;
        }

        public ActionResult Start()
        {
            
            return View();
        }

        public void CreateDummyProcess()
        {
            Process proc = Process.GetNewUniqueProcess(procObj);
            Random rand = new Random();
            // The raw step is 1 to 19 and the interval is 100 to 1900 ms. The step is then scaled
            // by 1000/interval: a raw 4 with 800 ms gives round(5.0) = 5% per 800 ms, and a raw 1
            // with 1900 ms rounds 0.53 up to 1.
            double speed = rand.Next(19) + 1;
            int interval = rand.Next(19) * 100 + 100;
            speed = Math.Round((speed * 1000) / interval, 0);
            Message msg = new Message() { type = MessageType.Info, msg = String.Format("New test process [{0}] created. Speed of this dummy process is set to {1}% per {2}ms.", proc.Id, speed, interval), title = "Server Test Info Message" };
            procObj.messages.Enqueue(msg);

            Task.Factory.StartNew(() => {
            // The loop stops when progress reaches 100, which may overshoot, or when
            // TerminateProcess sets Cancel. Cancellation is checked only between sleeps.
            while (proc.ProgressPerc < 100 && !proc.Cancel)
            {
                System.Threading.Thread.Sleep(interval);
                proc.ProgressPerc += speed;
            }

            if (proc.Cancel)
                proc.Canceled = true;

            // Removal waits, polling every 50 ms, until MessageDataChanged is cleared so that the
            // final state is not dropped with the process.
            while (proc.MessageDataChanged)
                System.Threading.Thread.Sleep(50);

            // The same lock guards removal here, the search in TerminateProcess and the other
            // workers.
            lock (procObj.processes)
            {
                procObj.processes.Remove(proc);
            }

            Message msgIn;
            if (proc.Canceled)
            {
                msgIn = new Message() { type = MessageType.Error, msg = String.Format("Process [{0}] was terminated upon user request", proc.Id), title = "Process Terminated" };
            }
            else
            {
                msgIn = new Message() { type = MessageType.Info, msg = String.Format("Process [{0}] successfully finished", proc.Id), title = "Server Test Info" };
            }
            procObj.messages.Enqueue(msgIn);
            });
        }

        public void TerminateProcess(string id)
        {
            lock (procObj.processes)
            {
                // Every process with a matching id is flagged, and an unknown id does nothing. The
                // flag only asks the owning task to stop.
                foreach (Process procIn in procObj.processes.Where(procIn => procIn.Id == id))
                {
                    procIn.Cancel = true;
                }
            }
        }

        public void PrepareData(List<string> files)
        {
            // Only the first file is processed. An empty list returns without creating a process.
            if (files.Count == 0)
                return;
            // The session id and upload path are read on the request thread, so the background
            // task never touches Session or Request.
            string sessionId = Session.SessionID;
            string path = Request.MapPath("~/Uploads");
            Task.Factory.StartNew(() => PrepareDataWorker(files[0], path, sessionId));
        }

        public void PrepareDataWorker(string dataFile, string path, string sessionId)
        {
            Process proc = Process.GetNewUniqueProcess(procObj);
            proc.ProgressText = "Loading the file";
            procObj.messages.Enqueue(new Message() { msg = "New process was created with id [" + proc.Id + "] which will perform the task.", title = "Initial data analysis started", type = MessageType.Info });
            
            // Maps the client-visible file names of this session to files under the upload path.
            Dictionary<string, string> sessionFile = UploadController.GetSessionFileMapping(path, sessionId);
            // A name with no mapping for this session ends the process with an error message.
            string file;
            if (!sessionFile.TryGetValue(dataFile, out file))
            {
                lock (procObj.processes)
                    procObj.processes.Remove(proc);
                procObj.messages.Enqueue(new Message() { msg = String.Format("The file '{0}' is not among your files.", HttpUtility.HtmlEncode(dataFile)), title = "Data preparation failed", type = MessageType.Error });
                return;
            }

            Set<string>.ReadOnly stopWords;
            IStemmer stemmer;
            TextMiningUtils.GetLanguageTools(Language.English, out stopWords, out stemmer);
            // Tokens shorter than two characters are dropped.
            UnicodeTokenizer tokenizer = new UnicodeTokenizer() { MinTokenLen = 2, Filter = TokenizerFilter.AlphabeticNumericUnderscore };
            string [] lines = System.IO.File.ReadAllLines(file);
            proc.ProgressText = "File lodaed, preparing data structures for preprocessing";
            proc.ProgressPerc = 20;
            BowSpace bowSpace = new BowSpace();
            bowSpace.Tokenizer = tokenizer;
            bowSpace.StopWords = stopWords;
            bowSpace.Stemmer = stemmer;
            // The vectors are TF-IDF weighted and normalized, use n-grams up to three words, drop
            // words seen fewer than five times, and cut low weights at 0.2.
            bowSpace.MinWordFreq = 5;
            bowSpace.MaxNGramLen = 3;
            bowSpace.WordWeightType = WordWeightType.TfIdf;
            bowSpace.NormalizeVectors = true;
            bowSpace.CutLowWeightsPerc = 0.2;
            // Each input line becomes one document vector, which is why data.Count is later
            // reported as the number of documents.
            ArrayList<SparseVector<double>> data = bowSpace.Initialize(lines);

            // Cancel is checked only after Initialize returns, so a cancel request during
            // tokenizing takes effect once the vectors are built, and the cluster manager is then
            // not replaced.
            if (proc.Cancel)
            {
                proc.Canceled = true;
                procObj.messages.Enqueue(new Message() { msg = "Data preparation was canceled upon user request.", title = "Data preparation canceled", type = MessageType.Info });
            }
            else
            {
                proc.ProgressPerc = 90;
                proc.ProgressText = "Preparing initial cluster";
                // Replaces any earlier manager. All later cluster actions and queries use this
                // one.
                procObj.clusterManager = new ClusterManager(bowSpace, data, lines);
                proc.ProgressPerc = 100;
                proc.ProgressText = "Data preparation finished";
                procObj.messages.Enqueue(new Message() { msg = String.Format("The system found {0} documents in the input file you provided.", data.Count), title = "Data preparation finished", type = MessageType.Info });
                // Queues a call for the client to run dataVis.reloadData, so the visualization
                // fetches the new clusters through ReloadData.
                procObj.functions.Enqueue(new Function() { func = "dataVis.reloadData", args = null });
            }

            // Once its last state has been sent, the finished process leaves the shared list.
            while (proc.MessageDataChanged)
                System.Threading.Thread.Sleep(50);
            lock (procObj.processes)
                procObj.processes.Remove(proc);
        }

        public void Split(string clusterId, string alg, int numOfChildren, int levels, int splitLimitMinDoc)
        {
            // Returns at once. The split runs on a task and signals completion only through the
            // queued reload.
            Task.Factory.StartNew(() => SplitWorker(clusterId, alg, numOfChildren, levels, splitLimitMinDoc, procObj));
        }

        public void SplitWorker(string clusterId, string alg, int numOfChildren, int levels, int splitLimitMinDoc, ProcessingObjectTC procObj)
        {
            // Needs the cluster manager that PrepareDataWorker creates.
            procObj.clusterManager.Split(clusterId, alg, numOfChildren, levels, splitLimitMinDoc, procObj);

            // reload data after split
            procObj.functions.Enqueue(new Function() { func = "dataVis.reloadData", args = null });
        }

        public void Delete(string clusterIds)
        {
            // The whole clusterIds string is passed on unchanged as the single clusterId argument.
            Task.Factory.StartNew(() => DeleteWorker(clusterIds, procObj));
        }

        public void DeleteWorker(string clusterId, ProcessingObjectTC procObj)
        {
            procObj.clusterManager.Delete(clusterId, procObj);

            // reload data after delete
            procObj.functions.Enqueue(new Function() { func = "dataVis.reloadData", args = null });
        }

        public void MergeTo(string clusterId, string targetClusterId)
        {
            Task.Factory.StartNew(() => MergeToWorker(clusterId, targetClusterId, procObj));
        }

        public void MergeToWorker(string clusterId, string targetClusterId, ProcessingObjectTC procObj)
        {
            procObj.clusterManager.MergeTo(clusterId, targetClusterId, procObj);

            // reload data after merge
            procObj.functions.Enqueue(new Function() { func = "dataVis.reloadData", args = null });
        }

        public JsonResult ExtendedInfo(string clusterIds)
        {
            return new JsonResult
            {
                Data = "this is extended info" + clusterIds
            };
        }

        public JsonResult RetrieveDocuments(string clusterIds, int skip, int take)
        {
            // Pages through the documents of the given clusters by skipping skip items and
            // returning up to take.
            Doc [] docs = procObj.clusterManager.GetDocuments(clusterIds, skip, take, procObj);
            return new JsonResult
            {
                Data = docs
            };
        }

        public JsonResult GetDocument(int docId)
        {
            return new JsonResult
            {
                Data = procObj.clusterManager.GetDocument(docId, procObj)
            };
        }

        public JsonResult GetSimilarities(int docId)
        {
            
            return new JsonResult
            {
                Data = procObj.clusterManager.GetSimilarities(docId, procObj)
            };
        }
        public JsonResult GetVocabulary(string clusterIds, int skip, int take)
        {
            return new JsonResult
            {
                Data = "this is get vocabulary " + clusterIds
            };
        }

        public JsonResult ReloadData(int exampleData = -1)
        {
            object dataObject = null;

            // A value of 0 or more serves the bundled flare.json sample. The default of -1 serves
            // the current cluster data.
            if (exampleData > -1)
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                // The sample is parsed into a generic object graph so that JsonResult can
                // serialize it again like the live data.
                dataObject = serializer.Deserialize<object>(
                                    System.IO.File.ReadAllText(Server.MapPath("~/Content/Scripts/d3/data/flare.json")));
            }
            else
            {
                dataObject = procObj.clusterManager.GetVisData();
            }
            
            return new JsonResult
            {
                Data = dataObject,
                ContentType = "text/html; charset=utf-8"
            };
        }
    }
    
}
