namespace BTermServices.Controllers
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Web;
    using System.Web.Mvc;

    using static ServerPushServer;

    /// <summary>
    /// Controller for the server push of the topic-circle page.
    /// </summary>
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class ServerPushController : AsyncController
    {
        /// <summary>
        /// Maksimalno trajanje jednog servera zahteva, nakon što istekne ovo vreme, 
        /// server šalje praznu poruku.
        /// </summary>
        private const int serverPushTimeoutSec=60;

        /// <summary>
        /// Minimalno trajanje sleep pauze između praćenja prispeća novih poruka na queueu koji je zadužen za server push.
        /// </summary>
        private const int serverPushMinWaitMiliSec=100;

        /// <summary>
        /// Objekat koji je odgovoran za server push.
        /// </summary>
        private SessionDataTC sessData=SessionDataTC.Instance;

        // GET: /ServerPush/RegisterClient
        public JsonResult RegisterClient()
        {
            var res=sessData.ProcObjTC.serverPush.RegisterClient();
            return new JsonResult() {  Data = new {clientId=res.Id, lastSendId=res.LastSendId}, ContentType = "text/html; charset=utf-8" };
        } 

        // GET: /ServerPush/ServerPushAsync
        [AsyncTimeout(2*1000*serverPushTimeoutSec)]
        public void ServerPushAsync(string clientId, int lastRecievedId)
        {
            AsyncManager.OutstandingOperations.Increment();
            Task.Factory.StartNew( () => ServerPushWorker(clientId, lastRecievedId) );
        }

        public JsonResult ServerPushCompleted(JsonResult result)
        {
            return result;
        }

        /// <summary>
        /// Server push algoritam.
        /// </summary>
        /// <param name="clientId">Id klijenta.</param>
        /// <param name="lastRecievedId">Id poruke koja je do sada poslata ka klijentu.</param>
        private void ServerPushWorker(string clientId, int lastRecievedId)
        {

            ServerPushClient client = sessData.ProcObjTC.serverPush.GetClient(clientId);
            if (client == null)
            {
                AsyncManager.Parameters["result"] = PackageMsg(sessData.ProcObjTC.serverPush.GetErrorReply(ServerPostErrorType.clientNotRegistered));
                AsyncManager.OutstandingOperations.Decrement();
            }
            else
            {
                if (Monitor.TryEnter(client))
                {
                    try
                    {                
                        DateTime startWait = DateTime.Now;
                        
                        while (client.PushQueueLength == 0 && (DateTime.Now-startWait).TotalSeconds < serverPushTimeoutSec)
                        {
                            Thread.Sleep(serverPushMinWaitMiliSec);
                        }

                        if (client.PushQueueLength == 0)
                            AsyncManager.Parameters["result"] = PackageMsg(client.GetEmptyMessage());
                        else
                            AsyncManager.Parameters["result"] = PackageMsg(client.DequeueNewMessages());
                        
                        AsyncManager.OutstandingOperations.Decrement();
                    }
                    finally
                    {
                        Monitor.Exit(client);
                    }
                }
                else
                {
                    AsyncManager.Parameters["result"] = PackageMsg(sessData.ProcObjTC.serverPush.GetErrorReply(ServerPostErrorType.manyPostsPerClient));
                    AsyncManager.OutstandingOperations.Decrement(); 
                }
            }
        }


        /// <summary>
        /// Pakuje se server push poruka u format koji će se slati nazad ka klijentu - ka Javascriptu.
        /// </summary>
        /// <param name="msgs">server push poruke.</param>
        /// <returns>Objekat koji enkodiran (na serveri) u JSON predstavlja praećenu server push poruku.</returns>
        private JsonResult PackageMsg(object[] msgs)
        {
            return new JsonResult() { Data = new { serverPushMessages = msgs }, ContentType = "text/html; charset=utf-8" };
        }
    }
}
