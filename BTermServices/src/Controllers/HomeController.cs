/*
 * Sets up a discovery run and then serves its results as views, partial views and file downloads.
 * A run can start from a blank form, from one of two preset example datasets bundled under
 * ~/Content/Data, or from the model last used in the session. Processing stores the submitted
 * model and calls ProcessModel, which builds the ProcessingObject in sessData.ProcObj and starts
 * the work in the background. Each result and download action first checks sessData.ProcObj and
 * shows a session-timeout view while it is null, so Processing has to run before any of them.
 * Document-list filters and display settings are also kept in sessData between requests.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using BTermDiscovery;
using BTermServices;
using BTermServices.Models;
using System.IO;

namespace BTermServices.Controllers
{
  [HandleError]
  public partial class HomeController : AsyncController
  {
    /// <summary>
    /// Taken from SessionData.Instance when the controller is created. Every action reads and
    /// writes shared state through it: ModelUsed, ProcObj, Filters and DisplaySettings.
    /// </summary>
    SessionData sessData = SessionData.Instance;

    //
    // GET: /Home/
    public HomeController()
    {
    }

    public ActionResult ClearSession()
    {
      // Only the ASP.NET session collection is cleared here; sessData's fields are not reset by
      // this action itself.
      Session.Clear();
      return RedirectToAction("Start");
    }

    public ActionResult Start(SimpleModel model)
    {
      // Shows the last used model when the session already has one, otherwise the bound or a fresh
      // model.
      model = GetLastOrNewModel(model);

      return View("Start", model);
    }

    public ActionResult StartEmpty(SimpleModel model)
    {
      // The bound model is discarded. Because NoMin1EveryDomainForPreproc is false, ProcessModel
      // also turns on the every-domain rule for preprocessing.
      model = new SimpleModel();
      model.StartPoint = SimpleModel.StartingPoint.Empty;
      model.MinFrequency = 2;
      model.NGram = 1;
      model.ApperMin1EveryDomain = true;
      model.NoMin1EveryDomainForPreproc = false;

      // With no B-terms and no local file, ProcessModel can get documents only from an upload or
      // from the online queries.
      model.Bterms = null;
      model.LocalFile = null;

      return View("Start", model);
    }

    public ActionResult StartMigMag(SimpleModel model, ProcessingObject procs)
    {
      // Preset: trigrams, and no every-domain requirement. Terms missing from a domain are
      // penalized instead, and preprocessing skips the rule as well.
      model = new SimpleModel();
      model.StartPoint = SimpleModel.StartingPoint.MigMag;
      model.MinFrequency = 2;
      model.NGram = 3;
      model.ApperMin1EveryDomain = false;
      model.NoMin1EveryDomainForPreproc = true;
      model.PenalizeNotAppearMin1EveryDomain = true;

      // ReadAllText throws if the bundled B-term file is missing. LocalFile lies under
      // ~/Content/Data, so IsInsideDataFolder in ProcessModel accepts it.
      model.Bterms = System.IO.File.ReadAllText(Server.MapPath("~/Content/Data/MigMag/BTerms.txt"));
      model.LocalFile = Server.MapPath("~/Content/Data/MigMag/Documents.txt");
      // The outlier file is optional. When it is absent, null content is handed to the parser.
      FillOutliersFromFile(model, Server.MapPath("~/Content/Data/MigMag/Outliers.txt"), procs);
      // ProcessModel copies the keywords into ProcessingObject.domainsWords, in this order.
      model.Domain1Keyword = "migraine";
      model.Domain2Keyword = "magnesium";
      return View("Start", model);
    }

    public ActionResult StartAutCal(SimpleModel model, ProcessingObject procs)
    {
      // Same settings as the MigMag preset, but read from the AutCal data folder and with other
      // domain keywords.
      model = new SimpleModel();
      model.StartPoint = SimpleModel.StartingPoint.AutCal;
      model.MinFrequency = 2;
      model.NGram = 3;
      model.ApperMin1EveryDomain = false;
      model.NoMin1EveryDomainForPreproc = true;
      model.PenalizeNotAppearMin1EveryDomain = true;

      model.Bterms = System.IO.File.ReadAllText(Server.MapPath("~/Content/Data/AutCal/BTerms.txt"));
      model.LocalFile = Server.MapPath("~/Content/Data/AutCal/Documents.txt");
      FillOutliersFromFile(model, Server.MapPath("~/Content/Data/AutCal/Outliers.txt"), procs);
      model.Domain1Keyword = "autism";
      model.Domain2Keyword = "calcineurin";
      return View("Start", model);
    }

    public ActionResult StartLast(SimpleModel model)
    {
      model = GetLastOrNewModel(model);
      return View("Start", model);
    }

    /// <summary>
    /// Returns the model stored in sessData only when the session is not new and a model was
    /// stored. That same stored instance gets StartPoint Last, so the change is made to the
    /// session's copy too. Otherwise it returns the bound model, or a new one if binding gave null.
    /// </summary>
    private SimpleModel GetLastOrNewModel(SimpleModel model)
    {
      // if not new session get obj from session or else crete new model
      if (!Session.IsNewSession && sessData.ModelUsed != null)
      {
        model = sessData.ModelUsed;
        model.StartPoint = SimpleModel.StartingPoint.Last;
      }
      else
      {
        model = model == null ? new SimpleModel() : model;
      }
      return model;
    }

    /// <summary>
    /// Parses the outlier text and keeps the result of FilterOutliers with a 0.5 threshold. The
    /// first three entries, in the order the returned collection yields them, are copied into the
    /// model's three outlier slots; any later entries are ignored. Each slot gets the entry's key
    /// as its name and the keys of its inner collection joined with ", ". For example, inner keys
    /// 12, 40 and 7 give "12, 40, 7".
    /// </summary>
    private static void FillOutliersFromFile(SimpleModel model, string filenameOutlier, ProcessingObject procs)
    {
      string content = System.IO.File.Exists(filenameOutlier) ? System.IO.File.ReadAllText(filenameOutlier) : null;
      //filter outlier extensions (more than X% outliers are extensions)
      var outliers = Program.FilterOutliers(Program.ParseOutliers(content, procs), 0.5);

      //ext1
      if (outliers.Count > 0)
      {
        model.percInOutlyerExt1 = true;
        model.OutlierHeurisicName1 = outliers.ElementAt(0).Key;
        // A separator is added only once the builder is non-empty, so the list has no leading
        // comma. CleanAndOutputOutlierIds later splits this string on commas again.
        model.OutlierSet1 = outliers.ElementAt(0).Value.Aggregate(new StringBuilder(), (sb, kvp) => sb.AppendFormat(sb.Length == 0 ? "{0}" : ", {0}", kvp.Key)).ToString();
      }
      //ext2
      if (outliers.Count > 1)
      {
        model.percInOutlyerExt2 = true;
        model.OutlierHeurisicName2 = outliers.ElementAt(1).Key;
        model.OutlierSet2 = outliers.ElementAt(1).Value.Aggregate(new StringBuilder(), (sb, kvp) => sb.AppendFormat(sb.Length == 0 ? "{0}" : ", {0}", kvp.Key)).ToString();
      }
      //ext3
      if (outliers.Count > 2)
      {
        model.percInOutlyerExt3 = true;
        model.OutlierHeurisicName3 = outliers.ElementAt(2).Key;
        model.OutlierSet3 = outliers.ElementAt(2).Value.Aggregate(new StringBuilder(), (sb, kvp) => sb.AppendFormat(sb.Length == 0 ? "{0}" : ", {0}", kvp.Key)).ToString();
      }

    }

    /// <summary>
    /// The model is stored before validation, so StartLast can show it again even when it was
    /// invalid.
    /// </summary>
    public ActionResult Processing(SimpleModel model)
    {
      sessData.ModelUsed = model;

      if (ModelState.IsValid)
      {
        // processAll is true only when the SubmitStartAll button was posted. ProcessModel returns
        // once the background task is started, and the Processing view then follows progress
        // through ServerPush.
        ProcessModel(model, model.SubmitStartAll != null);
        return View("Processing", model);
      }
      else
      {
        return View("Index", model);
      }
    }

    #region Analysis

    public ActionResult Finished()
    {
      if (sessData.ProcObj == null)
        return View("SessionTimeOut");
      return View();
    }

    public ActionResult ProcessLog()
    {
      if (sessData.ProcObj == null)
        return View("SessionTimeOut");
      // sbConsoleShadow holds only the text that ServerPushWorker has already moved out of
      // sbConsole. Text still waiting in sbConsole is not shown here.
      return View("ProcessLog", sessData.ProcObj.sbConsoleShadow);
    }

    public ActionResult Analysis(int position = 0, string termQuery = "")
    {
      if (sessData.ProcObj == null)
        return View("SessionTimeOut");
      else
        return View(new AnalisysModel() { ProcObj = sessData.ProcObj, Position = position, TermQuery = termQuery });
    }

    public ActionResult TermAnalysis(string term)
    {
      if (sessData.ProcObj == null)
        return View("SessionTimeOut");
      return View(new TermAnalisysModel() { Term = term, ProcObj = sessData.ProcObj });
    }

    public ActionResult DocumentsAnalysis()
    {
      if (sessData.ProcObj == null)
        return View("SessionTimeOut");
      // Reuses the filter that DocumentList stored under the list id "docList", if there is one.
      var model = new DocumentAnalisysModel(sessData.ProcObj) { Filter = sessData.Filters.ContainsKey("docList") ? sessData.Filters["docList"] : new DocumentFilterModel(sessData.ProcObj), ProcObj = sessData.ProcObj };
      return View(model);
    }

    public PartialViewResult DocumentDetail(int docId = -1, string markedTerm = null, int connectedDocId = -1)
    {
      if (sessData.ProcObj == null)
        return PartialView("SessionTimeOutPartitial");
      var model = new DocumentDetailModel() { DocId = docId, MarkedTerm = markedTerm, ConnectedDocId = connectedDocId, ProcObj = sessData.ProcObj };
      return PartialView(model);
    }

    public ActionResult DocumentCharts(int docId)
    {
      if (sessData.ProcObj == null)
        return View("SessionTimeOut");
      return View(new DocumentDetailModel() { DocId = docId, ProcObj = sessData.ProcObj });
    }

    public PartialViewResult DocumentChart(int docId, string chartId, string targetId)
    {
      if (sessData.ProcObj == null)
        return PartialView("SessionTimeOutPartitial");
      return PartialView(new DocumentChartModel() { DocId = docId, ChartId = chartId, TargetId = targetId, ProcObj = sessData.ProcObj });

    }

    public PartialViewResult DocumentList(DocumentFilterModel filter)
    {
      if (sessData.ProcObj == null)
        return PartialView("SessionTimeOutPartitial");
      // Filters are stored per list id so that DocumentNavig can page with the same filter later.
      // A filter without a TargetListId is used once and not stored.
      if (filter.TargetListId != null)
        sessData.Filters[filter.TargetListId] = filter;
      // A filter bound from the request has no ProcObj, so the current one is attached.
      if (filter.ProcObj == null)
        filter.ProcObj = sessData.ProcObj;
      return PartialView("DocumentList", new DocumentListModel(sessData.ProcObj) { Filter = filter });
    }

    public PartialViewResult DocumentNavig(int start, string listId)
    {
      if (sessData.ProcObj == null)
        return PartialView("SessionTimeOutPartitial");
      // A stored filter is changed in place, so its new StartPos persists for later requests on
      // that list. For an unknown id a fresh filter is used, and it is not added to Filters.
      var filter = sessData.Filters.ContainsKey(listId) ? sessData.Filters[listId] : new DocumentFilterModel(sessData.ProcObj);
      filter.StartPos = start;
      filter.TargetListId = listId;
      return PartialView("DocumentList", new DocumentListModel(sessData.ProcObj) { Filter = filter });
    }

    public ActionResult BTermDefine()
    {
      if (sessData.ProcObj == null)
        return View("SessionTimeOut");

      // Underscores in the B-terms are replaced by spaces before the frequency lookup. A null list
      // gives an empty array and so no frequencies.
      var parsedBterms = sessData.ProcObj.BTerms == null
              ? new string[] { }
              : sessData.ProcObj.BTerms.Select(bt => bt.Replace("_", " ")).ToArray();

      // The frequencies are passed to the view in the order the returned collection yields its
      // Values.
      var frequencies = Program.GetBtermFrequencies(sessData.ProcObj, parsedBterms);
      return View("BTermDefine", new BTermDefineModel()
      {
        BTerms = sessData.ProcObj.bTerms,
        parsedBTerms = parsedBterms,
        bTermsFrequencies = frequencies.Values.ToArray()
      });
    }

    public ActionResult BTermDefined(BTermDefineModel m)
    {
      if (sessData.ProcObj == null)
        return View("SessionTimeOut");

      // Calls BTermDefine directly after the change, so the page shows frequencies for the new
      // B-terms.
      Program.ChangeBterms(this.sessData.ProcObj, m.BTerms);

      return BTermDefine();
    }

    #endregion

    #region Downloads

    public ActionResult DownloadDocFile()
    {
      if (sessData.ProcObj == null)
        return View("SessionTimeOut");
      // Sends the full document text of the current run as UTF-8.
      FileResult fr = new FileContentResult(System.Text.Encoding.UTF8.GetBytes(sessData.ProcObj.documentSource), "text/plain");
      fr.FileDownloadName = "documents.txt";
      return fr;
    }

    public ActionResult DownloadLndocFile()
    {
      if (sessData.ProcObj == null)
        return View("SessionTimeOut");
      string content = Program.ToStringLndoc(sessData.ProcObj);

      FileResult fr = new FileContentResult(System.Text.Encoding.UTF8.GetBytes(content), "text/plain");
      fr.FileDownloadName = "documents.lndoc";
      return fr;
    }

    public ActionResult DownloadBowFile()
    {
      if (sessData.ProcObj == null)
        return View("SessionTimeOut");
      string content = Program.ToStringBowSpace(sessData.ProcObj);

      FileResult fr = new FileContentResult(System.Text.Encoding.UTF8.GetBytes(content), "text/plain");
      fr.FileDownloadName = "documents.bow.txt";
      return fr;
    }

    public ActionResult DownloadOutlierFile()
    {
      if (sessData.ProcObj == null)
        return View("SessionTimeOut");
      string content = Program.ToStringOutliers(sessData.ProcObj);

      // A stream result: Mono's response stream throws on the empty write of an empty FileContentResult.
      FileResult fr = new FileStreamResult(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(content)), "text/plain");
      fr.FileDownloadName = "Outliers.txt";
      return fr;
    }

    public ActionResult DownloadAttributeFile()
    {
      if (sessData.ProcObj == null)
        return View("SessionTimeOut");
      // A Guid gives each request its own temp file name, so simultaneous downloads do not
      // overwrite each other.
      string filename = Path.Combine(Server.MapPath("~/App_Data/Temp"), Guid.NewGuid().ToString());
      Program.ToStringBowSpaceAttributed(sessData.ProcObj, sessData.ProcObj.BTerms, false, false, filename, false);

      // The stream is handed to the result to send; the temp file is deleted when it is closed.
      return File(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose), "text/plain", "documents.tab");
    }
    public ActionResult DownloadAttributeBinaryFile()
    {
      if (sessData.ProcObj == null)
        return View("SessionTimeOut");
      string filename = Path.Combine(Server.MapPath("~/App_Data/Temp"), Guid.NewGuid().ToString());
      // Same as DownloadAttributeFile, except that the third argument is true.
      Program.ToStringBowSpaceAttributed(sessData.ProcObj, sessData.ProcObj.BTerms, true, false, filename, false);

      return File(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose), "text/plain", "documents.tab");
    }
    public ActionResult DownloadAttributeBtermFile()
    {
      if (sessData.ProcObj == null)
        return View("SessionTimeOut");
      string filename = Path.Combine(Server.MapPath("~/App_Data/Temp"), Guid.NewGuid().ToString());
      // Same as DownloadAttributeBinaryFile, except that the last argument is true.
      Program.ToStringBowSpaceAttributed(sessData.ProcObj, sessData.ProcObj.BTerms, true, false, filename, true);

      return File(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose), "text/plain", "documents.tab");
    }

    public ActionResult DownloadHvrStatFile()
    {
      if (sessData.ProcObj == null)
        return View("SessionTimeOut");
      string content = Program.ToStringHevrStatistics(sessData.ProcObj);

      FileResult fr = new FileContentResult(System.Text.Encoding.UTF8.GetBytes(content), "text/plain");
      fr.FileDownloadName = "HevrisitcsStatistics.txt";
      return fr;
    }
    public ActionResult DownloadHvrScorFile()
    {
      if (sessData.ProcObj == null)
        return View("SessionTimeOut");
      string content = Program.ToStringHevrScores(sessData.ProcObj);

      FileResult fr = new FileContentResult(System.Text.Encoding.UTF8.GetBytes(content), "text/plain");
      fr.FileDownloadName = "HevrisitcsScores.txt";
      return fr;
    }
    public ActionResult DownloadHvrVoteFile()
    {
      if (sessData.ProcObj == null)
        return View("SessionTimeOut");
      string content = Program.ToStringEnsembleVotes(sessData.ProcObj);

      FileResult fr = new FileContentResult(System.Text.Encoding.UTF8.GetBytes(content), "text/plain");
      fr.FileDownloadName = "HevrisitcsVotes.txt";
      return fr;
    }

    public ActionResult DownloadOutliers()
    {
      if (sessData.ProcObj == null)
        return View("SessionTimeOut");
      string content = Program.ToStringOutlierSets(sessData.ProcObj);

      FileResult fr = new FileContentResult(System.Text.Encoding.UTF8.GetBytes(content), "text/plain");
      fr.FileDownloadName = "OutliersUsed.txt";
      return fr;
    }

    #endregion

    #region Setting

    public ActionResult DisplaySettings()
    {
      return View(sessData.DisplaySettings);
    }

    public ActionResult DisplaySettingsSubmit(DisplaySettings model)
    {
      // A Submit value starting with "Reset" restores the defaults; otherwise the posted settings
      // replace the stored ones. ColorSteps is read when a run is started, so a change here
      // affects later runs only.
      if (model.Submit != null && model.Submit.StartsWith("Reset"))
        sessData.DisplaySettings = new DisplaySettings();
      else
        sessData.DisplaySettings = model;

      return View("DisplaySettings", sessData.DisplaySettings);
    }
    
    #endregion
  }
}
