/*
 * Relays progress, messages and function calls from a shared processing object to browser clients
 * that poll for them. A background task started in the constructor checks every 100 ms, for at
 * most 30 seconds per round, for changed process data or queued messages and functions. When
 * something changed, MsgAll turns it into consecutively numbered post objects, and the same batch
 * goes into every registered client's queue. Each round also drops clients that have been idle for
 * over 70 seconds. Clients empty their queues through DequeueNewMessages, or get a timeout object
 * from GetEmptyMessage. Locking pushClients keeps distribution, sweeping and registration from
 * interleaving.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BTermServices.Controllers
{
    public class ServerPushServer
    {
        /// <summary>
        /// Its names become the error codes sent to the client through ServerPostError.
        /// </summary>
        public enum ServerPostErrorType { clientNotRegistered, manyPostsPerClient }

        /// <summary>
        /// Polling interval of the background loop, so about 300 checks fit in one 30-second round.
        /// </summary>
        const int serverPushMinWaitMiliSec = 100;

        /// <summary>
        /// id places a post in the server-wide sequence, and cmd tells the client which kind of
        /// post it is.
        /// </summary>
        public class ServerPostObject { public int id; public string cmd; }
        
        /// <summary>
        /// Sent when a poll finds nothing new; it carries the client's last id and does not move
        /// the counter in DequeueNewMessages.
        /// </summary>
        public class ServerPostEmpty : ServerPostObject
        { public ServerPostEmpty(int id) { this.id = id; cmd = "pushTimeout"; } }

        public class ServerPostMessage : ServerPostObject 
        { 
            public string type, msg, title;
            public ServerPostMessage(int id, Message msg) : this(id, msg.type, msg.msg, msg.title) { }
            public ServerPostMessage(int id, MessageType type, string msg, string title)
            {
                this.id = id;
                cmd = "msg";
                this.type = GetMsgTypeString(type);
                this.msg = msg;
                this.title = title;
            }

            /// <summary>
            /// Maps to three-letter codes, and any type not listed falls back to "inf".
            /// </summary>
            static string GetMsgTypeString(MessageType type)
            {
                switch (type)
                {
                    case MessageType.Info: return "inf";
                    case MessageType.Warning: return "wrn";
                    case MessageType.Error: return "err";
                    case MessageType.Log: return "log";
                    default: return "inf";
                }
            }
        }

        public class ServerPostFunction : ServerPostObject 
        {
            public string func;
            public object args;
            public ServerPostFunction(int id, Function func) : this(id, func.func, func.args) { }
            public ServerPostFunction(int id, string funct, object args) 
            { 
                this.id = id;
                cmd = "func";
                func = funct;
                this.args = args;
            }
        }

        public class ServerPostError : ServerPostObject 
        {
            public string errorCode;
            public ServerPostError(int id, ServerPostErrorType type)
            {
                this.id = id;
                cmd = "error";
                // The enum name, such as "manyPostsPerClient", is the code sent.
                errorCode = type.ToString();
            }
        }

        public class ServerPushClient
        {
            /// <summary>
            /// Each client has its own queue holding every distributed batch, so one client
            /// draining its queue does not take posts from another.
            /// </summary>
            ConcurrentQueue<ServerPostObject> pushQueue = new ConcurrentQueue<ServerPostObject>();
            /// <summary>
            /// Id of the last post handed out. It starts at the server counter when the client
            /// registers, so it follows the numbering of later batches.
            /// </summary>
            int lastSendId;
            string clientId;
            DateTime lastRequest;

            public string Id { get { return clientId; } }
            public int LastSendId { get { return lastSendId; } }
            public int PushQueueLength { get { return pushQueue.Count; } }
            /// <summary>
            /// Read by the sweep in ConstantlyCheckMessages, which removes the client once this
            /// exceeds 70.
            /// </summary>
            public double SecondsFromLastRequest { get { return (DateTime.Now - lastRequest).TotalSeconds; } }

            public ServerPushClient(ConcurrentDictionary<string, ServerPushClient> pushClients, int lastGeneratedId)
            {
                clientId = null;
                do
                {
                    // Draws 0 to 65535 and writes it as four hex digits, so 255 becomes "00FF". If
                    // that id is already taken, TryAdd fails and the loop draws again, so the
                    // client is in the dictionary once the constructor returns.
                    clientId = new Random().Next((int)Math.Pow(16, 4)).ToString("X").PadLeft(4, '0');
                    if (!pushClients.TryAdd(clientId, this)) clientId = null;
                }
                while (clientId == null);
                lastSendId = lastGeneratedId;
                lastRequest = DateTime.Now;
            }    

            public ServerPostObject[] GetEmptyMessage()
            {
                // An empty reply still counts as activity, so a client that only gets timeouts
                // stays registered.
                lastRequest = DateTime.Now;
                return new ServerPostObject[] { new ServerPostEmpty(lastSendId) };
            }

            public void EnqueueNewMessages(ServerPostObject[] pushObjs) { foreach (var pushObj in pushObjs) pushQueue.Enqueue(pushObj); }

            public ServerPostObject[] DequeueNewMessages()
            {
                lastRequest = DateTime.Now;
                List<ServerPostObject> res = new List<ServerPostObject>();
                ServerPostObject pobj;
                while (pushQueue.TryDequeue(out pobj))
                {
                    // Timeout posts carry no new id, so only numbered posts advance lastSendId.
                    if (pobj.cmd != "pushTimeout") lastSendId++;
                    res.Add(pobj);
                }
                return res.ToArray();
            }
        }

        int lastGeneratedId;
        ConcurrentDictionary<string, ServerPushClient> pushClients;
        ProcessingObjectTC procObj;

        public ServerPushServer(ProcessingObjectTC procObj)
        {
            lastGeneratedId = 0;
            pushClients = new ConcurrentDictionary<string, ServerPushClient>();
            this.procObj = procObj;
            // The loop has no exit, so this task keeps running for as long as the process does.
            Task.Factory.StartNew(() => { ConstantlyCheckMessages(); });
        }

        void ConstantlyCheckMessages()
        {
            while (true)
            {
                bool msgQueueChanged = false;
                DateTime startWaitTime = DateTime.Now;
                // Leaves early on the first change. Otherwise it falls through to the sweep after
                // 30 seconds, so idle clients are checked at least that often.
                while (!msgQueueChanged && (DateTime.Now - startWaitTime).TotalSeconds < 30)
                {
                    Thread.Sleep(serverPushMinWaitMiliSec);
                    msgQueueChanged = MsgAllTestOnly(procObj);
                }
                if (msgQueueChanged) DistributeMsgToClients();

                //remove inactive clients
                lock (pushClients)
                {
                    // The keys are collected into a list before any removal. Each removal notice
                    // goes into the messages queue and reaches the remaining clients on a later
                    // poll.
                    List<string> toRemove = pushClients.Where(cln => cln.Value.SecondsFromLastRequest > 70).Select(cln => cln.Key).ToList();
                    foreach (string key in toRemove)
                    {
                        ServerPushClient rClient;
                        if (pushClients.TryRemove(key, out rClient)) procObj.messages.Enqueue(new Message() {
                            msg = string.Format("An unresponsive client with id '{0}' was just removed from this session client list. Most probable reason for this is you closing the browser which was displaying this site or navigating away from it. Now there are a total of {1} client(s) connected to this session.", key, pushClients.Count),
                            title = "ServerPush Info", type = MessageType.Info });
                    }
                }
            }
        }

        void DistributeMsgToClients()
        {
            lock (pushClients)
            {
                // Ids continue from lastGeneratedId: with the counter at 5, two progress posts and
                // one message get ids 6, 7 and 8, and the counter becomes 8.
                var msgs = MsgAll(lastGeneratedId, procObj);
                if (msgs.Length > 0)
                {
                    foreach (var cln in pushClients) cln.Value.EnqueueNewMessages(msgs);
                    lastGeneratedId += msgs.Length;
                }
            }
        }

        public ServerPushClient RegisterClient()
        {
            // Count plus one, because the new client is not yet in the dictionary.
            procObj.messages.Enqueue(new Message() {
                msg = string.Format("A new client just joined this session. Most probable reason for this is you opening a new browser window and navigating to this site. Now there are a total of {0} client(s) connected to this session.", pushClients.Count + 1),
                title = "New Client", type = MessageType.Info });
            // This runs before the client exists, so the notice reaches only the clients already
            // registered, and the new client's numbering starts after it.
            DistributeMsgToClients();
            // Built under the lock so that the counter it copies cannot change while a batch is
            // being distributed.
            lock(pushClients) return new ServerPushClient(pushClients, lastGeneratedId);
        }

        public ServerPushClient GetClient(string clientId)
        {
            ServerPushClient client;
            // Unknown ids return null, which the caller has to check.
            if (pushClients.TryGetValue(clientId, out client)) return client;
            else return null;
        }

        /// <summary>
        /// Id -1 lies outside the positive post sequence.
        /// </summary>
        public object[] GetErrorReply(ServerPostErrorType type) { return new ServerPostObject[] { new ServerPostError(-1, type) }; }

        public static ServerPostObject[] MsgAll(int lastId, ProcessingObjectTC procObj)
        {
            var msgs = new List<ServerPostObject>();
            // Each source starts where the previous one ended, which gives one unbroken run of
            // ids.
            msgs.AddRange(MsgProgressList(lastId + msgs.Count, procObj.processes));
            msgs.AddRange(MsgMessageQueue(lastId + msgs.Count, procObj.messages));
            msgs.AddRange(MsgMessageQueue(lastId + msgs.Count, procObj.functions));
            return msgs.ToArray();
        }

        public static bool MsgAllTestOnly(ProcessingObjectTC procObj)
        {
            // The list is locked, because workers add and remove processes while this loop runs.
            bool changed;
            lock (procObj.processes)
                changed = procObj.processes.Any(proc => proc.MessageDataChanged);
            // The queues are only counted here; they are dequeued in MsgAll.
            if (changed) return true;
            else if (procObj.messages.Count() > 0) return true;
            else if (procObj.functions.Count() > 0) return true;
            else return false;
        }

        public static ServerPostFunction[] MsgProgressList(int lastId, List<Process> procs)
        {
            var msgs = new List<ServerPostFunction>();
            object args;
            lock (procs)
            {
                foreach (var proc in procs)
                {
                    args = proc.GetProgressMessage();
                    // Only processes that return progress data take an id.
                    if (args != null) msgs.Add(new ServerPostFunction(++lastId, "progBar.setArgs", args));
                }
            }
            return msgs.ToArray();
        }

        public static ServerPostMessage[] MsgMessageQueue(int lastId, ConcurrentQueue<Message> msgs)
        {
            var postMsgs = new List<ServerPostMessage>();
            Message msg;
            while (msgs.TryDequeue(out msg)) postMsgs.Add(new ServerPostMessage(++lastId, msg));
            return postMsgs.ToArray();
        }

        public static ServerPostFunction[] MsgMessageQueue(int lastId, ConcurrentQueue<Function> funcs)
        {
            var postFuns = new List<ServerPostFunction>();
            Function func;
            while (funcs.TryDequeue(out func)) postFuns.Add(new ServerPostFunction(++lastId, func));
            return postFuns.ToArray();
        }
    }
}
