/*
 * Holds shared processing state: a list of processes, thread-safe queues of messages and
 * functions, a server-push component and a cluster manager, all created in the constructor.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;
using BTermServices.Controllers;

namespace BTermServices
{
    public class ProcessingObjectTC
    {
        public List<Process> processes;

        /// <summary>
        /// ConcurrentQueue allows several threads to enqueue and dequeue without extra locking,
        /// while the processes list is a plain List with no such guarantee.
        /// </summary>
        public ConcurrentQueue<Message> messages;
        public ConcurrentQueue<Function> functions;

        public ServerPushServer serverPush;
        public ClusterManager clusterManager;

        public ProcessingObjectTC()
        {
            this.processes = new List<Process>();
            this.messages = new ConcurrentQueue<Message>();
            this.functions = new ConcurrentQueue<Function>();
            // The push server receives this instance; the list and queues are created first, so
            // they already exist when it is constructed.
            this.serverPush = new ServerPushServer(this);
            this.clusterManager = new ClusterManager(null, null, null);
        }
    }
}
