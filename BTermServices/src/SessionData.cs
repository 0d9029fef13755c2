using System;
using System.Collections.Generic;
using System.Web;
using BTermDiscovery;
using BTermServices.Models;

namespace BTermServices
{
    /// <summary>
    /// The state of one user's session: the last model, the processing object and the display settings.
    /// </summary>
    public class SessionData
    {
        public static SessionData Instance
        {
            get { return SessionItem<SessionData>("SessionData"); }
        }

        /// <summary>
        /// The session's object under the given key, made on first use; without a session (no HTTP context) a new one.
        /// </summary>
        internal static T SessionItem<T>(string key) where T : class, new()
        {
            var session = HttpContext.Current == null ? null : HttpContext.Current.Session;
            if (session == null)
                return new T();
            lock (session.SyncRoot)
            {
                var item = session[key] as T;
                if (item == null)
                    session[key] = item = new T();
                return item;
            }
        }

        public DateTime Start { get; set; }
        public ProcessingObject ProcObj { get; set; }
        public SimpleModel ModelUsed { get; set; }
        public Dictionary<string, DocumentFilterModel> Filters { get; set; } = new Dictionary<string, DocumentFilterModel>();
        public DisplaySettings DisplaySettings { get; set; } = new DisplaySettings();
        public int LastSendProgress { get; set; }
    }

    /// <summary>
    /// The topic-circle state of one user's session.
    /// </summary>
    public class SessionDataTC
    {
        public static SessionDataTC Instance
        {
            get { return SessionData.SessionItem<SessionDataTC>("SessionDataTC"); }
        }

        public ProcessingObjectTC ProcObjTC { get; set; } = new ProcessingObjectTC();
    }
}
