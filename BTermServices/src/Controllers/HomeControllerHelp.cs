/*
 * Runs the processing in the background and streams its console output and progress to the browser
 * by long polling. ServerPushAsync starts a worker that waits up to five seconds for new console
 * text or a progress change; ServerPushCompleted then turns the result into JSON commands.
 * ProcessModel builds the ProcessingObject from the form, chooses the document source and the
 * ensemble definition, and starts either DoPreprocessing or DoProcessing on a task. After
 * Program.Run, DoProcessing scales the last heuristic's scores to term qualities and renders every
 * document as colour-graded HTML, moving progress from 80 to 100. The worker and the processing
 * task share procObj.sbConsole, which is always accessed under a lock on itself, plus
 * progressPercent and sessData.LastSendProgress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using BTermDiscovery;
using BTermServices;
using BTermServices.Models;
using System.IO;
using System.Threading.Tasks;
using System.Threading;



namespace BTermServices.Controllers
{
  public partial class HomeController : AsyncController
  {
    #region Server async progress an console update

    /// <summary>
    /// The outstanding operation is counted before the task starts. ServerPushCompleted runs only
    /// after the worker decrements it, and it receives AsyncManager.Parameters as its arguments.
    /// </summary>
    public void ServerPushAsync(int lastId)
    {
      AsyncManager.OutstandingOperations.Increment();
      Task.Factory.StartNew(() => ServerPushWorker(lastId));
    }

    public JsonResult ServerPushCompleted(string sMsg, int lastId, int progress, int lastSendProgress)
    {
      // Nothing new arrived within the wait, so a no-op command is returned. Otherwise the
      // progress sent is recorded, and the next poll waits for a change beyond it.
      if (sMsg == "" && progress == lastSendProgress)
      {
        return MsgEmpty(lastId);
      }
      else
      {
        sessData.LastSendProgress = progress;
        return MsgProgressOutput(lastId, sMsg, progress);
      }
    }

    /// <summary>
    /// Polls every 50 ms until there is console text or a progress change, or until five seconds
    /// pass. If nothing happens, it ends after about five seconds with an empty message and
    /// unchanged progress, which ServerPushCompleted answers with MsgEmpty. If no run existed when
    /// the poll began, it picks up sessData.ProcObj once one is set.
    /// </summary>
    private void ServerPushWorker(int lastId)
    {
      long startTime = DateTime.Now.Ticks;
      var procObj = sessData.ProcObj;
      int lastSendProgress = sessData.LastSendProgress;
      int progress = lastSendProgress;

      string toSend = "";
      while (toSend == "" && progress == lastSendProgress
         && TimeSpan.FromTicks(DateTime.Now.Ticks - startTime).TotalSeconds < 5)
      {
        if (procObj == null)
          procObj = sessData.ProcObj;

        if (procObj != null)
        {
          // Output is moved out of sbConsole and appended to sbConsoleShadow, so each text is sent
          // once while ProcessLog can still show the full log. The lock keeps the processing task
          // from appending between the read and the clear.
          lock (procObj.sbConsole)
          {
            toSend = procObj.sbConsole.ToString();
            procObj.sbConsole.Clear();
          }
          procObj.sbConsoleShadow.Append(toSend);
          progress = procObj.progressPercent;
        }

        if (toSend == "" && progress == lastSendProgress)
          Thread.Sleep(50);
      }
      // These keys match the parameter names of ServerPushCompleted, which is how the values reach
      // it.
      AsyncManager.Parameters["sMsg"] = toSend;
      AsyncManager.Parameters["lastId"] = lastId;
      AsyncManager.Parameters["progress"] = progress;
      AsyncManager.Parameters["lastSendProgress"] = lastSendProgress;

      // Decremented last, after all parameters are set, because reaching zero triggers
      // ServerPushCompleted.
      AsyncManager.OutstandingOperations.Decrement();
    }

    #endregion

    #region Json response constructors

    /// <summary>
    /// Two commands with consecutive ids, lastId+1 and lastId+2: one carries the console text, the
    /// other the progress bar value.
    /// </summary>
    private static JsonResult MsgProgressOutput(int lastId, string sMsg, int barPercent)
    {
      return new JsonResult()
      {
        Data = new object[] { 
          new { ID = lastId + 1, Cmd = "ProgressOutput", Params = new { Msg = sMsg } },
          new { ID = lastId + 2, Cmd = "ProgressBarSet", Params = new { BarProgress = barPercent } } 
        },
        JsonRequestBehavior = JsonRequestBehavior.AllowGet
      };
    }

    /// <summary>
    /// The id still advances by one, just as with a real command.
    /// </summary>
    public JsonResult MsgEmpty(int lastId)
    {
      return new JsonResult()
      {
        Data = new[] { new { ID = lastId + 1, Cmd = "#NoCommand#", Params = "" } },
        JsonRequestBehavior = JsonRequestBehavior.AllowGet
      };
    }

    public JsonResult MsgError(int lastId, string sMsg)
    {
      return new JsonResult()
      {
        Data = new[] { new { ID = lastId + 1, Cmd = "Error", Params = new { Msg = sMsg } } },
        JsonRequestBehavior = JsonRequestBehavior.AllowGet
      };
    }

    #endregion

    #region Processing functions

    /// <summary>
    /// Maps the form's database choice to query sources. An unknown value or null gives an empty
    /// array.
    /// </summary>
    private QueryDB[] GetQuerySources(string domainDB)
    {
      switch (domainDB)
      {
        case "PM":
          return new[] { QueryDB.PubMed };
        case "EPO":
          return new[] { QueryDB.EPO };
        case "ALL":
          return new[] { QueryDB.PubMed, QueryDB.EPO };
        default:
          return new QueryDB[] { };
      }
    }

    /// <summary>
    /// Builds a new ProcessingObject for this run and starts the work in the background. The
    /// document text is chosen in this order: first the previous run's text and file name, then an
    /// allowed local file, then an uploaded file. Local and uploaded files are used only when
    /// online databases are off. Because the upload is read last, it wins when both are given. An
    /// empty upload keeps the earlier text but still replaces the file name.
    /// </summary>
    public void ProcessModel(SimpleModel model, bool processAll)
    {
      StringBuilder sb = new StringBuilder();
      string documentSource = "";
      string filename = "";
      var usedb = model.UseDatabases;

      if (sessData.ProcObj != null)
      {
        if (sessData.ProcObj.documentSource != null)
          documentSource = sessData.ProcObj.documentSource;
        if (sessData.ProcObj.documentFileName != null)
          filename = sessData.ProcObj.documentFileName;
      }
      if (!usedb && model.LocalFile != null && IsInsideDataFolder(model.LocalFile))
      {
        documentSource = System.IO.File.ReadAllText(model.LocalFile);
        filename = model.LocalFile;
      }
      if (!usedb && model.PostedFile != null)
      {
        if (model.PostedFile.ContentLength > 0)
        {
          // The upload is read from position zero whatever the stream's current position is.
          model.PostedFile.InputStream.Seek(0, SeekOrigin.Begin);
          StreamReader sr = new StreamReader(model.PostedFile.InputStream);
          documentSource = sr.ReadToEnd();
        }
        if (model.PostedFile.FileName != null) filename = model.PostedFile.FileName;
      }

      // One ensemble entry with six base heuristics. GetOutliersFileString adds one more for each
      // outlier slot that is used.
      var ensDefinition = new HashSet<Tuple<string, HashSet<string>>>() {
        new Tuple<string, HashSet<string>>( "ens:ensemble",
          new HashSet<string>() {
            "hvr:outFreqRelRF",
            "hvr:outFreqRelSVM",
            "hvr:outFreqRelCS",
            "hvr:outFreqSum",
            "hvr:tfidfDomnSum",
            "hvr:freqRatio",
          })
      };

      // Replaces the previous run. sbConsole is the local sb, so messages appended to sb below
      // reach ServerPushWorker. apperMin1EveryDomainPreproc is true only when ApperMin1EveryDomain
      // is set and NoMin1EveryDomainForPreproc is not. Online queries are built only when
      // databases are used.
      sessData.ProcObj = new ProcessingObject()
      {
        sbConsole = sb,
        sbConsoleShadow = new StringBuilder(),
        domainsWords = new string[] { model.Domain1Keyword ?? "", model.Domain2Keyword ?? "" },
        apperMin1EveryDomain = model.ApperMin1EveryDomain,
        apperMin1EveryDomainPreproc = model.ApperMin1EveryDomain && !model.NoMin1EveryDomainForPreproc,
        penalizeNotAppearMin1EveryDomain = model.PenalizeNotAppearMin1EveryDomain,
        minFrequency = model.MinFrequency,
        nGram = model.NGram,
        stemmer = model.Stemmer,
        documentSource = documentSource,
        documentFileName = filename,
        outliers = GetOutliersFileString(model, ensDefinition).ToString(),
        ensembleDefin = ensDefinition,
        stopwords = model.Stopwords,
        stopwordNgrams = model.StopwordsNgrams,
        bTerms = model.Bterms,
        domain1Query = usedb
          ? new QueryOnline()
          {
            label = model.Domain1Label,
            query = model.Domain1Query,
            limitPerSource = model.Domain1Limit,
            sources = GetQuerySources(model.Domain1DB),
            cachedData = null
          }
          : null,
        domain2Query = usedb
          ? new QueryOnline()
          {
            label = model.Domain2Label,
            query = model.Domain2Query,
            limitPerSource = model.Domain2Limit,
            sources = GetQuerySources(model.Domain2DB),
            cachedData = null
          }
          : null
      };

      // No text and no databases: the message is written and progress is set to 100 so the
      // client's polling ends. No task is started.
      if (string.IsNullOrWhiteSpace(documentSource) && !usedb)
      {
        sb.AppendFormat("No data! Either no file or empty file uploaded and no data providers were selected" + Environment.NewLine);
        sb.AppendFormat("Processing terminated !!!" + Environment.NewLine);
        sessData.ProcObj.progressPercent = 100;
        return;
      }

      sb.AppendFormat("File {0} uploaded!" + Environment.NewLine, Path.GetFileName(filename));

      // The task is not awaited, so ProcessModel returns at once. ColorSteps is read now, when the
      // task is created.
      if (model.OnlyPreprocess)
        Task.Factory.StartNew(() => DoPreprocessing(sessData.ProcObj));
      else
        Task.Factory.StartNew(() => DoProcessing(sessData.ProcObj, sessData.DisplaySettings.ColorSteps));
    }
    
    /// <summary>
    /// GetFullPath resolves "..", so a path like ~/Content/Data/../x resolves outside the folder
    /// and is rejected. The trailing separator stops a sibling folder such as "DataX" from matching
    /// the prefix. A path that GetFullPath cannot resolve returns false. The comparison ignores
    /// case.
    /// </summary>
    private bool IsInsideDataFolder(string path)
    {
      string baseDir = Path.GetFullPath(Server.MapPath("~/Content/Data"));
      if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
        baseDir += Path.DirectorySeparatorChar;
      string fullPath;
      try
      {
        fullPath = Path.GetFullPath(path);
      }
      catch (Exception)
      {
        return false;
      }
      return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Writes one line for each enabled slot that has a non-blank name and id list. For each such
    /// slot it adds the heuristic "hvr:outFreqRel" plus the name, with '-' turned into '_', to the
    /// ensemble's set; for example, "a-b" gives "hvr:outFreqRela_b".
    /// </summary>
    private static StringBuilder GetOutliersFileString(SimpleModel model, HashSet<Tuple<string, HashSet<string>>> ensDefinition)
    {
      var sb = new StringBuilder();
      if (model.percInOutlyerExt1 && !string.IsNullOrWhiteSpace(model.OutlierHeurisicName1) && !string.IsNullOrWhiteSpace(model.OutlierSet1))
      {
        CleanAndOutputOutlierIds(sb, model.OutlierHeurisicName1, model.OutlierSet1);
        ensDefinition.ElementAt(0).Item2.Add("hvr:outFreqRel" + model.OutlierHeurisicName1.Replace("-", "_"));
      }
      if (model.percInOutlyerExt2 && !string.IsNullOrWhiteSpace(model.OutlierHeurisicName2) && !string.IsNullOrWhiteSpace(model.OutlierSet2))
      {
        CleanAndOutputOutlierIds(sb, model.OutlierHeurisicName2, model.OutlierSet2);
        ensDefinition.ElementAt(0).Item2.Add("hvr:outFreqRel" + model.OutlierHeurisicName2.Replace("-", "_"));
      }
      if (model.percInOutlyerExt3 && !string.IsNullOrWhiteSpace(model.OutlierHeurisicName3) && !string.IsNullOrWhiteSpace(model.OutlierSet3))
      {
        CleanAndOutputOutlierIds(sb, model.OutlierHeurisicName3, model.OutlierSet3);
        ensDefinition.ElementAt(0).Item2.Add("hvr:outFreqRel" + model.OutlierHeurisicName3.Replace("-", "_"));
      }

      return sb;
    }

    /// <summary>
    /// Splits the ids on commas, trims them and drops anything that is not an int; int.MinValue is
    /// used as the drop marker, so that value is dropped too. For example, "3, x, 7" writes "Name
    /// (2/0): 3, 7".
    /// </summary>
    private static void CleanAndOutputOutlierIds(StringBuilder sbOutlierFile, string outlierHevrName, string outlierHevrIds)
    {
      int[] ids = new int[] {};

      if (outlierHevrIds != null)
      {
        var strids = outlierHevrIds.Split(',');
        ids = strids.Select(id =>
         {
           int val;
           if (int.TryParse(id.Trim(), out val))
             return val;
           else
             return int.MinValue;
         })
        .Where(id => id > int.MinValue).ToArray();
      }
      string strOutList = ids.Aggregate(new StringBuilder(),
         (sb, id) => sb.Append((sb.Length > 0 ? ", " : "") + id.ToString()))
        .ToString();

      sbOutlierFile.AppendFormat("{0} ({1}/0): {2}", outlierHevrName, ids.Length, strOutList);
      sbOutlierFile.AppendLine();
    }

    public void DoPreprocessing(ProcessingObject procObj)
    {
      Program.RunPreprocess(procObj, true);
    }

    /// <summary>
    /// After the main run, renders each document's HTML. Progress goes from 80 to 100 in proportion
    /// to the documents done; with 4 documents it reads 85, 90, 95 and 100. A console line is
    /// written only when the percentage changes, so at most 20 lines are written.
    /// </summary>
    public void DoProcessing(ProcessingObject procObj, int numCssClasses)
    {
      Program.Run(procObj);

      if (string.IsNullOrWhiteSpace(procObj.documentSource))
        return;

      const int docHtmlSortLength = 35;
      long startTime = DateTime.Now.Ticks;
      // Each append is locked because ServerPushWorker reads and clears sbConsole concurrently.
      lock (procObj.sbConsole) procObj.sbConsole.AppendLine(new string('-', 70));
      lock (procObj.sbConsole) procObj.sbConsole.AppendLine("Working on document html representation");

      lock (procObj.sbConsole) procObj.sbConsole.AppendLine("  Calculating term qualities");
      var termQuality = CalcTermsQualityMeasures(procObj);

      // One row per domain and numCssClasses+1 columns. With 2 domains and 5 steps this gives a
      // 2×6 table, running from "n1s0" to "n2s5".
      string[,] spanBeg = new string[procObj.bows.domains.Length, numCssClasses + 1];
      for (int i = 0; i < procObj.bows.domains.Length; i++)
        for (int j = 0; j <= numCssClasses; j++)
          spanBeg[i, j] = string.Format("<span class=\"n{0}s{1}\">", i + 1, j);
      string spanEnd = "</span>";

      lock (procObj.sbConsole) procObj.sbConsole.AppendLine("  Calculating document quality measure and html representation");
      int docsCount = procObj.bows.docs.Count();
      int processDocs = 0;
      int lastProgressPercent = 0;

      foreach (var docBow in procObj.bows.docs)
      {
        GetDocHtml(docBow, termQuality, docHtmlSortLength, spanBeg, spanEnd);

        //feedback
        procObj.progressPercent = 80 + (int)(20 * ++processDocs / (double)docsCount);
        if (lastProgressPercent != procObj.progressPercent)
        {
          lastProgressPercent = procObj.progressPercent;
          lock (procObj.sbConsole) procObj.sbConsole.AppendFormat("  Processed {0} documents out of all {1} documents in {2}." + Environment.NewLine, processDocs, docsCount, TimeSpan.FromTicks(DateTime.Now.Ticks - startTime));
        }
      }
      lock (procObj.sbConsole) procObj.sbConsole.AppendLine("Done All");
    }

    /// <summary>
    /// Walks the sorted start and end positions of terms that have a quality. At each border it
    /// closes the terms that end there, opens the ones that start there, and takes the highest
    /// quality among the open terms. Runs of text with the same CSS class are merged into one span.
    /// The short HTML keeps about the first shortHtmlLen characters and adds "..." where a piece is
    /// cut. It also records the average quality per character, the sum divided by the log of the
    /// length, and the maximum quality.
    /// </summary>
    private void GetDocHtml(DomainBow dBow, Dictionary<string, double> termQuality, int shortHtmlLen, string[,] spanBeg, string spanEnd)
    {
      var startingTerms = new Dictionary<int, HashSet<ParsedWord>>();
      var endingTerms = new Dictionary<int, HashSet<ParsedWord>>();
      var getCharPos = new HashSet<int>();


      dBow.termsHtml = dBow.terms.Select(t => new ParsedWord() { EndIndex = t.EndIndex, StartIndex = t.StartIndex, Text = t.Text }).ToList();
      foreach (var term in dBow.termsHtml)
      {
        // Terms without a quality are left out, so they are never highlighted.
        if (!termQuality.ContainsKey(term.Text))
          continue;

        if (startingTerms.ContainsKey(term.StartIndex))
          startingTerms[term.StartIndex].Add(term);
        else
          startingTerms[term.StartIndex] = new HashSet<ParsedWord>(new[] { term });

        if (endingTerms.ContainsKey(term.EndIndex))
          endingTerms[term.EndIndex].Add(term);
        else
          endingTerms[term.EndIndex] = new HashSet<ParsedWord>(new[] { term });

        getCharPos.Add(term.StartIndex);
        getCharPos.Add(term.EndIndex);
      }
      // Adding the text length as a border makes sure the last piece of text is always written
      // out.
      getCharPos.Add(dBow.text.Length);

      var sb = new StringBuilder(); //full html
      var sbShort = new StringBuilder(); //short version html
      var openTerms = new HashSet<ParsedWord>();
      double sumQuality = 0;
      double maxQuality = 0;
      int oldCssClass = 0;
      int prev_i = 0;
      int prevBorder = 0;
      double prevQuality = 0;
      foreach (int i in getCharPos.OrderBy(i => i))
      {        
        // Terms that end at i are removed before the terms starting at i are added, so two
        // adjacent terms are never counted open together.
        if (endingTerms.ContainsKey(i))
          foreach (var endingTerm in endingTerms[i])
            openTerms.Remove(endingTerm);
        
        if (startingTerms.ContainsKey(i))
          foreach (var startingTerm in startingTerms[i])
            openTerms.Add(startingTerm);

        var currentQuality = openTerms.Count == 0 ? 0 : openTerms.Max(term => termQuality.ContainsKey(term.Text) ? termQuality[term.Text] : 0);

        //average quality
        int len = i - prev_i;
        // Each piece between two borders is weighted by its character length and its own quality,
        // the one of the terms open from the previous border, so sumQuality/length below is the
        // average quality per character.
        sumQuality += (i - prevBorder) * prevQuality;
        prevBorder = i;
        prevQuality = currentQuality;
        if (maxQuality < currentQuality)
          maxQuality = currentQuality;

        //html
        int newCssClass = (int)Math.Round(currentQuality * (spanBeg.GetLength(1) - 1));
        // The piece runs from the last emitted border, prev_i, not from the last border seen, so
        // skipped borders add to the pending text.
        var html = dBow.text.Substring(prev_i, len);
        // A piece that ends before the limit is taken whole; one that straddles it is cut, and
        // "..." is added. For example, with a limit of 35, a piece from 30 to 50 keeps 5
        // characters. Pieces after the limit are dropped from the short HTML.
        var htmlShort = i < shortHtmlLen ? html : (prev_i < shortHtmlLen ? html.Substring(0, shortHtmlLen - prev_i) + "..." : null);

        // The span is not closed while the class stays the same, or while the pending text is only
        // whitespace; whitespace then takes the next class. At the end of the text the span is
        // always written.
        if (i != dBow.text.Length && (oldCssClass == newCssClass || string.IsNullOrWhiteSpace(html)))
        {
          oldCssClass = newCssClass;
          continue; //continue forming span starting from oldIndex
        }

        // oldCssClass is the class of the text between the previous border and i, which is the
        // text being written out here.
        sb.Append(spanBeg[dBow.domain, oldCssClass]);
        sb.Append(Server.HtmlEncode(html));
        sb.Append(spanEnd);

        if (htmlShort != null)
        {
          sbShort.Append(spanBeg[dBow.domain, oldCssClass]);
          sbShort.Append(Server.HtmlEncode(htmlShort));
          sbShort.Append(spanEnd);
        }
        oldCssClass = newCssClass;
        prev_i = i;
      }
      dBow.html = sb.ToString();
      dBow.htmlShort = sbShort.ToString();

      //quality %
      dBow.quality = new double[] {
        sumQuality / dBow.text.Length,
        sumQuality / Math.Log(dBow.text.Length),
        maxQuality
      };
    }
    /// <summary>
    /// Uses the last heuristic's scores and min-max scales them to [0,1]; for example, scores 2, 4
    /// and 6 give 0, 0.5 and 1. When all scores are equal, max is moved to min+1, so every term
    /// gets 0. Last and Min throw if there is no heuristic or no score. Underscores are turned into
    /// spaces to match the document term text, and two terms that become the same key make Add
    /// throw. The dictionary is attached to procObj before it is filled.
    /// </summary>
    protected Dictionary<string, double> CalcTermsQualityMeasures(ProcessingObject procObj)
    {
      var termQuality = new Dictionary<string, double>();
      procObj.termQuality = termQuality;
      var hevr = procObj.hevristics.Last();
      double min = hevr.scores.Min(s => s.value), max = hevr.scores.Max(s => s.value);
      if (min == max) max = min + 1;
      foreach (var score in hevr.scores)
        termQuality.Add(hevr.terms[score.orgPos].Replace('_', ' '), (score.value - min) / (max - min));

      return termQuality;
    }
    #endregion
  }
}
