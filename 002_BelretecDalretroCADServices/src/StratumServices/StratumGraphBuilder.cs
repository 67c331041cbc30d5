using Autodesk.AutoCAD.Runtime;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Belretec.Dalretro.CADServices.StratumServices;
using Belretec.Dalretro.Domain;
using Application = System.Windows.Forms.Application;


namespace Belretec.Dalretro.CADServices.StratumServices
{
    /// <summary>
    /// Sorts weighted borehole links into per-stratum networks keyed by stratum name, then the
    /// network's Name.
    /// </summary>
    public class StratumGraphBuilder
    {
        private SubsurfaceGraph _workAreaGraph;
        
        /// <summary>
        /// Stratum named counter.
        /// </summary>
        private Dictionary<string, int> _stratumGraphCtr = new Dictionary<string, int>();

        /// <summary>
        /// Dictionary for sorting stratum graphs: 
        /// key = stratum name
        /// value = dictionary of stratum graphs: 
        ///     key = StratumGraph.Name, 
        ///     value = StratumGraph
        /// </summary>
        private Dictionary<string, Dictionary<string, StratumGraph>> _stratumGraphCollection = 
            new Dictionary<string, Dictionary<string, StratumGraph>>();

        public StratumGraphBuilder(SubsurfaceGraph workAreaGraph)
        {
            _workAreaGraph = workAreaGraph;
        }

        /// <summary>
        /// A new flattened list is built on each read; changing that list does not change the
        /// collection.
        /// </summary>
        public List<StratumGraph> StratumGraphs
        {
            get
            {
                List<StratumGraph> result = new List<StratumGraph>();
                foreach (var item in _stratumGraphCollection.Values)
                {
                    foreach (StratumGraph stratumGraph in item.Values)
                    {
                        result.Add(stratumGraph);
                    }
                }

                return result;
            }
        }

        public List<StratumGraph> BuildStratumGraphs()
        {
            // Edges are processed in weight order, which decides which network an edge joins
            // first.
            var edgesFromGraph = _workAreaGraph.GetEdgesByWeight();

            var pm = new ProgressMeter();
            pm.Start("Building stratum data...");
            pm.SetLimit(edgesFromGraph.Count);

            foreach (SubsurfaceEdge se in edgesFromGraph)
            {
                pm.MeterProgress();
                // Keeps the form responsive during the long loop; this lets UI events run again in
                // the middle of the build.
                Application.DoEvents();

                // Get both nodes...
                var currentNode1 = se.Node1;
                var currentNode2 = se.Node2;

                // Iterate through unsorted stratum schemes in the current edge...
                if (se.strataScheme != null)
                {
                    // Each match pair links a layer in the first boring's list to a layer in the
                    // second's; the layer name and colour come only from the first list.
                    foreach (KeyValuePair<int, int> matchPair in se.strataScheme.MatchPairs)
                    {
                        // Get stratum definitions...
                        var stratumDefinition1 = se.strataScheme.StratumList1[matchPair.Key];
                        var stratumDefinition2 = se.strataScheme.StratumList2[matchPair.Value];

                        string name = stratumDefinition1.Name;
                        // Initialize sorting nodes for the unsorted schemes: Node 1 => StratumList 1, Node 2 => StratumList 2
                        var stratumNode1 = new StratumNode(currentNode1.XCoord, currentNode1.YCoord,
                            currentNode1.Civil3DPointNumber, currentNode1.BoringId, stratumDefinition1);
                        var stratumNode2 = new StratumNode(currentNode2.XCoord, currentNode2.YCoord,
                            currentNode2.Civil3DPointNumber, currentNode2.BoringId, stratumDefinition2);

                        // Initialize sorting edge...
                        var stratumEdge = new StratumEdge(stratumNode1, stratumNode2, se.Weight);

                        // Sort node pairs in stratum graphs...
                        //   => key: stratum name, value: stratum graph
                        if (!_stratumGraphCollection.ContainsKey(name))
                        {
                            // This stratum type doesn't exist yet in the graph collection
                            _stratumGraphCtr.Add(name, 1);
                            string id = name + "." + _stratumGraphCtr[name];
                            StratumGraph sg = new StratumGraph(id, stratumDefinition1.HatchStyle.HatchColor);
                            sg.InsertEdge(stratumEdge);
                            _stratumGraphCollection.Add(name, new Dictionary<string, StratumGraph>
																{
																	{ id, sg }
																});
                        }
                        else
                        {
                            // Other graphs of this stratum type exist in the graph collection, so check the connectivity
                            // of the newly identified edge to the existing list...
                            StratumGraph selectedGraph = null;

                            // Collection of graphs merged into the selected graph, to be removed afterwards...
                            List<string> matchedNameList = new List<string>();
                            // Always true at this point, because the outer branch has already
                            // checked the key.
                            if (_stratumGraphCollection.ContainsKey(name))
                            {
                                // Values of this dictionary are not changed inside the loop;
                                // merged graphs are removed only after it ends.
                                foreach (StratumGraph item in _stratumGraphCollection[name].Values)
                                {
                                    // Check node-graph matches, connectivity
                                    var item1 = item.GetNode(stratumNode1.GraphNodeId);
                                    var item2 = item.GetNode(stratumNode2.GraphNodeId);

                                    // Determine whether current edge matches the current graph...
                                    if (item1 != null && item1.TopElevation == stratumNode1.TopElevation ||
                                        item2 != null && item2.TopElevation == stratumNode2.TopElevation)
                                    {
                                        if (selectedGraph == null)
                                        {
                                            // First matching graph: select it and add the edge
                                            selectedGraph = item;
                                            item.InsertEdge(stratumEdge);
                                        }
                                        else
                                        {
                                            // Further matching graph: append it to the selected graph
                                            selectedGraph.Append(item);
                                            if (!matchedNameList.Contains(item.Name))
                                            {
                                                matchedNameList.Add(item.Name);
                                            }
                                        }

                                    }
                                }
                            }

                            // Eliminate merged graphs...
                            foreach (var rName in matchedNameList)
                            {
                                _stratumGraphCollection[name].Remove(rName);
                            }

                            if (selectedGraph == null)
                            {
                                // No match: create new stratum graph, add edge
                                string selectedGraphName = name + "." + (++_stratumGraphCtr[name]);
                                selectedGraph = new StratumGraph(selectedGraphName, stratumDefinition1.HatchStyle.HatchColor);
                                selectedGraph.InsertEdge(stratumEdge);
                                _stratumGraphCollection[name].Add(selectedGraphName, selectedGraph);
                            }
                        }
                    }
                }
            }

            pm.Stop();
            pm.Dispose();

            // Setup face generation...
            foreach (Dictionary<string, StratumGraph> dictionary in _stratumGraphCollection.Values)
            {
                foreach (StratumGraph sg in dictionary.Values)
                {
                    // Generate faces for stratum graphs...
                    sg.GenerateFaces();
                }
            }

            // Remove extraneous edges from graphs before separating out disjunct sub-graphs...
            foreach (var dictionary in _stratumGraphCollection.Values)
            {
                foreach (var stratumGraph in dictionary.Values)
                {
                    // This must happen before the split, or stray edges could join parts that are
                    // otherwise separate.
                    stratumGraph.RemoveOrphanedNodesAndEdges();
                }
            }

            // Eliminate disjunct sub-graphs...
            foreach (var dictionary in _stratumGraphCollection.Values)
            {
                List<string> subGraphRemoveQueue = new List<string>();
                List<StratumGraph> subGraphAddList = new List<StratumGraph>();
                foreach (var stratumGraph in dictionary.Values)
                {
                    // An empty result means the network is connected and stays as it is.
                    var subGraphs = stratumGraph.GetDisjunctSubGraphs();
                    if (subGraphs.Count > 0)
                    {
                        // Add parent to remove queue...
                        subGraphRemoveQueue.Add(stratumGraph.Name);

                        // Add to the subGraphAddList...
                        int count = 0;
                        foreach (var subGraph in subGraphs)
                        {
                            // A part of "Sand.2" becomes "Sand.2.1", "Sand.2.2" and so on, so it
                            // does not clash with its siblings.
                            subGraph.Name = subGraph.Name + "." + (++count);
                            subGraphAddList.Add(subGraph);
                        }
                    }
                }

                // Eliminate the stratum graphs that were splintered into disjunct subgraphs...
                foreach (string key in subGraphRemoveQueue)
                {
                    dictionary.Remove(key);
                }

                // Add subgraph list to the collection...
                foreach (StratumGraph subGraph in subGraphAddList)
                {
                    dictionary.Add(subGraph.Name, subGraph);
                }
            }


            // Build list of stratum graphs with contiguity...
            string unsafePathChars = new string(Path.GetInvalidFileNameChars());
            // Matches any single character that is not allowed in a file name; each one becomes
            // "_".
            Regex rxUnsafePathChars = new Regex(string.Format("[{0}]", Regex.Escape(unsafePathChars)));
            List<StratumGraph> result = new List<StratumGraph>();
            foreach (Dictionary<string, StratumGraph> collection in _stratumGraphCollection.Values)
            {
                foreach (StratumGraph stratumGraph in collection.Values)
                {
                    // Networks with no faces are dropped, since they cannot form a surface.
                    if (stratumGraph.FaceCount > 0)
                    {
                        // Renaming here does not update the dictionary keys, so the stored key and
                        // Name can differ.
                        stratumGraph.Name = rxUnsafePathChars.Replace(stratumGraph.Name, "_");
                        result.Add(stratumGraph);
                    }
                }
            }

            return result;
        }
    }
}
