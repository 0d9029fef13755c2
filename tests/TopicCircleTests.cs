/*
 * Exercises the topic-circle clustering feature in two ways: end to end over HTTP against the
 * shared running site, and in process against ClusterManager and ServerPushServer. Post sends form
 * fields and turns each JSON reply into nested dictionaries and object arrays. WaitFor long-polls
 * the push channel and keeps the highest message id seen in the registration dictionary, so that
 * dictionary is shared state across every wait in a test. Each HTTP action that rebuilds the
 * cluster tree finishes in the background, so the tests first wait for a dataVis.reloadData push
 * and only then call ReloadData to read the new tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Web.Script.Serialization;
using BTermServices;
using BTermServices.Controllers;
using Latino.TextMining;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Joining the "web" collection gives these tests the single WebSiteFixture site, and xUnit
    /// does not run them in parallel with the other classes in that collection.
    /// </summary>
    [Collection("web")]
    public class TopicCircleTests
    {
        /// <summary>
        /// JavaScriptSerializer.DeserializeObject gives Dictionary&lt;string, object&gt; for JSON
        /// objects and object[] for JSON arrays, which is why the helpers below only cast.
        /// </summary>
        static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        static Dictionary<string, object> Obj(object o) { return (Dictionary<string, object>)o; }
        /// <summary>
        /// A null (missing) array becomes an empty one, so loops over absent children or messages
        /// run zero times; any value that is not an array throws InvalidCastException.
        /// </summary>
        static object[] Arr(object o) { return (object[])o ?? new object[0]; }
        /// <summary>
        /// Throws KeyNotFoundException when the reply lacks the key, which makes the calling
        /// assertion fail.
        /// </summary>
        static string Str(object o, string key) { return (string)Obj(o)[key]; }
        /// <summary>
        /// Short-circuiting means "func" is only looked up on messages whose cmd is "func"; other
        /// messages may lack that key.
        /// </summary>
        static bool IsFunc(Dictionary<string, object> m, string func) { return (string)m["cmd"] == "func" && (string)m["func"] == func; }

        /// <summary>
        /// The fields alternate name and value, so ("clientId", "c1", "skip", "0") becomes two form
        /// pairs; an odd count throws IndexOutOfRangeException on the missing value.
        /// </summary>
        static object Post(HttpClient client, string url, params string[] fields)
        {
            var data = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < fields.Length; i += 2) data.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
            var text = client.PostAsync(url, new FormUrlEncodedContent(data)).Result.Content.ReadAsStringAsync().Result;
            // Blocks on the request. An empty body returns null instead of being deserialized, and
            // Obj(null) then yields null as well.
            return text == "" ? null : Json.DeserializeObject(text);
        }

        /// <summary>Long-polls for this client until a message satisfies the condition, for up to two minutes.</summary>
        static Dictionary<string, object> WaitFor(HttpClient client, Dictionary<string, object> reg, Func<Dictionary<string, object>, bool> condition)
        {
            // The deadline is checked only between polls, so a poll that is already running
            // finishes before the TimeoutException.
            var deadline = DateTime.Now.AddMinutes(2);
            while (DateTime.Now < deadline)
            {
                // Sending the stored lastSendId as the last received id means that only newer
                // messages are returned.
                var reply = Obj(Post(client, "ServerPush/ServerPush", "clientId", (string)reg["clientId"], "lastRecievedId", reg["lastSendId"].ToString()));
                foreach (Dictionary<string, object> m in Arr(reply["serverPushMessages"]))
                {
                    // The id advances past every message it reads, matching or not. Earlier
                    // messages are therefore consumed and cannot satisfy a later WaitFor.
                    reg["lastSendId"] = Math.Max((int)reg["lastSendId"], (int)m["id"]);
                    if (condition(m)) return m;
                }
            }
            throw new TimeoutException();
        }

        /// <summary>
        /// Flattens the cluster tree depth first, with each node before its children. For example,
        /// a root with two children that each have two children gives 7 nodes; a node with no or
        /// null "children" counts as a leaf.
        /// </summary>
        static IEnumerable<Dictionary<string, object>> Tree(Dictionary<string, object> node)
        {
            return new[] { node }.Concat(Arr(node.ContainsKey("children") ? node["children"] : null).Cast<Dictionary<string, object>>().SelectMany(Tree));
        }

        [Fact]
        public void TopicCircleClustersAFileAndPushesProgress()
        {
            // Each session has its own cookies, so the site's per-session state (files, clusters,
            // push clients) belongs to this client only.
            var client = WebSiteFixture.NewSession();
            Assert.Contains("ServerPush/RegisterClient", WebSiteFixture.Get(client, "TopicCircle"));
            // Two registrations in one session must get different client ids. Only the first
            // registration is polled afterwards.
            var first = Obj(Post(client, "ServerPush/RegisterClient"));
            var second = Obj(Post(client, "ServerPush/RegisterClient"));
            Assert.NotEqual(first["clientId"], second["clientId"]);
            // The first message pushed to a newly registered client is a "New Client" message.
            Assert.Equal("New Client", WaitFor(client, first, m => (string)m["cmd"] == "msg")["title"]);

            var example = Obj(Post(client, "Upload/ExampleData", "exampleFile", "YahFin"));
            Assert.False((bool)example["error"]);
            Assert.Equal("YahooFinance.txt", Str(Arr(example["files"])[0], "Name"));
            // An unknown example key reports error true instead of failing the request.
            Assert.True((bool)Obj(Post(client, "Upload/ExampleData", "exampleFile", "Other"))["error"]);
            Assert.Equal("example", Str(Post(client, "TopicCircle/ReloadData", "exampleData", "0"), "name"));
            // Preparation runs in the background; its end is signalled by the reloadData push
            // awaited next.
            Post(client, "TopicCircle/PrepareData", "files", "YahooFinance.txt");
            WaitFor(client, first, m => IsFunc(m, "dataVis.reloadData"));
            var root = Obj(Post(client, "TopicCircle/ReloadData"));
            // The example file yields a root cluster of 40 documents, a count the later assertions
            // reuse.
            Assert.Equal(40, (int)root["docCount"]);

            // Two children and two levels should produce 2 children with 2 grandchildren each.
            // splitLimitMinDoc 0 lets every cluster split.
            Post(client, "TopicCircle/Split", "clusterId", (string)root["id"], "alg", "kmeans", "numOfChildren", "2", "levels", "2", "splitLimitMinDoc", "0");
            WaitFor(client, first, m => IsFunc(m, "dataVis.reloadData"));
            root = Obj(Post(client, "TopicCircle/ReloadData"));
            var children = Arr(root["children"]).Select(Obj).ToList();
            Assert.Equal(2, children.Count);
            // The two children together hold all 40 documents, so they partition the root.
            Assert.Equal(40, children.Sum(c => (int)c["docCount"]));
            Assert.All(children, c => Assert.Equal(2, Arr(c["children"]).Length));
            Assert.All(children, c => Assert.False(string.IsNullOrEmpty((string)c["keywords"])));

            // The two pages have no overlap because the second skips 5. Documents are ordered by
            // descending similarity, so the last of page one must be at least as similar as the
            // first of page two.
            var page1 = Arr(Post(client, "TopicCircle/RetrieveDocuments", "clusterIds", (string)root["id"], "skip", "0", "take", "5"));
            var page2 = Arr(Post(client, "TopicCircle/RetrieveDocuments", "clusterIds", (string)root["id"], "skip", "5", "take", "5"));
            Assert.Equal(5, page1.Length);
            Assert.True(Convert.ToDouble(Obj(page1[4])["sim"]) >= Convert.ToDouble(Obj(page2[0])["sim"]));
            Assert.False(string.IsNullOrEmpty(Str(Post(client, "TopicCircle/GetDocument", "docId", "3"), "text")));
            var sims = Arr(Post(client, "TopicCircle/GetSimilarities", "docId", "3"));
            // GetSimilarities returns one entry per tree node: 1 root + 2 children + 4
            // grandchildren = 7.
            Assert.Equal(Tree(root).Count(), sims.Length);
            Assert.StartsWith("#", Str(sims[0], "color"));

            // Merges the first child into the second. The merged cluster keeps the target's id,
            // holds all 40 documents and has 4 children (2 + 2).
            Post(client, "TopicCircle/MergeTo", "clusterId", (string)children[0]["id"], "targetClusterId", (string)children[1]["id"]);
            WaitFor(client, first, m => IsFunc(m, "dataVis.reloadData"));
            root = Obj(Post(client, "TopicCircle/ReloadData"));
            var merged = Arr(root["children"]).Select(Obj).Single(c => (string)c["id"] == (string)children[1]["id"]);
            Assert.Equal(40, (int)merged["docCount"]);
            Assert.Equal(4, Arr(merged["children"]).Length);
            Post(client, "TopicCircle/Delete", "clusterIds", (string)merged["id"]);
            WaitFor(client, first, m => IsFunc(m, "dataVis.reloadData"));
            // After deleting the merged cluster, every top-level slot is an "empty" placeholder.
            Assert.All(Arr(Obj(Post(client, "TopicCircle/ReloadData"))["children"]), c => Assert.Equal("empty", Str(c, "id")));

            Post(client, "TopicCircle/CreateDummyProcess");
            // The dummy process reports progress through progBar.setArgs pushes. Bars reading
            // "Data preparation finished" are excluded because they can also reach 100 percent and
            // may still be unread.
            var done = WaitFor(client, first, m => IsFunc(m, "progBar.setArgs") && Convert.ToDouble(Obj(m["args"])["percent"]) >= 100 && Str(m["args"], "text") != "Data preparation finished");
            Post(client, "TopicCircle/CreateDummyProcess");
            // The wait skips the finished process's id and looks for a bar below 100 percent, so
            // it picks up the second process while that process is still running.
            var started = WaitFor(client, first, m => IsFunc(m, "progBar.setArgs") && Str(m["args"], "id") != Str(done["args"], "id") && Convert.ToDouble(Obj(m["args"])["percent"]) < 100);
            Post(client, "TopicCircle/TerminateProcess", "id", Str(started["args"], "id"));
            // Terminating by that id must push a "Process Terminated" message explaining that the
            // user asked for it.
            Assert.Contains("terminated upon user request", (string)WaitFor(client, first, m => (string)m["cmd"] == "msg" && (string)m["title"] == "Process Terminated")["msg"]);
        }

        [Fact]
        public void UploadsGetUniqueNamesInTheSessionsFiles()
        {
            // The page is loaded in this session before any upload.
            var client = WebSiteFixture.NewSession();
            WebSiteFixture.Get(client, "TopicCircle");
            // Uploads the same name twice; the second copy is renamed with "(1)" before the
            // extension.
            for (int i = 0; i < 2; i++)
            {
                var form = new MultipartFormDataContent();
                // The two bytes are ASCII "A" and a newline, which the download below must return
                // unchanged.
                form.Add(new ByteArrayContent(new byte[] { 65, 10 }), "file", "a.txt");
                client.PostAsync("Upload/AjaxUpload", form).Wait();
            }
            var files = Arr(Obj(Post(client, "Upload/GetFiles"))["files"]).Select(f => Str(f, "Name")).ToList();
            Assert.Equal(new[] { "a.txt", "a(1).txt" }, files);
            Assert.Equal("A\n", client.GetStringAsync("Upload/DownloadFile?fileName=a(1).txt").Result);
            // A fresh session sees no files, so uploads are kept per session.
            Assert.Empty(Arr(Obj(Post(WebSiteFixture.NewSession(), "Upload/GetFiles"))["files"]));
            // Deleting one of the two files leaves a single file in the returned list.
            Assert.Single(Arr(Obj(Post(client, "Upload/DeleteFile", "files", "a.txt"))["files"]));

            // GetSessionFileMapping is tested directly on a temporary folder. Stored names follow
            // session_number_name, and only the "S1" files belong to the session.
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (var name in new[] { "S1_10_x.txt", "S1_20_x.txt", "S2_30_y.txt" }) File.WriteAllText(Path.Combine(dir, name), "");
            var map = UploadController.GetSessionFileMapping(dir, "S1");
            // A duplicate display name gets "(1)" appended after the whole name. The file with the
            // lower number keeps the plain name.
            Assert.Equal(new[] { "x.txt", "x.txt(1)" }, map.Keys.ToArray());
            Assert.Equal(Path.Combine(dir, "S1_20_x.txt"), map["x.txt(1)"]);
            // MapFiles leaves out names with no stored file ("y.txt") and returns full paths for
            // the rest.
            Assert.Equal(new[] { Path.Combine(dir, "S1_10_x.txt") }, UploadController.MapFiles(new[] { "x.txt", "y.txt" }, dir, "S1"));
        }

        [Fact]
        public void UploadedFilesAnswerUnderTheirOwnNames()
        {
            var client = WebSiteFixture.NewSession();
            WebSiteFixture.Get(client, "TopicCircle");
            // The names are uploaded out of alphabetical order and each file's content is its own
            // name. A download served by position or sorted order would therefore return the wrong
            // text.
            var names = new[] { "zulu.txt", "alpha.txt", "mike.txt", "beta.txt" };
            foreach (var name in names)
            {
                var form = new MultipartFormDataContent();
                form.Add(new StringContent(name), "file", name);
                client.PostAsync("Upload/AjaxUpload", form).Wait();
            }
            foreach (var name in names)
                Assert.Equal(name, client.GetStringAsync("Upload/DownloadFile?fileName=" + name).Result);
        }

        [Fact]
        public void ClusterSplitMergeDeleteAndVisualData()
        {
            // Builds clusters in process from the bundled load file, one document per line; the
            // Split, MergeTo and Delete arguments follow the same order as the HTTP form fields.
            var texts = File.ReadAllLines(Path.Combine(WebSiteFixture.Site, "Content/Data/YahFin/YahooFinance.load.txt"));
            var bow = new BowSpace { MinWordFreq = 3, MaxNGramLen = 1, WordWeightType = WordWeightType.TfIdf };
            var manager = new ClusterManager(bow, bow.Initialize(texts), texts);
            var procObj = new ProcessingObjectTC();
            var root = manager.GetVisData();
            // A fresh manager's root has no children.
            Assert.Null(root.children.FirstOrDefault());
            manager.Split(root.id, "kmeans", 3, 1, 0, procObj);
            root = manager.GetVisData();
            Assert.Equal(3, root.children.Length);
            // Each child's percentParent is its share of the parent, so the three shares add up to
            // 100 (to 6 decimal places).
            Assert.Equal(100.0, root.children.Sum(c => c.percentParent), 6);
            // A minimum of 1000 documents is above the root's 40. The root's children become
            // "empty" placeholders that still account for all 40 documents.
            manager.Split(root.id, "kmeans", 3, 1, 1000, procObj);
            root = manager.GetVisData();
            Assert.All(root.children, c => Assert.Equal("empty", c.id));
            Assert.Equal(40, root.children.Sum(c => c.docCount));
            manager.Split(root.id, "kmeans", 1, 2, 1000, procObj); // a placeholder is not split again
            Assert.Equal(40, manager.GetVisData().children.Single().docCount);
            // With the limit back at 0, the split produces three real clusters again.
            manager.Split(root.id, "kmeans", 3, 1, 0, procObj);
            var real = manager.GetVisData().children;
            // Merging real[0] into real[1] leaves an "empty" placeholder in real[0]'s slot that
            // keeps its document count. real[1] takes the summed count and gets two children: the
            // target first, then the source.
            manager.MergeTo(real[0].id, real[1].id, procObj);
            root = manager.GetVisData();
            Assert.Equal(new[] { "empty", real[1].id, real[2].id }, root.children.Select(c => c.id));
            Assert.Equal(real[0].docCount, root.children[0].docCount);
            Assert.Equal(real[0].docCount + real[1].docCount, root.children[1].docCount);
            Assert.Equal(new[] { real[1].docCount, real[0].docCount }, root.children[1].children.Select(c => c.docCount));
            // Deleting a cluster also leaves an "empty" placeholder, and the root's 40 documents
            // are unchanged.
            manager.Delete(real[1].id, procObj);
            Assert.Equal(new[] { "empty", "empty", real[2].id }, manager.GetVisData().children.Select(c => c.id));
            Assert.Equal(40, manager.GetVisData().docCount);
            // a document similar to no cluster is shaded white
            var odd = texts.Concat(new[] { "xyzzy" }).ToArray();
            // The extra text becomes document 40, the one queried below.
            var oddManager = new ClusterManager(bow, bow.Initialize(odd), odd);
            Assert.All(oddManager.GetSimilarities(40, procObj), s => Assert.Equal("#FFFFFF", s.color));
        }

        [Fact]
        public void ServerPushIdsAndClients()
        {
            // The push server is driven through the processing object's queues, without HTTP.
            var procObj = new ProcessingObjectTC();
            var server = procObj.serverPush;
            var a = server.RegisterClient();
            Assert.Same(a, server.GetClient(a.Id));
            Assert.Null(server.GetClient("none"));
            // The error reply is an array whose first element carries the error code as a string.
            Assert.Equal("clientNotRegistered", ((ServerPushServer.ServerPostError)server.GetErrorReply(ServerPushServer.ServerPostErrorType.clientNotRegistered)[0]).errorCode);
            var b = server.RegisterClient();
            procObj.messages.Enqueue(new Message { msg = "hello", title = "t", type = MessageType.Warning });
            procObj.functions.Enqueue(new Function { func = "f", args = 1 });
            var received = new List<ServerPushServer.ServerPostObject>();
            // Queued messages are delivered asynchronously. This loop polls every 50 ms, stopping
            // after 100 tries (about 5 seconds) or as soon as 3 messages have arrived.
            for (int i = 0; i < 100 && received.Count < 3; i++) { Thread.Sleep(50); received.AddRange(a.DequeueNewMessages()); }
            // Client a receives, in order, its own "New Client" message, the queued message, then
            // the function.
            Assert.Equal(new[] { "msg", "msg", "func" }, received.Select(m => m.cmd));
            Assert.Equal("New Client", ((ServerPushServer.ServerPostMessage)received[0]).title);
            // MessageType.Warning is sent as "wrn".
            Assert.Equal("wrn", ((ServerPushServer.ServerPostMessage)received[1]).type);
            // Ids are consecutive: the first id, then the first plus 1, then the first plus 2.
            Assert.Equal(new[] { received[0].id, received[0].id + 1, received[0].id + 2 }, received.Select(m => m.id));
            Assert.Equal(received[2].id, a.LastSendId);
            // The empty message for client b carries an id two below client a's LastSendId.
            Assert.Equal(a.LastSendId, b.GetEmptyMessage()[0].id + 2);
            Assert.Equal("pushTimeout", a.GetEmptyMessage()[0].cmd);
        }
    }
}
