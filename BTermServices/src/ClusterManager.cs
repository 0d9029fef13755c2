/*
 * Keeps a tree of document clusters over bag-of-words vectors and serves requests to split, merge,
 * delete and display it, rank a cluster's documents by closeness, and shade clusters by similarity
 * to one document. ClusterManager builds a root that holds every document and owns a concurrent
 * dictionary from cluster id to Cluster. Cluster constructors fill that dictionary and Delete and
 * Split prune it, and callers name clusters only by these ids. Split runs k-means and can recurse
 * under one Process that reports progress. A removed or too small cluster leaves a placeholder
 * whose id starts with "empty" and whose docs hold just a count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Latino;
using Latino.TextMining;
using Latino.Model;
using System.Collections.Concurrent;
using System.Drawing;

namespace BTermServices
{
    /// <summary>
    /// When built with a null BowSpace, every field stays null and Initialized is false, so the
    /// methods that check Initialized return empty results or do nothing.
    /// </summary>
    public class ClusterManager
    {
        private Cluster root;
        /// <summary>
        /// Every live cluster by id, placeholders included; each Cluster constructor adds itself
        /// here, which keeps ids unique across the whole tree.
        /// </summary>
        private ConcurrentDictionary<String, Cluster> allClusters;
        private BowSpace bowSpace;
        /// <summary>
        /// One vector per document; a document's id is its index here and in documents.
        /// </summary>
        private ArrayList<SparseVector<double>> bowVectors;

        private String[] documents; // array to access original documents by index

        private bool Initialized
        {
            get { return bowSpace != null; }
        }
        public ClusterManager(BowSpace bowSpace, ArrayList<SparseVector<double>> bowVectors, String[] documents)
        {
            if (bowSpace == null)
                return;

            this.bowSpace = bowSpace;
            this.bowVectors = bowVectors;
            this.documents = documents; // reference to the same array (no copy is made)

            // cluster construction
            allClusters = new ConcurrentDictionary<string, Cluster>();
            // Only the root is built here; subclusters appear later through Split.
            root = ConstructRoot(bowVectors, allClusters);
        }

        private static Cluster ConstructRoot(ArrayList<SparseVector<double>> bowVectors, ConcurrentDictionary<String, Cluster> allClusters)
        {
            // collect the IDs of all documents
            HashSet<int> allDocIds = new HashSet<int>(bowVectors.Select((bow, id) => id).ToArray());

            // construct dataset with all documents
            IEnumerable<SparseVector<double>> bowOfAllDocs = allDocIds.Select(docId => bowVectors[docId]);
            UnlabeledDataset<SparseVector<double>> allDocsDataset = new UnlabeledDataset<SparseVector<double>>(bowOfAllDocs);

            // The object initializer sets docs after the constructor has already chosen the color,
            // so the root's color is computed as if it held one document: span 0 to 1, midpoint
            // 0.5 shifted to 0, first-band red 140, which inverts to (115, 255, 255).
            Cluster root = new Cluster(null, allClusters, "")
            {
                centroid = ModelUtils.ComputeCentroid(allDocIds, allDocsDataset, CentroidType.NrmL2),
                docs = allDocIds,
            };

            return root;
        }

        /// <summary>
        /// Ids are separated by spaces and each token is trimmed; unknown tokens, including empty
        /// ones from doubled spaces, are skipped, so an unknown id yields no cluster rather than an
        /// error.
        /// </summary>
        public Cluster[] GetAllClusters(String clustersId)
        {
            if (!Initialized)
                return new Cluster[] { };

            List<Cluster> clus = new List<Cluster>();

            String[] clids = clustersId.Split(' ');
            foreach (String id in clids.Select((id) => id.Trim()))
            {
                Cluster cluster;
                if (allClusters.TryGetValue(id, out cluster))
                    clus.Add(cluster);
            }

            return clus.ToArray();
        }

        /// <summary>
        /// Cluster.Delete ignores the root because the root has no parent.
        /// </summary>
        public void Delete(String clustersId, ProcessingObjectTC procObj)
        {
            foreach (Cluster cluster in GetAllClusters(clustersId))
                cluster.Delete(allClusters,procObj);
        }

        /// <summary>
        /// Unknown ids make this a no-op; a merge of a cluster into itself or into one of its
        /// descendants is refused inside Cluster.MergeTo.
        /// </summary>
        public void MergeTo(String clusterId, String targetClusterId, ProcessingObjectTC procObj)
        {
            // check if manager was initialized - i.e. some data source exists
            if (!Initialized)
                return;

            // retrive cluster to be merged
            Cluster cluster;
            if (!allClusters.TryGetValue(clusterId, out cluster))
                return;

            // retrive target cluster
            Cluster targetCluster;
            if (!allClusters.TryGetValue(targetClusterId, out targetCluster))
                return;
                        
            cluster.MergeTo(targetCluster,allClusters,procObj,bowSpace,bowVectors);
        }

        /// <summary>
        /// alg is passed along, but the clustering inside Cluster.Split is always k-means with
        /// numOfChildren groups; levels 1 splits once, and 2 also splits each new child.
        /// </summary>
        public void Split(String clusterId, String alg, int numOfChildren, int levels, int splitLimitMinDoc, ProcessingObjectTC procObj)
        {
            // check if manager was initialized - i.e. some data source exists
            if (!Initialized)
                return;

            // retrive cluster to be split
            Cluster cluster;
            if (!allClusters.TryGetValue(clusterId, out cluster))
                return;

            cluster.Split(alg, numOfChildren, levels, splitLimitMinDoc, bowSpace, bowVectors,allClusters,procObj,null);
        }

        public ClusterVis GetVisData()
        {
            // check if manager was initialized - i.e. some data source exists
            if (!Initialized)
                return null;

            if (bowSpace == null || root == null)
                return null;

            // ask for visualization data from the root cluster (this will recursively stack all subcluster visualizations)
            return root.GetVisData(bowSpace,"");
        }

        /// <summary>
        /// Pages through the union of the given clusters' documents, best first: each document is
        /// scored by cosine similarity to the normalized centroid of that union, then skip and take
        /// select the page. With 40 documents, skip 20 and take 10 return ranks 21 to 30. Snippets
        /// are the first 50 characters, or the whole text if it is shorter.
        /// </summary>
        public Doc[] GetDocuments(String clusterIds, int skip, int take, ProcessingObjectTC procObj)
        {
            HashSet<int> docIds = new HashSet<int>();
            foreach(Cluster cluster in GetAllClusters(clusterIds))
                docIds.UnionWith(cluster.docs);

            // The dataset spans all vectors, so document ids serve directly as indexes into it.
            UnlabeledDataset<SparseVector<double>> allDocsDataset = new UnlabeledDataset<SparseVector<double>>(bowVectors);
            SparseVector<double> clusterCentroid = ModelUtils.ComputeCentroid(docIds, allDocsDataset, CentroidType.NrmL2);
            CosineSimilarity cosSim = new CosineSimilarity();
            List<Tuple<int,double>> sims = new List<Tuple<int,double>>();
            foreach (int docId in docIds)
            {
                sims.Add(new Tuple<int,double>(docId,cosSim.GetSimilarity(clusterCentroid, bowVectors[docId])));
            }

            return sims.OrderByDescending((elem)=>elem.Item2).Skip(skip).Take(take).Select((elem) => new Doc() { id = elem.Item1.ToString(), snippet = documents[elem.Item1].Substring(0, Math.Min(50, documents[elem.Item1].Length)), sim = elem.Item2 }).ToArray();
        }


        public Doc GetDocument(int docId, ProcessingObjectTC procObj)
        {
            return new Doc() { id = docId.ToString(), snippet = documents[docId].Substring(0, Math.Min(50, documents[docId].Length)), text = documents[docId] };
        }

        /// <summary>
        /// Scores one document against every non-placeholder cluster, recomputing each centroid
        /// from the cluster's docs instead of using the stored centroid.
        /// </summary>
        public Sim[] GetSimilarities(int docId, ProcessingObjectTC procObj)
        {
            UnlabeledDataset<SparseVector<double>> dataset = new UnlabeledDataset<SparseVector<double>>(bowVectors);
            SparseVector<double> docBow = bowVectors[docId];
            CosineSimilarity cosSim = new CosineSimilarity();
            Sim[] sims = allClusters.Where((cls) => !cls.Value.clusterId.StartsWith("empty")).Select((cls) => {
                double sim = cosSim.GetSimilarity(ModelUtils.ComputeCentroid(cls.Value.docs, dataset, CentroidType.NrmL2), docBow);
                return new Sim() { clusterId = cls.Value.clusterId, sim = sim };
            }).ToArray();

            // The shading is relative to the best match: the closest cluster gets 75 (darkest),
            // and similarity 0 gives 255 (white), also when no cluster is similar at all.
            double maxSim = sims.Select((sim)=>sim.sim).DefaultIfEmpty(0).Max();
            foreach (Sim sim in sims)
            {
                // Example: with maxSim 0.8, a cluster at 0.4 gets 255 - 180 * 0.5 = 165.
                int newValue = maxSim == 0 ? 255 : (int)(255 - 180 * sim.sim / maxSim);
                // ColorTranslator.ToHtml writes only the RGB part, so the alpha of 1 does not
                // reach the client.
                Color color = Color.FromArgb(1, newValue, newValue, newValue); 
                sim.color = ColorTranslator.ToHtml(color);
            }
            return sims;
        }

    }

    // CLASSES THAT HOLD INFORMATION TO BE SENT TO CLIENT APPLICATION AS PART OF CALLBACK METHOD RESULTS
    public class Doc
    {
        public String id;
        public String title;
        public String snippet;
        public String text;
        public String source;
        /// <summary>
        /// Cosine similarity to the centroid of the requested clusters; GetDocument leaves it at 0.
        /// </summary>
        public double sim;
    }
    public class Sim
    {
        public String clusterId;
        public String color;
        /// <summary>
        /// Cosine similarity of the document to the cluster's centroid; color holds the matching
        /// grey shade as an HTML string.
        /// </summary>
        public double sim;
    }
  
    /// <summary>
    /// Built recursively by Cluster.GetVisData; placeholders appear as entries with id "empty"
    /// whose docCount is the count they store.
    /// </summary>
    public class ClusterVis
    {
        public String name;
        public String keywords;
        public double docCount;

        /// <summary>
        /// Number of real leaf clusters below: a leaf counts as 1 and placeholder entries count as
        /// 0.
        /// </summary>
        public double sizeEqualDist;
        public double sizeDistribWhite;
        /// <summary>
        /// This cluster plus all real clusters below it; placeholder entries leave it at 0 and add
        /// nothing.
        /// </summary>
        public double numSubClasses;
        /// <summary>
        /// Share of the parent's documents as a percentage, 100 for the root; 30 of 120 gives 25.
        /// </summary>
        public double percentParent;
        public string id;
        /// <summary>
        /// Ids on the path from the root, each preceded by "-", so the root's own value starts with
        /// "-".
        /// </summary>
        public string hierId;
        public String color;

        public ClusterVis[] children;
    }

    /// <summary>
    /// A node of the tree; Split, MergeTo and Delete keep the parent and childs links, and the
    /// order of childs feeds the color each new node gets.
    /// </summary>
    public class Cluster
    {
        public String clusterId;
        public Cluster parent;
        public List<Cluster> childs;
        public Color color;

        /// <summary>
        /// Document ids that index bowVectors; a placeholder (id starting with "empty") holds one
        /// number instead, the count of documents it stands for.
        /// </summary>
        public HashSet<int> docs;
        public SparseVector<double> centroid;

        /// <summary>
        /// Registers the new cluster in allClust and picks its color. docs is normally set by the
        /// caller afterwards, so here the cluster counts as one document.
        /// </summary>
        public Cluster(Cluster parent, ConcurrentDictionary<String, Cluster> allClust, String idPrefix="")
        {
            this.parent = parent;
            this.childs = new List<Cluster>();

		    // generate unique hexadecimal ID
		    clusterId = null;
		    while (clusterId == null)
		    {
			    // Six hex digits after the prefix, 000000 to FFFFFF; if TryAdd finds the id taken,
			    // a new number is drawn. Root and split children get no prefix, placeholders get
			    // "empty".
			    clusterId = idPrefix + new Random().Next((int)Math.Pow(16, 6)).ToString("X").PadLeft(6,'0');
			    if (!allClust.TryAdd(clusterId, this))
				    clusterId = null;
		    }
            // Sums the documents of the siblings that come before this cluster at each level, up
            // to the root. The new cluster is not yet in its parent's childs, so at the first
            // level every existing sibling counts; higher up, counting stops at the ancestor
            // itself.
            int countParent=0;
            Cluster parentLoop = this;
            while (parentLoop.parent != null)
            {
                int count = 0;
                foreach (Cluster cl in parentLoop.parent.childs)
                {
                    if (cl != parentLoop)
                        count += cl.docs.Count;
                    else
                        break; 
                }
                countParent += count;
                parentLoop = parentLoop.parent;
            }

            // Dividing by the root's document count places this cluster's slice on a 0 to 1 line,
            // so neighbouring clusters get neighbouring hues.
            double numParent = (parentLoop.docs==null || parentLoop.docs.Count == 0) ? 1 : parentLoop.docs.Count;
            double numMe = (docs == null || docs.Count == 0) ? 1 : docs.Count;
            double spanStart = countParent / numParent;
            double spanEnd = (countParent + numMe) / numParent;
            double spanMid = (spanStart + spanEnd) / 2;
            // This shifts the midpoint of the cluster's span by half a turn. Example: with an
            // offset of 200 out of 1000 and numMe 1, spanMid is about 0.2, which shifts to 0.7 and
            // falls in the last band.
            spanMid = (spanMid + 0.5) % 1;
            // Each of the three bands runs one colour ramp, and the result is inverted below.
            // Example: a shifted midpoint of 0.5 falls in the middle band with h 0.5, giving (0,
            // 127, 127), which inverts to (255, 128, 128).
            if (spanMid < 1.0 / 3)
            {
                double h = (spanMid - 0.0) * 3;
                color = Color.FromArgb((int)(140 * (1 - h)), (int)(255 * (h)), 0);
            }
            else if (spanMid < 2.0 / 3)
            {
                double h = (spanMid - 1.0 / 3) * 3;
                color = Color.FromArgb(0, (int)(255 * (1 - h)), (int)(255 * (h)));
            }
            else if (spanMid < 3.0/3)
            {
                double h = (spanMid - 2.0 / 3) * 3;
                color = Color.FromArgb((int)(255 * (h)), 0, (int)(255 * (1 - h)));
            }
            else
                color = Color.White;
            // The inversion keeps alpha, which FromArgb(r, g, b) set to 255.
            color = Color.FromArgb(color.A, 255 - color.R, 255 - color.G, 255 - color.B);
        }

        /// <summary>
        /// Replaces this cluster in its parent with a placeholder at the same position that
        /// remembers only the document count, so the parent's layout keeps the slot.
        /// </summary>
        public void Delete(ConcurrentDictionary<String, Cluster> allClust, ProcessingObjectTC procObj)
        {
            if (parent == null)
                return;

            // The placeholder joins allClust under an "empty" id before this cluster leaves it.
            Cluster clus = new Cluster(parent,allClust,"empty");
            clus.docs = new HashSet<int>();
            clus.docs.Add(docs.Count);
            parent.childs.Insert(parent.childs.FindIndex((a) => a == this), clus);
            parent.childs.Remove(this);

            // Cluster removal from allClust only needed if clusters are actually deleted
            Cluster _;
            allClust.TryRemove(clusterId, out _);
        }

        /// <summary>
        /// Moves this cluster's documents and children under targetCluster, then deletes this
        /// cluster, which leaves a placeholder where it stood.
        /// </summary>
        public void MergeTo(Cluster targetCluster, ConcurrentDictionary<String, Cluster> allClust, ProcessingObjectTC procObj, BowSpace bowSpace, ArrayList<SparseVector<double>> bowVectors)
        {
            // check for recursion
            Cluster loopCluster = targetCluster;
            // Walks up from the target; if this cluster is the target or one of its ancestors, the
            // merge would create a cycle, so nothing changes.
            while (loopCluster != null)
            {
                if (loopCluster == this)
                    return;
                loopCluster = loopCluster.parent;
            }
            // A target without children first gets a placeholder for its own documents, so after
            // the merge its former contents still show as a slice next to the added ones.
            if (targetCluster.childs.Count == 0)
            {
                Cluster clus = new Cluster(targetCluster, allClust, "empty");
                clus.docs = new HashSet<int>();
                clus.docs.Add(targetCluster.docs.Count);
                targetCluster.childs.Add(clus);
            }
            // Likewise, a leaf being merged is represented under the target by a placeholder that
            // holds its document count.
            if (childs.Count == 0)
            {
                Cluster clus = new Cluster(targetCluster, allClust, "empty");
                clus.docs = new HashSet<int>();
                clus.docs.Add(docs.Count);
                targetCluster.childs.Add(clus);
            }
            loopCluster = targetCluster;
            // Adds the merged documents to the target and to every ancestor of it, so each
            // parent's docs keep covering its children.
            while (loopCluster != null)
            {
                loopCluster.docs = new HashSet<int>(loopCluster.docs.Union(docs));
                loopCluster = loopCluster.parent;
            }
            targetCluster.childs.AddRange(childs);
            // Re-parenting makes later walks up the tree from these children reach the target.
            childs.ForEach((child) => child.parent = targetCluster);
            UnlabeledDataset<SparseVector<double>> dataset = new UnlabeledDataset<SparseVector<double>>(bowVectors);
            targetCluster.centroid = ModelUtils.ComputeCentroid(targetCluster.docs, dataset, CentroidType.NrmL2);
            Delete(allClust, procObj);
        }

        /// <summary>
        /// Replaces this cluster's children with numOfChildren k-means groups of its documents and,
        /// while levels is above 1, splits each real child again under the same Process. Only the
        /// outermost call, where proc is null, creates the Process, announces it in
        /// procObj.messages and marks it done; recursive calls pass it on.
        /// </summary>
        public void Split(string alg, int numOfChildren, int levels, int splitLimitMinDoc, BowSpace bowSpace, ArrayList<SparseVector<double>> bowVectors, ConcurrentDictionary<String, Cluster> allClust, ProcessingObjectTC procObj, Process proc)
        {
            bool newProcStarted = (proc == null);

            if (newProcStarted)
            {
                proc = Process.GetNewUniqueProcess(procObj);
                proc.ProgressText = "[" + proc.Id + "] Splitting cluster '" + GetKeywords(4, bowSpace) + "'";
                proc.ProgressPerc = 0;
                procObj.messages.Enqueue(new Message() { msg = "New process was created with id [" + proc.Id + "] which will split the cluster '" + GetKeywords(4, bowSpace) + "'.", title = "Splitting started", type = MessageType.Info });
            }

            // convert document ids to actual bow vectors
            IEnumerable<SparseVector<double>> bowsForClustering = docs.Select(docId => bowVectors[docId]);
            UnlabeledDataset<SparseVector<double>> bowsForClusteringDataset = new UnlabeledDataset<SparseVector<double>>(bowsForClustering);

            KMeansClusteringFast km = new KMeansClusteringFast(numOfChildren);
            km.Trials = 3; // number of repetitions of k-means clustering (&parallelization)
            km.Eps = 0.001; // convergence criterion value
            ClusteringResult result = km.Cluster(bowsForClusteringDataset);

            // add the new clusters as subclusters of the original cluster; the old ones and their
            // descendants leave allClust
            Stack<Cluster> oldClusters = new Stack<Cluster>(childs);
            // The stack walks the whole old subtree, so none of its ids stays in allClust.
            while (oldClusters.Count > 0)
            {
                Cluster old = oldClusters.Pop();
                Cluster _;
                allClust.TryRemove(old.clusterId, out _);
                old.childs.ForEach(oldClusters.Push);
            }
            childs.Clear();
            foreach(Latino.Model.Cluster child in result.Roots)
            {
                // A group with more than splitLimitMinDoc documents becomes a real cluster, and 0
                // disables the limit; with a limit of 5, a group of exactly 5 becomes a
                // placeholder.
                if (splitLimitMinDoc == 0 || child.Items.Count > splitLimitMinDoc)
                {
                    // Constructed before docs and centroid are set, so its color uses the counts
                    // of the siblings added before it and a width of one document.
                    Cluster c = new Cluster(this, allClust);
                    c.centroid = child.ComputeCentroid(bowsForClusteringDataset, CentroidType.NrmL2);
                    // docs is unchanged since the dataset was built, so ElementAt walks it in the
                    // same order and turns a dataset index back into a document id.
                    c.docs = new HashSet<int>(child.Items.Select((idInCluster) => docs.ElementAt(idInCluster)));
                    childs.Add(c);
                }
                else
                {
                    Cluster clus = new Cluster(this, allClust, "empty");
                    clus.docs = new HashSet<int>();
                    clus.docs.Add(child.Items.Count);
                    childs.Add(clus);
                }
            }

            // levels represents the number of recursive calls; placeholders hold a count, not
            // documents, so they are not split
            if (levels > 1)
            {
                // Recursion passes proc along, so the whole split reports under one Process.
                foreach (Cluster child in childs.Where((child) => !child.clusterId.StartsWith("empty")))
                {
                    child.Split(alg, numOfChildren, levels - 1, splitLimitMinDoc, bowSpace, bowVectors, allClust, procObj, proc);
                }
            }

            if (newProcStarted)
            {
                proc.ProgressText += " (Done)";
                proc.ProgressPerc = 100;
            }
        }

        /// <summary>
        /// Asks the BowSpace for a string of num keywords drawn from this cluster's centroid.
        /// </summary>
        public String GetKeywords(int num,BowSpace bowSpace)
        {
            return bowSpace.GetKeywordsStr(centroid, num);
        }

        /// <summary>
        /// Builds this cluster's entry and, depth first, the entries of all its children; hierId is
        /// the parent's path, to which this cluster's id is appended.
        /// </summary>
        public ClusterVis GetVisData(BowSpace bowSpace,String hierId)
        {
            List<ClusterVis> childsVisData = childs.Select((child) => child.GetVisData(bowSpace,hierId+"-"+clusterId)).ToList();

            int emptyInClus = docs.Count;
            foreach (Cluster child in childs)
                emptyInClus -= child.docs.Count;

            // Placeholders report their stored count as docCount and one unit of sizeEqualDist.
            if (clusterId.StartsWith("empty"))
                return new ClusterVis() { id = "empty", name = "", docCount = docs.ElementAt(0), sizeEqualDist = 1, };
            
            // sizeDistribWhite should not be used - it's just a wrong estimation
            return new ClusterVis() {
                name = GetKeywords(4, bowSpace),
                keywords = GetKeywords(20, bowSpace),
                docCount = docs.Count,
                sizeDistribWhite = docs.Count,
                sizeEqualDist = childs.Count == 0 ? 1 : childsVisData.Sum((cv) => cv.id != "empty" ? cv.sizeEqualDist : 0), 
                id = clusterId,
                hierId = hierId+"-"+clusterId,
                children = childsVisData.ToArray(),
                numSubClasses = childsVisData.Count == 0 ? 1 : 1+childsVisData.Sum((cv) => cv.numSubClasses),
                percentParent = (parent!=null?((double)docs.Count / parent.docs.Count):1)*100,
                color = ColorTranslator.ToHtml(color),
                };
        }
    }

    // EXTENSION CLASS FOR PROCESS TO BE ABLE TO REPORT CURRENT PROGRESS OF RUNNING OPERATIONS
    public class Process
    {
        private String id;
        /// <summary>
        /// Guards every write and the read-and-clear in GetProgressMessage; progressChanged is
        /// cleared only when a message is handed out.
        /// </summary>
        private Object messageDataLock;
        private double progressPerc;               // real data - current percentage progress of operation
        private String progressText;                    // real data - text with current progress operation
        private bool progressChanged;                   // real data - flag that notes new value of progress

        /// <summary>
        /// cancel is a request and canceled is its completion; both only go from false to true, and
        /// each change sets canceledChanged.
        /// </summary>
        private bool cancel;
        private bool canceled;
        private bool canceledChanged;

        /// <summary>
        /// progressChanged starts true, so the first GetProgressMessage reports the new process.
        /// </summary>
        public Process(String id)
        {
            this.id = id;
            this.progressPerc = 0.0;
            this.progressChanged = true;
            this.messageDataLock = new Object();
            cancel = false;
            canceled = false;
            canceledChanged = false;
        }
        public String Id
        {
            get { return id; }
        }
        public double ProgressPerc
        {
            get
            {
                return progressPerc;
            }
            set
            {
                lock (messageDataLock)
                {
                    progressPerc = value;
                    // Only the upper bound is clamped: 150 becomes 100, while negative values pass
                    // unchanged.
                    if (progressPerc > 100.0)
                        progressPerc = 100.0;
                    progressChanged = true;
                }
            }
        }
        public String ProgressText
        {
            get
            {
                // Without explicit text, a default is built, e.g. "Process [0042]: 37.50% done";
                // the cancel state is appended in both cases.
                String text = progressText;
                if (progressText == null)
                    text = "Process [" + id + "]: " + progressPerc.ToString("0.00") + "% done";

                if (canceled)
                    text += " (canceled)";
                else if (cancel)
                    text += " (cancelation pending)";

                return text;
            }
            set
            {
                lock (messageDataLock)
                {
                    progressText = value;
                    progressChanged = true;
                }
            }
        }
        public bool Cancel
        {
            get { return cancel; }
            set
            {
                lock (messageDataLock)
                    if (!cancel && value)
                    {
                        cancel = true;
                        canceledChanged = true;
                    }
            }
        }
        public bool Canceled
        {
            get { return canceled; }
            set
            {
                lock (messageDataLock)
                    if (!canceled && value)
                    {
                        canceled = true;
                        canceledChanged = true;
                    }
            }
        }

        public bool MessageDataChanged
        {
            get
            {
                return progressChanged || canceledChanged;
            }
        }

        /// <summary>
        /// Returns null when nothing has changed since the last call; otherwise clears both flags
        /// under the lock and returns a snapshot, so each change is reported once.
        /// </summary>
        public object GetProgressMessage()
        {
            lock (messageDataLock)
            {
                if (!progressChanged && ! canceledChanged)
                    return null;

                progressChanged = false;
                canceledChanged = false;
                return new { id = this.id, percent = progressPerc, text = ProgressText, canceled = this.canceled };
            }
        }

        /// <summary>
        /// Draws four-digit ids from 0000 to 9999 until one is unused in procObj.processes, and
        /// registers the new Process under the same lock, so two callers cannot take the same id.
        /// </summary>
        public static Process GetNewUniqueProcess(ProcessingObjectTC procObj)
        {
            Process proc = null;

            while (proc == null)
            {
                String id = new Random().Next(10000).ToString("0000");

                lock (procObj.processes)
                {
                    if (procObj.processes.Any((procIn) => procIn.Id == id))
                        continue;

                    proc = new Process(id);
                    procObj.processes.Add(proc);
                }
            }

            return proc;
        }
    }


    // CLASSES THAT FORM THE INTERFACE LAYER TO JAVASCRIPT FUNCTION THAT CAN BE CALLED BY C# CODE
    public class Message
    {
        public MessageType type;
        public String msg;
        public String title;
    }
    public class Function
    {
        public String func;
        public Object args;
    }
}
