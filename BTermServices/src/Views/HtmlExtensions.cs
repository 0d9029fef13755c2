using System; 
using System.Linq; 
using System.Text; 
using System.Web; 
using System.Web.Mvc; 
using System.Web.Mvc.Html; 
namespace BTermServices.Views { 
 public static class HtmlHelperExtensions 
 { 
 /// <summary>
 /// relativePath must not be null. '\' and '/' become '#' so the path fits one route value:
 /// "a/b\c.txt" gives "a#b#c.txt". A click also records a Download event.
 /// </summary>
 public static MvcHtmlString ActionLinkDownload(this HtmlHelper html, string relativePath, string linkText="(get)", string id = null) 
 { 
 string cn = "Download"; 
 string an = "File"; 
 string catpar = relativePath.Replace('\\', '#').Replace('/', '#'); 
 var routeValues = new { controller = cn, action = an, rpath = catpar }; 
 var htmlAttributes = new 
 { 
 @class = "download", 
 onClick = EventTrackJS(html, TrackedEvent.Download, relativePath).ToString(), //calls TrackEvent() function in site.js 
 id = id 
 };
 
 return html.ActionLink(linkText, an, routeValues, htmlAttributes); 
 } 

 /// <summary>
 /// Renders a link with the given url as href and records an External event on click.
 /// </summary>
 public static MvcHtmlString ActionLinkExternal(this HtmlHelper html, string url, string linkText = "(follow)") 
 { 
 string an = ""; 
 object routeValues = ""; 
 var htmlAttributes = new 
 { 
 @class = "external", 
 onClick = EventTrackJS(html, TrackedEvent.External, url).ToString(), //calls TrackEvent() function in site.js 
 href = url
 }; 

 return html.ActionLink(linkText, an, routeValues, htmlAttributes); 
 } 

 /// <summary>
 /// Builds script such as "javascript: TrackEvent('Download','a/b','');". When javascriptExpresions
 /// is true, eventId and label go in unquoted and unencoded, as script expressions.
 /// </summary>
 public static MvcHtmlString EventTrackJS(this HtmlHelper html, TrackedEvent trackedEvent, string eventId, string label = "", bool javascriptExpresions = false) 
 { 
 // if javascriptExpresions==true then all parameters yield string whereby that javascript expression exists, without quotes which would make it a C# string 
 // else all parameters are C# strings as wanted in javascript and rendered accordingly 

 string q = javascriptExpresions ? "" : "'"; 
 if (!javascriptExpresions) 
 { 
 // Encoding escapes quotes, so each value stays inside its single-quoted literal.
 eventId = HttpUtility.JavaScriptStringEncode(eventId); 
 label = HttpUtility.JavaScriptStringEncode(label); 
 } 
 string appmsg = String.Format("javascript: TrackEvent('{1}',{0}{2}{0},{0}{3}{0});", q, trackedEvent.ToString(), eventId, label); 
 return MvcHtmlString.Create(appmsg); 
 } 

 /// <summary>
 /// No encoding: the string is written to the page exactly as given.
 /// </summary>
 public static MvcHtmlString Raw(this String html) 
 { 
 return MvcHtmlString.Create(html); 
 } 

 public enum TrackedEvent { Download, Search, External, Lemmatize }; 
 } 
}
