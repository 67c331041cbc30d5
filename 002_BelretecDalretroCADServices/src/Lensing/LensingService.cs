/*
 * Builds Civil 3D TIN "lens" surfaces, a top and a base for each occurrence of a chosen geological
 * stratum, from the borehole nodes of a graph. The full constructor builds the master graph once
 * through GraphService. GenerateLensSurfaces then works on a copy of that graph. For each stratum
 * it loads every node's intervals, tilts them for inclined holes and turns each node that has the
 * stratum into Lens definitions. Each definition holds a ring of boundary nodes, made from
 * midpoints toward neighbours, triangle centroids and fill points around border corners. The
 * surfaces are built from these rings with breaklines and a clip boundary. _topSurface is set at
 * the start of GenerateLensSurfaces and is sampled for ground elevation by every node calculator.
 * The settings, stopwatch, status dialog and graph exist only after the six-argument constructor.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using System;
using System.Collections.Generic;
using System.Linq;
using AecGeometry = Autodesk.AutoCAD.Geometry;
using Acad = Autodesk.AutoCAD.DatabaseServices;
using Belretec.Dalretro.CADServices.Dialogs;
using System.Diagnostics;
using System.Windows.Forms;
using Belretec.Dalretro.Domain;
using Belretec.Dalretro.CADServices.ValueObjects;
using GeometryExtensions;

namespace Belretec.Dalretro.CADServices.Lensing
{
	public class LensingService
	{
		//private fields
		AcadDocumentService _docService;
		private LandServices _landServices;
		/// <summary>
		/// Ground surface looked up by name at the start of GenerateLensSurfaces. When it is
		/// non-null, every Calculate*Node method samples ground elevation from it at the new node's
		/// XY. When null, they fall back to averaged or copied stratum ground values.
		/// </summary>
		private Autodesk.Civil.DatabaseServices.TinSurface _topSurface;
		/// <summary>
		/// Resolved in both constructors, so CreateLensBoundaryPolyline can put every boundary
		/// polyline on the "GM - Lens Boundary" layer.
		/// </summary>
		private ObjectId _lensBoundaryPolylineLayerId;
		/// <summary>
		/// Set only by the six-argument constructor. BuildLensDefinitions, GenerateLensSurfaces and
		/// the node calculators all read it, so those paths need that constructor.
		/// </summary>
		private BuildLensSurfaceSettings _buildSettings;
		/// <summary>
		/// Owns the master graph. Its EdgeLookup is read directly in BuildLensDefinitions to find
		/// the edges between a lens centre and its neighbours.
		/// </summary>
		private GraphService _graphService;
		/// <summary>
		/// The stopwatch and status dialog are used only to write timed progress lines in
		/// GenerateLensSurfaces.
		/// </summary>
		private Stopwatch _stopwatch;
		private TimeSpan _elapsedTime;
		private StatusDialog _statusDiag;
		private ObjectId _featureLineStyleId = ObjectId.Null;
		/// <summary>
		/// Largest angular step, in degrees, between extension nodes placed around a border lens
		/// centre. CalculateExtensionNodes converts it to radians. Example: a 90° gap gives
		/// ceil(90/45)=2 steps of 45°, so one extension node is placed at 45°.
		/// </summary>
		private double maximumFillAngle = 45.0; //degrees

		/// <summary>
		/// Chooses how BuildLensSurface clips a surface. With Points, the ring's 3D points go
		/// straight into AddBoundaries. With Polylines, a closed Polyline is appended to the
		/// drawing and its ObjectId is passed instead. GenerateLensSurfaces uses Points.
		/// </summary>
		enum SurfaceBoundaryMethod
		{
			Points,
			Polylines,
		}

		/// <summary>
		/// Light constructor that sets only the document, land services and layer. This is enough
		/// for RemoveEmptySurfaceFolders, but GenerateLensSurfaces needs the settings, timing,
		/// dialog and graph fields that only the other constructor sets.
		/// </summary>
		public LensingService(LandServices landServices)
		{
			_docService = landServices.DocService;
			_landServices = landServices;
			_lensBoundaryPolylineLayerId = _docService.GetLayerId("GM - Lens Boundary", true);
		}

		/// <summary>
		/// Full constructor. The master graph is built once here from all boreholes, and each
		/// GenerateLensSurfaces run then works on a copy of it.
		/// </summary>
		public LensingService(
			LandServices landServices, 
			List<Borehole> allBoreholes, 
			BuildLensSurfaceSettings buildSettings,
			Stopwatch stopwatch,
			StatusDialog statusDiag
		)
		{
			_docService = landServices.DocService;
			_landServices = landServices;
			_lensBoundaryPolylineLayerId = _docService.GetLayerId("GM - Lens Boundary", true);
			_stopwatch = stopwatch;
			_statusDiag = statusDiag;
			_buildSettings = buildSettings;
			
			_graphService = new GraphService(landServices, allBoreholes, buildSettings);
			// Must run before anything reads MasterGraph; GenerateLensSurfaces copies it and
			// BuildLensDefinitions looks up its edges.
			_graphService.CreateMasterGraph();
		}

		/// <summary>
		/// Produces one Lens per interval of the named stratum in this node, since a borehole can
		/// cross the same stratum more than once. Each neighbour in LinkedNodes is then attached to
		/// every lens as one or more bounding nodes. Finally each lens gets its BoundaryNodes ring:
		/// a middle or insert node toward each neighbour, a face node between consecutive
		/// neighbours, and extension nodes across gaps on the graph border. A node with no matching
		/// interval yields no lenses.
		/// </summary>
		private List<Lens> BuildLensDefinitions(Node node, string stratumName)
		{
			//Create a lens structure for the given node and stratum
			List<Lens> lensDefinitions = new List<Lens>();
			IEnumerable<StratumDefinition> stratumDefinitions = node.Strata.Where(o => o.Name == stratumName);
			foreach (StratumDefinition stratumDefinition in stratumDefinitions)
			{
				// The interval is set on the node returned by GetCopy, and that node becomes the
				// lens's CenterNode.
				Node trimmedNode = node.GetCopy(true);
				trimmedNode.StratumDefinitionForLensing = stratumDefinition;
				lensDefinitions.Add(new Lens(trimmedNode));
			}

			//Add linked neighboring nodes
			for (int linkIndex = 0; linkIndex < node.LinkedNodes.Count; linkIndex++)
			{
				Node linkedNode = node.LinkedNodes[linkIndex];
				IEnumerable<StratumDefinition> linkedStratumDefinitions = linkedNode.Strata.Where(o => o.Name == stratumName);
				List<StratumDefinition> linkedStratumDefinitionsList = linkedStratumDefinitions.ToList();
				// Snapshot of each lens's bounding-node count before this neighbour is processed.
				// The check after matching compares against it to find lenses this neighbour did
				// not reach.
				List<int> countsBeforeLink = lensDefinitions.Select(o => o.BoundingStratumNodes.Count).ToList();
				// When the neighbour has exactly as many intervals of the stratum as there are
				// lenses, they are paired by list position: the i-th interval goes to the i-th
				// lens. Otherwise each neighbour interval is matched to the nearest lens.
				if (lensDefinitions.Count == linkedStratumDefinitionsList.Count)
				{
					for (int i = 0; i < lensDefinitions.Count; i++)
					{
						Node trimmedNode = linkedNode.GetCopy(true);
						trimmedNode.StratumDefinitionForLensing = linkedStratumDefinitionsList[i];
						lensDefinitions[i].BoundingStratumNodes.Add(trimmedNode);
					}
				}
				else
				{
					foreach (StratumDefinition linkedStratum in linkedStratumDefinitionsList)
					{
						Node trimmedNode = linkedNode.GetCopy(true);
						trimmedNode.StratumDefinitionForLensing = linkedStratum;
						// Each neighbour interval joins the lens whose centre is closest, by top
						// depth or by top elevation depending on MatchStrataBy. Example: lens
						// centres at depths 2 and 10 and an interval at 8 give differences 6 and
						// 2, so it goes to the second lens. OrderBy is stable, so ties go to the
						// earlier lens. One lens can receive several intervals from the same
						// neighbour.
						if (_buildSettings.MatchStrataBy == ApplicationSettings.MatchStrataMethod.Depth)
						{
							lensDefinitions.Select(o => (Math.Abs(o.CenterNode.TopDepth - linkedStratum.TopDepth), o)).OrderBy(o => o.Item1).First().o.BoundingStratumNodes.Add(trimmedNode);
						}
						else
						{
							lensDefinitions.Select(o => (Math.Abs(o.CenterNode.StratumDefinitionForLensing.TopElevation - linkedStratum.TopElevation), o)).OrderBy(o => o.Item1).First().o.BoundingStratumNodes.Add(trimmedNode);
						}
					}
				}

				//Add a node copy to each lens (if not already existing)
				foreach (Lens lensDefinition in lensDefinitions)
				{
					// Each pass of the link loop must give every lens at least one bounding node
					// from this neighbour, so the bounding nodes follow LinkedNodes order. A
					// lens that got no matching stratum from this neighbour gets a plain copy
					// whose StratumDefinitionForLensing is left unset, which later sends it to
					// CalculateInsertNode instead of CalculateMiddleNode.
					if (lensDefinition.BoundingStratumNodes.Count == countsBeforeLink[lensDefinitions.IndexOf(lensDefinition)])
					{
						lensDefinition.BoundingStratumNodes.Add(linkedNode.GetCopy(true));
					}
				}
			}

			//Create boundary nodes
			foreach (Lens lensDefinition in lensDefinitions)
			{
				//Create inserted nodes
				List<Node> insertNodes = new List<Node>();
				// A bounding node carrying an interval gives a middle node halfway along the link,
				// averaging both intervals. A bounding node without one gives an insert node at
				// LensExtensionPercent of the way, with zero thickness, so the lens pinches out
				// toward that neighbour.
				foreach (Node linkedStratum in lensDefinition.BoundingStratumNodes)
				{
					Node insertNode;
					if (linkedStratum.StratumDefinitionForLensing != null)
					{
						insertNode = CalculateMiddleNode(lensDefinition.CenterNode, linkedStratum, _buildSettings.LensExtensionPercent, NodeElevationCalculationMethod.CopyStratumDepth);
					}
					else
					{
						insertNode = CalculateInsertNode(lensDefinition.CenterNode, linkedStratum, _buildSettings.LensExtensionPercent, NodeElevationCalculationMethod.CopyStratumDepth);
					}
					insertNodes.Add(insertNode);
				}

				//Create other boundary nodes (axis + plan + extensions)
				List<Node> extendNodes = new List<Node>();
				// Starting with the last insert node as "previous" makes the first pass handle the
				// pair (last, first), which closes the ring.
				Node prevNode = insertNodes.Last();
				// Insert and middle nodes take the neighbour's Id, so "centre,neighbour" names the
				// graph edge between them. EdgeLookup stores each edge under one order only, so
				// the reverse key is tried when the first lookup fails.
				_graphService.MasterGraph.EdgeLookup.TryGetValue($"{lensDefinition.CenterNode.Id},{prevNode.Id}", out Edge prevEdge);
				if (prevEdge == null)
				{
					_graphService.MasterGraph.EdgeLookup.TryGetValue($"{prevNode.Id},{lensDefinition.CenterNode.Id}", out prevEdge);
				}
				
				foreach (Node nextNode in insertNodes)
				{
					_graphService.MasterGraph.EdgeLookup.TryGetValue($"{lensDefinition.CenterNode.Id},{nextNode.Id}", out Edge nextEdge);
					if (nextEdge == null)
					{
						_graphService.MasterGraph.EdgeLookup.TryGetValue($"{nextNode.Id},{lensDefinition.CenterNode.Id}", out nextEdge);
					}

					// Returns null when the two edges share no triangle face. In that case no
					// centroid node is placed between these two neighbours.
					Node middleNode = CalculateFaceNode(prevEdge, nextEdge, prevNode, nextNode, NodeElevationCalculationMethod.CopyStratumDepth);
					if (middleNode != null)
					{
						extendNodes.Add(middleNode);
					}

					// Both edges run between border nodes, so the gap between them faces outside
					// the graph. It is filled with extension nodes at a fixed radius so the lens
					// does not end in a straight cut.
					if (prevEdge.Node1.IsBorderNode && prevEdge.Node2.IsBorderNode && nextEdge.Node1.IsBorderNode && nextEdge.Node2.IsBorderNode)
					{
						//Add extensions
						List<Node> extensionNodes = CalculateExtensionNodes(lensDefinition.CenterNode, prevEdge, nextEdge, prevNode, nextNode, NodeElevationCalculationMethod.CopyStratumDepth);
						extendNodes.AddRange(extensionNodes);
						
						//Remove overlapping nodes
						List<IGrouping<Point2d, Node>> dupNodes = extendNodes.GroupBy(o => o.TopLocation).Where(o => o.Count() > 1).ToList();
						foreach (IGrouping<Point2d, Node> dupNode in dupNodes)
						{
							bool isFirst = true;
							foreach (Node dup in dupNode)
							{
								if (isFirst)
								{
									isFirst = false;
								}
								else
								{
									extendNodes.Remove(dup);
								}
							}
						}
					}
					
					
					// Ring order for each neighbour is: the face node toward the previous
					// neighbour, any extensions, then the neighbour's own insert or middle node.
					// BuildLensSurface and CreateLensBoundaryPolyline depend on this order.
					extendNodes.Add(nextNode);
					prevNode = nextNode;
					prevEdge = nextEdge;
				}
				lensDefinition.BoundaryNodes = extendNodes;
			}
			return lensDefinitions;
		}

		public void GenerateLensSurfaces(EscapeKeyFilter filter = null)
		{
			//Create the lens surface folder if one doesn't exist yet, otherwise open it
			Folder lensingFolder = _landServices.GetOrCreateGeotechModelerLensSurfaceFolder(true);
			// The lensing folder is opened for write because stratum subfolders are created under
			// it below.
			lensingFolder.UpgradeOpen();
			_topSurface = _landServices.GetSurface(_buildSettings.TopSurfaceName);
			
			TimeSpan lastElapsedTime = _stopwatch.Elapsed;
			_statusDiag.AddStatusText($"Removing existing stratum surfaces...");
			// Only lens surfaces of the strata being rebuilt are erased first, so a rerun replaces
			// them and leaves the surfaces of other strata alone.
			DeleteExistingSurfaces(_buildSettings.StratumNames, lensingFolder);
			// The graph returned by GetCopy is the one whose nodes get reloaded and tilted per
			// stratum, and it is disposed at the end. BuildLensDefinitions still reads MasterGraph
			// only for its edges.
			Graph masterGraph = _graphService.MasterGraph.GetCopy();
			_statusDiag.AddStatusText($" ({(_stopwatch.Elapsed - lastElapsedTime).TotalSeconds:0.00} sec)\r\n");
			
			//For each stratum, generate lenses
			lastElapsedTime = _stopwatch.Elapsed;
			_statusDiag.AddStatusText($"Building stratum surfaces...\r\n");
			foreach (string stratumName in _buildSettings.StratumNames)
			{
				_statusDiag.AddStatusText($"    {stratumName}");
				string groupName = $"GM - Lens - {stratumName}";
				GeologyHatchStyle hatchStyle = null;

				//Apply current geology definitions for the given stratum
				foreach (Node node in masterGraph.NodeLookup.Values)
				{
					node.LoadStrata(_buildSettings.GeologyField, stratumName);
					node.StratumDefinitionForLensing = node.Strata.FirstOrDefault();
					AdjustNodeForAzimuthAndInclination(node);

					if (hatchStyle == null && node.StratumDefinitionForLensing != null)
					{
						hatchStyle = node.StratumDefinitionForLensing.HatchStyle;
					}
				}
				
				//Create lenses
				IEnumerable<Node> boundingStrataNodes = masterGraph.NodeLookup.Values
					.Where(o => o.Strata.Count > 0);

				Folder surfaceFolder = _landServices.GetOrCreateSurfaceFolder(stratumName, true, lensingFolder);
				surfaceFolder.UpgradeOpen();
				
				foreach (Node stratumNode in boundingStrataNodes)
				{
					List<Lens> lensDefinitions = BuildLensDefinitions(stratumNode, stratumName);
					if (lensDefinitions.Count == 0)
					{
						continue;
					}

					//Create a surface for the current lenses
					string topSurfaceStyleName = $"{groupName} - top";
					// Top and base styles are looked up by name and reused. A missing style is
					// created as a copy of "GM - Stratum" tinted with the stratum's hatch colour.
					SurfaceStyle topSurfaceStyle = _landServices.GetSurfaceStyle(topSurfaceStyleName ?? "");
					if (topSurfaceStyle == null)
					{
						topSurfaceStyle = _landServices.CopyStratumSurfaceStyle("GM - Stratum", topSurfaceStyleName, hatchStyle.HatchColor, true);
					}

					string baseSurfaceStyleName = $"{groupName} - base";
					SurfaceStyle baseSurfaceStyle = _landServices.GetSurfaceStyle(baseSurfaceStyleName);
					if (baseSurfaceStyle == null)
					{
						baseSurfaceStyle = _landServices.CopyStratumSurfaceStyle("GM - Stratum", baseSurfaceStyleName, hatchStyle.HatchColor, true);
					}

					foreach (Lens lensDefinition in lensDefinitions)
					{
						// The text before " > " is the group name that DeleteExistingSurfaces
						// matches on a later run.
						string surfaceName = $"{groupName} > {stratumNode.BoringId}";
						// The base and the top are separate TIN surfaces built from the same ring.
						// The base uses bottom locations and elevations, the top uses top ones.
						BuildLensSurface($"{surfaceName}_base", lensDefinition, SurfaceBoundaryMethod.Points, surfaceFolder, false, baseSurfaceStyle);
						BuildLensSurface($"{surfaceName}_top", lensDefinition, SurfaceBoundaryMethod.Points, surfaceFolder, true, topSurfaceStyle);
						
						if (_buildSettings.ShowLensPolylines)
						{
							CreateLensBoundaryPolyline(lensDefinition);
						}
					}
				}
				_statusDiag.AddStatusText($" ({(_stopwatch.Elapsed - lastElapsedTime).TotalSeconds:0.00} sec)\r\n");
				lastElapsedTime = _stopwatch.Elapsed;
				

				// Cancellation is checked once per stratum, after its surfaces are built. DoEvents
				// lets the key filter see the Escape key. Answering Yes throws
				// CancelRequestedException and leaves the surfaces already built. Answering No
				// clears the flag and goes on to the next stratum.
				if (filter != null)
				{
					Application.DoEvents();

					if (filter.Canceled)
					{
						DialogResult cancelResult = MessageBox.Show("Cancel?", "", MessageBoxButtons.YesNo);
						if (cancelResult == DialogResult.Yes)
						{
							throw new CancelRequestedException();
						}
						filter.Canceled = false;
					}
				}
			}
			_statusDiag.AddStatusText($"\r\nTask completed - ({_stopwatch.Elapsed.TotalSeconds:0.00} sec)\r\n");
			masterGraph.Dispose();
		}

		/// <summary>
		/// Chains unordered 2D edges into closed polylines. It repeatedly takes the unused edge
		/// whose nearer endpoint lies within 0.1 of the current chain end, turning the edge around
		/// when its end point is the closer one. When no edge is that close, a new ring starts from
		/// the next unused edge. Empty input makes First throw. Each polyline is registered with
		/// ObjectDisposer.
		/// </summary>
		private List<Polyline> CreateLensAreaBoundaryPlines2d(IEnumerable<LensEdge2d> boundaryEdges)
		{
			List<LensEdge2d> boundaryEdgesList = boundaryEdges.ToList();
			LensEdge2d firstEdge = boundaryEdgesList.First();
			boundaryEdgesList.Remove(firstEdge);
			Point2d lastPoint = firstEdge.EndPoint;
			
			List<List<Point2d>> pointsList = new List<List<Point2d>>();
			List<Point2d> pointList = new List<Point2d>() { firstEdge.StartPoint, firstEdge.EndPoint };
			pointsList.Add(pointList);

			do
			{
				LensEdge2d closestEdge = null;
				double closestDist = 0.0;
				Point2d closestPointStart = Point2d.Origin;
				Point2d closestPointEnd = Point2d.Origin;
				foreach (LensEdge2d edge in boundaryEdgesList)
				{
					double dist = lastPoint.GetDistanceTo(edge.StartPoint);
					if (closestEdge == null || dist < closestDist)
					{
						closestEdge = edge;
						closestDist = dist;
						closestPointStart = edge.StartPoint;
						closestPointEnd = edge.EndPoint;
					}

					dist = lastPoint.GetDistanceTo(edge.EndPoint);
					if (dist < closestDist)
					{
						closestEdge = edge;
						closestDist = dist;
						closestPointStart = edge.EndPoint;
						closestPointEnd = edge.StartPoint;
					}
				}

				// Example: the chain ends at (0,0) and an edge runs from (5,5) to (0,0.05). Its
				// end point is 0.05 away, below 0.1, so (5,5) is appended and becomes the new
				// chain end.
				if (closestEdge != null && closestDist < 0.1)
				{
					firstEdge = closestEdge;
					boundaryEdgesList.Remove(firstEdge);
					lastPoint = closestPointEnd;
					pointList.Add(closestPointEnd);
				}
				else
				{
					if (boundaryEdgesList.Count > 0)
					{
						firstEdge = boundaryEdgesList.First();
						boundaryEdgesList.Remove(firstEdge);
						lastPoint = firstEdge.EndPoint;
						pointList = new List<Point2d>() { firstEdge.StartPoint, firstEdge.EndPoint };
						pointsList.Add(pointList);
					}
				}
			} while (boundaryEdgesList.Count > 0);

			List<Polyline> lensAreaBoundary = new List<Polyline>();
			foreach (List<Point2d> points in pointsList)
			{
				Polyline boundary = new Polyline();
				_docService.ObjectDisposer.Add(boundary);
				for (int i = 0; i < points.Count; i++)
				{
					boundary.AddVertexAt(i, points[i], 0.0, 0.0, 0.0);
				}
				boundary.Closed = true;
				boundary.ConstantWidth = 5.0;
				lensAreaBoundary.Add(boundary);
			}
			return lensAreaBoundary;
		}

		/// <summary>
		/// Same greedy chaining as the 2D version, but endpoints get their depth as Z. Distances
		/// and the 0.1 join tolerance therefore include depth differences. It returns the rings
		/// twice: as 2D polylines with Z dropped, and as closed 3D polylines through the same
		/// points. All of them are registered with ObjectDisposer.
		/// </summary>
		private (List<Polyline> plines, List<Polyline3d> pline3ds) CreateLensAreaBoundaryPlines(IEnumerable<LensEdge> boundaryEdges)
		{
			List<LensEdge> boundaryEdgesList = boundaryEdges.ToList();
			LensEdge firstEdge = boundaryEdgesList.First();
			boundaryEdgesList.Remove(firstEdge);
			Point3d scratchPoint;
			Point3d firstPoint = new Point3d(firstEdge.StartPoint.X, firstEdge.StartPoint.Y, firstEdge.StartPointDepth);
			Point3d lastPoint = new Point3d(firstEdge.EndPoint.X, firstEdge.EndPoint.Y, firstEdge.EndPointDepth);
			List<List<Point3d>> pointsList = new List<List<Point3d>>();
			List<Point3d> pointList = new List<Point3d>() { firstPoint, lastPoint };
			pointsList.Add(pointList);

			do
			{
				LensEdge closestEdge = null;
				double closestDist = 0.0;
				scratchPoint = Point3d.Origin;
				foreach (LensEdge edge in boundaryEdgesList)
				{
					Point3d startPoint = new Point3d(edge.StartPoint.X, edge.StartPoint.Y, edge.StartPointDepth);
					Point3d endPoint = new Point3d(edge.EndPoint.X, edge.EndPoint.Y, edge.EndPointDepth);
					double dist = lastPoint.DistanceTo(startPoint);
					if (closestEdge == null || dist < closestDist)
					{
						closestEdge = edge;
						closestDist = dist;
						scratchPoint = endPoint;
					}

					dist = lastPoint.DistanceTo(endPoint);
					if (dist < closestDist)
					{
						closestEdge = edge;
						closestDist = dist;
						scratchPoint = startPoint;
					}
				}

				if (closestEdge != null && closestDist < 0.1)
				{
					firstEdge = closestEdge;
					boundaryEdgesList.Remove(firstEdge);
					lastPoint = scratchPoint;
					pointList.Add(scratchPoint);
				}
				else
				{
					if (boundaryEdgesList.Count > 0)
					{
						firstEdge = boundaryEdgesList.First();
						boundaryEdgesList.Remove(firstEdge);
						firstPoint = new Point3d(firstEdge.StartPoint.X, firstEdge.StartPoint.Y, firstEdge.StartPointDepth);
						lastPoint = new Point3d(firstEdge.EndPoint.X, firstEdge.EndPoint.Y, firstEdge.EndPointDepth);
						pointList = new List<Point3d>() { firstPoint, lastPoint };
						pointsList.Add(pointList);
					}
				}
			} while (boundaryEdgesList.Count > 0);

			List<Polyline> lensAreaBoundary = new List<Polyline>();
			List<Polyline3d> lensAreaBoundary3d = new List<Polyline3d>();
			foreach (List<Point3d> points in pointsList)
			{
				Polyline boundary = new Polyline();
				_docService.ObjectDisposer.Add(boundary);
				for (int i = 0; i < points.Count; i++)
				{
					boundary.AddVertexAt(i, points[i].Convert2d(), 0.0, 0.0, 0.0);
				}
				boundary.Closed = true;
				lensAreaBoundary.Add(boundary);
			}
			
			foreach (List<Point3d> points in pointsList)
			{
				Point3dCollection pointCollection = new Point3dCollection(points.ToArray());
				Polyline3d boundary = new Polyline3d(Poly3dType.SimplePoly, pointCollection, true);
				_docService.ObjectDisposer.Add(boundary);
				lensAreaBoundary3d.Add(boundary);
			}
			return (lensAreaBoundary, lensAreaBoundary3d);
		}
		
		/// <summary>
		/// Creates the surface, tags it in XData as a lens with its style name, and adds one
		/// two-point breakline from the centre to each ring node. The ring nodes form a fan of
		/// spokes, so triangles follow the radial slope. The ring points then clip the surface
		/// data. The centre Z is ground elevation minus the interval depth, while ring Z comes from
		/// the nodes' stratum elevation properties.
		/// </summary>
		private TinSurface BuildLensSurface(string surfaceName, Lens lensDefinition, SurfaceBoundaryMethod boundaryMethod, Folder surfaceFolder, bool isTopSurface, SurfaceStyle surfaceStyle)
		{
			//Create the surface
			TinSurface surface = _landServices.CreateSurface(surfaceName, null);
			XDataRepository.SaveTinSurfaceProperties(_docService, surface, new GmSurfaceProperties(GmSurfaceType.Lens, surfaceStyle.Name));
			surface.StyleId = surfaceStyle.ObjectId;
			
			//Add the boundaries
			int polyVertexIdx = 0;
			List<Point3d> polygon = null;
			Polyline builtPolygon = null;
			
			// For Points the ring is only collected in memory. For Polylines a closed polyline is
			// appended to the drawing first so that its ObjectId can serve as the boundary.
			if (boundaryMethod == SurfaceBoundaryMethod.Points)
			{
				polygon = new List<Point3d>();
			}
			else
			{
				builtPolygon = new Polyline();
				_docService.AppendEntity(builtPolygon);
				builtPolygon.Closed = true;
			}
			
			Point3d firstPoint = isTopSurface
				? new Point3d(lensDefinition.CenterNode.TopLocation.X, lensDefinition.CenterNode.TopLocation.Y, lensDefinition.CenterNode.GroundElevation - lensDefinition.CenterNode.StratumDefinitionForLensing.TopDepth)
				: new Point3d(lensDefinition.CenterNode.BottomLocation.X, lensDefinition.CenterNode.BottomLocation.Y, lensDefinition.CenterNode.GroundElevation - lensDefinition.CenterNode.StratumDefinitionForLensing.BottomDepth);
			
			foreach (Node boundaryNode in lensDefinition.BoundaryNodes)
			{
				Point3d otherPoint = isTopSurface
					? new Point3d(boundaryNode.TopLocation.X, boundaryNode.TopLocation.Y, boundaryNode.StratumDefinitionForLensing.TopElevation)
					: new Point3d(boundaryNode.BottomLocation.X, boundaryNode.BottomLocation.Y, boundaryNode.StratumDefinitionForLensing.BottomElevation);

				surface.BreaklinesDefinition.AddStandardBreaklines(new Point3dCollection(new[] { firstPoint, otherPoint }), 100000.0, 100000.0, 100000.0, 0.0);
				
				if (boundaryMethod == SurfaceBoundaryMethod.Points)
				{
					polygon.Add(otherPoint);
				}
				else
				{
					builtPolygon.AddVertexAt(polyVertexIdx++, otherPoint.Convert2d(), 0.0, 0.0, 0.0);
				}
			}

			try
			{
				if (boundaryMethod == SurfaceBoundaryMethod.Points)
				{
					surface.BoundariesDefinition.AddBoundaries(new Point3dCollection(polygon.ToArray()), 100000.0, SurfaceBoundaryType.DataClip, true);
				}
				else
				{
					surface.BoundariesDefinition.AddBoundaries(new ObjectIdCollection(new[] { builtPolygon.ObjectId }), 100000.0, SurfaceBoundaryType.DataClip, false);
				}
			}
			catch (Exception)
			{
			}

			//Add the surface to the stratum folder
			surfaceFolder.AddEntity(surface.ObjectId);
			// AutoRebuild is set after breaklines, boundary and folder are in place, so the
			// surface rebuilds from the complete definition.
			surface.AutoRebuild = true;
			return surface;
		}
		
		/// <summary>
		/// Draws the lens ring at the top of the stratum on the lens boundary layer. The 2D variant
		/// drops vertex Z and places the whole polyline at the centre node's ground elevation. The
		/// 3D variant keeps each node's top elevation.
		/// </summary>
		private void CreateLensBoundaryPolyline(Lens lens)
		{
			Point3dCollection points = new Point3dCollection();
			foreach (Node boundaryNode in lens.BoundaryNodes)
			{
				Point3d otherPoint = new Point3d(boundaryNode.TopLocation.X, boundaryNode.TopLocation.Y, boundaryNode.StratumDefinitionForLensing.TopElevation);
				points.Add(otherPoint);
			}

			if (_buildSettings.LensBoundaryPolylineType == LensBoundaryPolylineType.Polyline2d)
			{
				Polyline boundary = new Polyline();
				_docService.AppendEntity(boundary);
				boundary.Closed = true;
				boundary.LayerId = _lensBoundaryPolylineLayerId;
				boundary.Elevation = lens.CenterNode.GroundElevation;
				for (int i = 0; i < points.Count; i++)
				{
					boundary.AddVertexAt(i, points[i].Convert2d(), 0.0, 0.0, 0.0);
				}
			}
			else
			{
				Polyline3d boundary = new Polyline3d(Poly3dType.SimplePoly, points, true);
				_docService.AppendEntity(boundary);
				boundary.LayerId = _lensBoundaryPolylineLayerId;
			}
		}
		
		/// <summary>
		/// Tilts a node's lensing interval for an inclined borehole. The top and bottom points on
		/// the vertical below the ground point are rotated about the X axis by (inclination − 90)°,
		/// then about the vertical by −azimuth. New plan locations and vertical depths are read
		/// back from the result. It returns unchanged when there is no interval, when azimuth is
		/// within 1e-6 of zero, or when inclination is not strictly between 0 and 180.
		/// </summary>
		private void AdjustNodeForAzimuthAndInclination(Node node)
		{
			//First adjust for azimuth and inclination
			if (node.StratumDefinitionForLensing == null || Math.Abs(node.Borehole.Azimuth) < 0.000001 || node.Borehole.Inclination <= 0 || node.Borehole.Inclination >= 180)
			{
				return;
			}
			
			Borehole borehole = node.Borehole;
			double groundElevation = borehole.Elevation;
			Point3d groundPoint = new Point3d(node.TopLocation.X, borehole.Location.Y, groundElevation);

			// Example: inclination 60 gives a −30° rotation. A point 10 below ground moves to Y
			// offset −5 and Z −8.66, so its depth becomes 8.66 and its plan position shifts by 5
			// before the azimuth rotation. Inclination 90 gives no rotation.
			Matrix3d matrixIncl = Matrix3d.Rotation((borehole.Inclination - 90.0) * Math.PI / 180.0, Vector3d.XAxis, groundPoint);
			StratumDefinition stratum = node.StratumDefinitionForLensing;
			Point3d topPoint = new Point3d(groundPoint.X, groundPoint.Y, stratum.TopElevation);
			Point3d topPointTransformedIncl = topPoint.TransformBy(matrixIncl);
			Point3d bottomPoint = new Point3d(groundPoint.X, groundPoint.Y, stratum.BottomElevation);
			Point3d bottomPointTransformedIncl = bottomPoint.TransformBy(matrixIncl);
			
			Matrix3d matrixAzm = Matrix3d.Rotation(-borehole.Azimuth * Math.PI / 180.0, Vector3d.ZAxis, groundPoint);
			Point3d topPointTransformedIAzm = topPointTransformedIncl.TransformBy(matrixAzm);
			Point3d bottomPointTransformedAzm = bottomPointTransformedIncl.TransformBy(matrixAzm);

			double adjustedTopDepth = groundElevation - topPointTransformedIAzm.Z;
			double adjustedBottomDepth = groundElevation - bottomPointTransformedAzm.Z;
			
			// Top and bottom locations are set separately because a tilted interval has a
			// different plan position at its top and base. BuildLensSurface uses BottomLocation
			// for the base surface.
			node.TopLocation = topPointTransformedIAzm.Convert2d();
			node.BottomLocation = bottomPointTransformedAzm.Convert2d();
			node.TopDepth = adjustedTopDepth;
			node.BottomDepth = adjustedBottomDepth;
		}

		/// <summary>
		/// Builds one outline for a group of nodes from the boundary node collections each node
		/// generates. A single node returns its first collection. Otherwise the chain starts from
		/// the first node's first collection and keeps appending the unused collection whose nearer
		/// end is closest to the chain's last node. A collection is reversed when its last node is
		/// the nearer end.
		/// </summary>
		private List<Node> CalculateBoundaryForGraphNodes(List<Node> group)
		{
			//Create boundary for the group of nodes
			List<Node> boundaryNodes = new List<Node>();
			List<BoundaryNodeCollection> nodeCollections = new List<BoundaryNodeCollection>();
			foreach (Node node in group)
			{
				node.GenerateBoundaryNodes(0.0, _docService);
				if (node.BoundaryNodes.Count > 0)
				{
					nodeCollections.AddRange(node.BoundaryNodes);
				}
			}

			if (group.Count == 1)
			{
				boundaryNodes = group.First().BoundaryNodes.First();
				return boundaryNodes;
			}
			
			List<BoundaryNodeCollection> usedNodeCollections = new List<BoundaryNodeCollection>();
			List<BoundaryNodeCollection> remainingNodeCollections = new List<BoundaryNodeCollection>(nodeCollections);

			BoundaryNodeCollection startNodeCollection = group.First().BoundaryNodes.First();
			boundaryNodes.AddRange(startNodeCollection);
			usedNodeCollections.Add(startNodeCollection);
			remainingNodeCollections.Remove(startNodeCollection);

			do
			{
				Node lastNode = boundaryNodes.Last();
				double lastMinLineDist = 0.0;
				BoundaryNodeCollection lastNodeCollection = null;
				foreach (BoundaryNodeCollection nodeCollection in nodeCollections.ToList())
				{
					if (usedNodeCollections.Contains(nodeCollection)) continue;

					double firstDist = nodeCollection.First().TopLocation.GetDistanceTo(lastNode.TopLocation);
					double lastDist = nodeCollection.Last().TopLocation.GetDistanceTo(lastNode.TopLocation);
					if (firstDist < lastDist)
					{
						if (lastNodeCollection == null || firstDist < lastMinLineDist)
						{
							lastMinLineDist = firstDist;
							lastNodeCollection = nodeCollection;
						}
					}
					else if (lastNodeCollection == null || lastDist < lastMinLineDist)
					{
						lastMinLineDist = lastDist;
						nodeCollection.Reverse();
						lastNodeCollection = nodeCollection;
					}
				}
				
				boundaryNodes.AddRange(lastNodeCollection); 
				usedNodeCollections.Add(lastNodeCollection);
				remainingNodeCollections.Remove(lastNodeCollection);
			}
			while (remainingNodeCollections.Count > 0);

			return boundaryNodes;
		}

		
		/// <summary>
		/// Orders the group into a chain by repeated nearest neighbour from startNode and draws a
		/// polyline through the chain. That polyline is offset by distance to the left and to the
		/// right, and the offsets and end caps are joined into one closed outline appended to the
		/// drawing. The group needs at least two nodes, because the end caps read the second and
		/// second-to-last vertices.
		/// </summary>
		public List<Node> CalculateBoundaryForLinearNodes(List<Node> group, Node startNode, double distance)
		{
			//Create boundary along the linear nodes
			List<Node> boundaryNodes = new List<Node>();
			List<Node> nodesToProcess = new List<Node>(group);
			Node lastNode = startNode;
			boundaryNodes.Add(lastNode);
			nodesToProcess.Remove(lastNode);
			
			do
			{
				Node closestNode = null;
				double minDist = 0.0;
				foreach (Node node in nodesToProcess)
				{
					double dist = node.TopLocation.GetDistanceTo(lastNode.TopLocation);
					if (closestNode == null || dist < minDist)
					{
						closestNode = node;
						minDist = dist;
					}
				}

				lastNode = closestNode;
				boundaryNodes.Add(lastNode);
				nodesToProcess.Remove(lastNode);
			}
			while (nodesToProcess.Count > 0);

			int i = 0;
			Polyline originPline = new Polyline();
			_docService.ObjectDisposer.Add(originPline);
			_docService.AppendEntity(originPline);
			foreach (Node node in boundaryNodes)
			{
				Point2d xPoint2d = node.TopLocation;
				originPline.AddVertexAt(i++, xPoint2d, 0.0, 0.0, 0.0);
			}

			Polyline leftOffsetPline = originPline.Offset(distance, PolylineExtensions.OffsetSide.Left).FirstOrDefault();
			_docService.ObjectDisposer.Add(leftOffsetPline);

			Polyline rightOffsetPline = originPline.Offset(distance, PolylineExtensions.OffsetSide.Right).FirstOrDefault();
			_docService.ObjectDisposer.Add(rightOffsetPline);
			
			// End cap geometry: the cap centre lies distance beyond the end vertex along the chain
			// direction, with corners distance/2 either side of it. Both offsets are extended
			// distance/2 past their ends. Example: with distance 10 the cap centre is 10 beyond
			// the end, its corners are 5 to each side, and the offsets grow by 5.
			double shiftDist = distance / 2.0;
			Point2d firstPoint = originPline.GetPoint2dAt(0);
			Point2d secondPoint = originPline.GetPoint2dAt(1);
			Vector2d vector = secondPoint.GetVectorTo(firstPoint).GetNormal() * distance;
			Point2d startPoint = firstPoint.Add(vector);
			Vector2d vector2 = vector.RotateBy(Math.PI / 2.0).GetNormal() * shiftDist;
			Point2d point21 = startPoint.Add(vector2);
			vector2 = vector2.RotateBy(Math.PI);
			Point2d point22 = startPoint.Add(vector2);
			vector = vector.GetNormal() * shiftDist;
			Point2d newPoint = leftOffsetPline.GetPoint2dAt(0).Add(vector);
			leftOffsetPline.AddVertexAt(0, newPoint, 0.0, 0.0, 0.0);
			newPoint = rightOffsetPline.GetPoint2dAt(0).Add(vector);
			rightOffsetPline.AddVertexAt(0, newPoint, 0.0, 0.0, 0.0);

			firstPoint = originPline.GetPoint2dAt(originPline.NumberOfVertices - 1);
			secondPoint = originPline.GetPoint2dAt(originPline.NumberOfVertices - 2);
			vector = secondPoint.GetVectorTo(firstPoint).GetNormal() * distance;
			startPoint = firstPoint.Add(vector);
			vector2 = vector.RotateBy(Math.PI / 2.0).GetNormal() * shiftDist;
			Point2d endPoint1 = startPoint.Add(vector2);
			vector2 = vector2.RotateBy(Math.PI);
			Point2d endPoint2 = startPoint.Add(vector2);
			vector = vector.GetNormal() * shiftDist;
			newPoint = leftOffsetPline.GetPoint2dAt(leftOffsetPline.NumberOfVertices - 1).Add(vector);
			leftOffsetPline.AddVertexAt(leftOffsetPline.NumberOfVertices, newPoint, 0.0, 0.0, 0.0);
			newPoint = rightOffsetPline.GetPoint2dAt(rightOffsetPline.NumberOfVertices - 1).Add(vector);
			rightOffsetPline.AddVertexAt(rightOffsetPline.NumberOfVertices, newPoint, 0.0, 0.0, 0.0);
			
			// The outline runs: start cap, right offset forward, end cap, then the left offset
			// reversed, so the vertices go around the chain in one direction.
			Polyline builtBoundaryPline = new Polyline();
			_docService.AppendEntity(builtBoundaryPline);
			int index = 0;
			builtBoundaryPline.AddVertexAt(index++, point22, 0, 0, 0);
			builtBoundaryPline.AddVertexAt(index++, point21, 0, 0, 0);
			for (int j = 0; j < rightOffsetPline.NumberOfVertices; j++)
			{
				builtBoundaryPline.AddVertexAt(index++, rightOffsetPline.GetPoint2dAt(j), 0, 0, 0);
			}
			
			builtBoundaryPline.AddVertexAt(index++, endPoint2, 0, 0, 0);
			builtBoundaryPline.AddVertexAt(index++, endPoint1, 0, 0, 0);
			
			leftOffsetPline.ReverseCurve();
			for (int k = 0; k < leftOffsetPline.NumberOfVertices; k++)
			{
				builtBoundaryPline.AddVertexAt(index++, leftOffsetPline.GetPoint2dAt(k), 0, 0, 0);
			}
			builtBoundaryPline.Closed = true;
			return null;
		}

		/// <summary>
		/// Places a node halfway between two nodes, with depths and elevations averaged from both
		/// intervals. Example: top depths 2 and 6 give 4. With CopyStratumElevation the depths are
		/// instead recomputed from ground elevation minus the averaged elevations. The Id is taken
		/// from endNode so BuildLensDefinitions can find the centre–neighbour edge.
		/// </summary>
		private Node CalculateMiddleNode(Node startNode, Node endNode, double lensExtensionPercent, NodeElevationCalculationMethod insertNodeCalculation)
		{
			Vector2d vector = startNode.TopLocation.GetVectorTo(endNode.TopLocation);
			double distance = vector.Length / 2.0;
			vector = vector.GetNormal() * distance;
			Point2d location = startNode.TopLocation.Add(vector);
			string boringId = startNode.BoringId + "_" + endNode.BoringId;
			
			double groundElevation = (startNode.StratumDefinitionForLensing.GroundElevation + endNode.StratumDefinitionForLensing.GroundElevation) / 2.0;
			// The sampled surface elevation replaces the averaged ground value. When
			// FindElevationAtXY throws, for example just outside the surface, the average is kept.
			if (_topSurface != null)
			{
				try
				{
					groundElevation = _topSurface.FindElevationAtXY(location.X, location.Y);
				}
				catch
				{ //ignore elevation errors if at boundary of surface
				}
			}
			
			double topDepth = (startNode.StratumDefinitionForLensing.TopDepth + endNode.StratumDefinitionForLensing.TopDepth) / 2.0;
			double topElevation = (startNode.StratumDefinitionForLensing.TopElevation + endNode.StratumDefinitionForLensing.TopElevation) / 2.0;
			if (insertNodeCalculation == NodeElevationCalculationMethod.CopyStratumElevation)
			{
				topDepth = groundElevation - topElevation;
			}
			
			double bottomDepth = (startNode.StratumDefinitionForLensing.BottomDepth + endNode.StratumDefinitionForLensing.BottomDepth) / 2.0;
			double bottomElevation = (startNode.StratumDefinitionForLensing.BottomElevation + endNode.StratumDefinitionForLensing.BottomElevation) / 2.0;
			if (insertNodeCalculation == NodeElevationCalculationMethod.CopyStratumElevation)
			{
				bottomDepth = groundElevation - bottomElevation;
			}
			
			GeologyHatchStyle hatchStyle = startNode.StratumDefinitionForLensing.HatchStyle;

			StratumDefinition stratumDefinition = new StratumDefinition(startNode.StratumDefinitionForLensing.Name, boringId, groundElevation, topDepth, bottomDepth, hatchStyle, _buildSettings.IsDynamicDifferential);
			
			Node middleNode = new Node(NodeType.MiddleNode, location)
			{
				Id = endNode.Id,
				BoringId = boringId,
				IsBorderNode = startNode.IsBorderNode,
				StratumDefinitionForLensing = stratumDefinition,
				IsDepthElevationCalculatedFromStratumSlope = false,
				LinkedEdges = startNode.LinkedEdges,
				LinkedFaces = startNode.LinkedFaces,
			};
			
			return middleNode;
		}
		
		/// <summary>
		/// Places a node at the centroid of the triangle shared by the two edges around the lens
		/// centre, averaging the prev and next intervals. It takes nextNode's Id and prevNode's
		/// links. It returns null when the edges share no face.
		/// </summary>
		private Node CalculateFaceNode(Edge prevEdge, Edge nextEdge, Node prevNode, Node nextNode, NodeElevationCalculationMethod insertNodeCalculation)
		{
			Face face = new List<Face>() { prevEdge.Face1, prevEdge.Face2 }
				.Intersect(new List<Face>() { nextEdge.Face1, nextEdge.Face2 }).FirstOrDefault();
			if (face == null) return null;
			
			Point2d location = face.Centroid;
			string boringId = prevNode.BoringId + "__" + nextNode.BoringId;

			double groundElevation = (prevNode.StratumDefinitionForLensing.GroundElevation + nextNode.StratumDefinitionForLensing.GroundElevation) / 2.0;
			if (_topSurface != null)
			{
				try
				{
					groundElevation = _topSurface.FindElevationAtXY(location.X, location.Y);
				}
				catch
				{ //ignore elevation errors if at boundary of surface
				}
			}
			
			double topDepth = (prevNode.StratumDefinitionForLensing.TopDepth + nextNode.StratumDefinitionForLensing.TopDepth) / 2.0;
			if (insertNodeCalculation == NodeElevationCalculationMethod.CopyStratumElevation)
			{
				double topElevation = (prevNode.StratumDefinitionForLensing.TopElevation + nextNode.StratumDefinitionForLensing.TopElevation) / 2.0;
				topDepth = groundElevation - topElevation;
			}
			
			double bottomDepth = (prevNode.StratumDefinitionForLensing.BottomDepth + nextNode.StratumDefinitionForLensing.BottomDepth) / 2.0;
			if (insertNodeCalculation == NodeElevationCalculationMethod.CopyStratumElevation)
			{
				double bottomElevation = (prevNode.StratumDefinitionForLensing.BottomElevation + nextNode.StratumDefinitionForLensing.BottomElevation) / 2.0;
				bottomDepth = groundElevation - bottomElevation;
			}

			GeologyHatchStyle hatchStyle = prevNode.StratumDefinitionForLensing.HatchStyle;

			StratumDefinition stratumDefinition = new StratumDefinition(prevNode.StratumDefinitionForLensing.Name, boringId, groundElevation, topDepth, bottomDepth, hatchStyle, _buildSettings.IsDynamicDifferential);
			
			Node middleNode = new Node(NodeType.FaceNode, location)
			{
				Id = nextNode.Id,
				BoringId = boringId,
				StratumDefinitionForLensing = stratumDefinition,
				IsDepthElevationCalculatedFromStratumSlope = false,
				LinkedEdges = prevNode.LinkedEdges,
				LinkedFaces = prevNode.LinkedFaces,
			};
			
			return middleNode;
		}
		
		/// <summary>
		/// Places a pinch-out node at lensExtensionPercent of the way toward endNode. Example: 50
		/// percent of a 40 m link puts it 20 m from the start. It copies the start interval's top
		/// depth and sets the bottom depth equal to it, so the lens has zero thickness there.
		/// Ground falls back to the start interval's value when the surface gives none.
		/// </summary>
		private Node CalculateInsertNode(Node startNode, Node endNode, double lensExtensionPercent, NodeElevationCalculationMethod insertNodeCalculation)
		{
			Vector2d vector = startNode.TopLocation.GetVectorTo(endNode.TopLocation);
			double distance = vector.Length * (lensExtensionPercent / 100.0);
			vector = vector.GetNormal() * distance;
			Point2d location = startNode.TopLocation.Add(vector);
			string boringId = startNode.BoringId + "_" + endNode.BoringId;

			double groundElevation = startNode.StratumDefinitionForLensing.GroundElevation;
			if (_topSurface != null)
			{
				try
				{
					groundElevation = _topSurface.FindElevationAtXY(location.X, location.Y);
				}
				catch
				{ //ignore elevation errors if at boundary of surface
				}
			}
			
			double topDepth = startNode.StratumDefinitionForLensing.TopDepth;
			if (insertNodeCalculation == NodeElevationCalculationMethod.CopyStratumElevation)
			{
				topDepth = groundElevation - startNode.StratumDefinitionForLensing.TopElevation;
			}
			
			double bottomDepth = topDepth;

			GeologyHatchStyle hatchStyle = startNode.StratumDefinitionForLensing.HatchStyle;

			StratumDefinition stratumDefinition = new StratumDefinition(startNode.StratumDefinitionForLensing.Name, boringId, groundElevation, topDepth, bottomDepth, hatchStyle, _buildSettings.IsDynamicDifferential);
			
			Node insertNode = new Node(NodeType.InsertNode, location)
			{
				Id = endNode.Id,
				BoringId = boringId,
				IsBorderNode = startNode.IsBorderNode,
				StratumDefinitionForLensing = stratumDefinition,
				IsDepthElevationCalculatedFromStratumSlope = false,
			};
			
			return insertNode;
		}
		
		/// <summary>
		/// For each insert node, finds the first matched node lying on the same line from the
		/// boring node, within a tolerance of 0.1. The insert node's depth is derived from the two
		/// top elevations scaled by distance ratio. Top and bottom depth are set equal to keep the
		/// pinch-out. The node is flagged so AdjustExtensionNodeElevations can interpolate between
		/// such nodes.
		/// </summary>
		private void AdjustInsertNodeElevations(Node boringNode)
		{
			Tolerance tolerance = new Tolerance(0.1, 0.1);
			foreach (Node insertNode in boringNode.InsertNodes)
			{
				LineSegment2d boringNodeLine = new LineSegment2d(boringNode.TopLocation, insertNode.TopLocation);

				foreach (Node matchNode in boringNode.MatchedNodes)
				{
					LineSegment2d matchNodeLine = new LineSegment2d(boringNode.TopLocation, matchNode.TopLocation);
					if (!boringNodeLine.IsColinearTo(matchNodeLine, tolerance))
					{
						continue;
					}

					double totalDist = boringNode.TopLocation.GetDistanceTo(matchNode.TopLocation);
					double insertNodeDist = boringNode.TopLocation.GetDistanceTo(insertNode.TopLocation);
					double percent = insertNodeDist / totalDist;
					double diffElev = (matchNode.StratumDefinitionForLensing.TopElevation - boringNode.StratumDefinitionForLensing.TopElevation) * percent;
					double elev = boringNode.StratumDefinitionForLensing.TopElevation - diffElev;
					double depth = insertNode.StratumDefinitionForLensing.GroundElevation - elev;
					insertNode.StratumDefinitionForLensing.TopDepth = depth;
					insertNode.StratumDefinitionForLensing.BottomDepth = depth;
					insertNode.IsDepthElevationCalculatedFromStratumSlope = true;
					break;
				}
			}
		}
		
		/// <summary>
		/// Fills the angle swept counterclockwise from the prevNode direction to the nextNode
		/// direction with nodes at equal steps no larger than maximumFillAngle. Example: a 135° gap
		/// gives ceil(3)=3 steps of 45°, so two nodes. The nodes sit at the shorter of the two
		/// centre distances, for example 20 when the neighbours are 20 and 30 away. They copy the
		/// centre's stratum depths.
		/// </summary>
		private List<Node> CalculateExtensionNodes(Node lensNode, Edge prevEdge, Edge nextEdge, Node prevNode, Node nextNode, NodeElevationCalculationMethod insertNodeCalculation)
		{
			List<Node> extensionNodes = new List<Node>();
			Vector2d vectorEnd1 = lensNode.TopLocation.GetVectorTo(prevNode.TopLocation);
			Vector2d vectorEnd2 = lensNode.TopLocation.GetVectorTo(nextNode.TopLocation);
			// Rotating by the prev direction's angle puts prev on the X axis, so the next vector's
			// Angle, between 0 and 2π, is the counterclockwise sweep between them.
			Matrix2d matrixRot = Matrix2d.Rotation(-vectorEnd1.Angle, lensNode.TopLocation);
			vectorEnd2 = vectorEnd2.TransformBy(matrixRot);
			double angle = vectorEnd2.Angle;
			double increment = angle / Math.Ceiling(angle / (maximumFillAngle * Math.PI / 180.0));
			double distance1 = lensNode.TopLocation.GetDistanceTo(prevNode.TopLocation);
			double distance2 = lensNode.TopLocation.GetDistanceTo(nextNode.TopLocation);
			double distance3 = distance2 - distance1;
			distance1 = Math.Min(distance1, distance2);
			distance2 = distance1;
			distance3 = 0.0;
			
			vectorEnd1 = vectorEnd1.GetNormal();
			double distCnt = increment;
			matrixRot = Matrix2d.Rotation(increment, lensNode.TopLocation);
			while (distCnt < angle)
			{
				vectorEnd1 = vectorEnd1.TransformBy(matrixRot);
				double percent = distCnt / angle;
				double dist = distance1 + distance3 * percent;
				Point2d newLocation = lensNode.TopLocation.Add(vectorEnd1 * dist);
				string boringId = lensNode.BoringId;
				
				double groundElevation = lensNode.StratumDefinitionForLensing.GroundElevation;
				if (_topSurface != null)
				{
					try
					{
						groundElevation = _topSurface.FindElevationAtXY(newLocation.X, newLocation.Y);
					}
					catch
					{ //ignore elevation errors if at boundary of surface
					}
				}
				
				double topDepth = lensNode.StratumDefinitionForLensing.TopDepth;
				if (insertNodeCalculation == NodeElevationCalculationMethod.CopyStratumElevation)
				{
					topDepth = groundElevation - lensNode.StratumDefinitionForLensing.TopElevation;
				}
				
				double bottomDepth = lensNode.StratumDefinitionForLensing.BottomDepth;
				if (insertNodeCalculation == NodeElevationCalculationMethod.CopyStratumElevation)
				{
					bottomDepth = groundElevation - lensNode.StratumDefinitionForLensing.BottomElevation;
				}

				GeologyHatchStyle hatchStyle = lensNode.StratumDefinitionForLensing.HatchStyle;

				StratumDefinition stratumDefinition = new StratumDefinition(lensNode.StratumDefinitionForLensing.Name, boringId, groundElevation, topDepth, bottomDepth, hatchStyle, _buildSettings.IsDynamicDifferential);
			
				Node extensionNode = new Node(NodeType.ExtensionNode, newLocation)
				{
					Id = lensNode.Id,
					BoringId = boringId,
					StratumDefinitionForLensing = stratumDefinition,
					IsDepthElevationCalculatedFromStratumSlope = false,
				};

				extensionNodes.Add(extensionNode);
				distCnt += increment;
			}
			
			return extensionNodes;
		}

		/// <summary>
		/// Walks the ring cyclically. A node without the slope flag that sits between two flagged
		/// nodes gets a top elevation interpolated by straight-line distance. Example: prev
		/// elevation 100, next 90, prev–current 5, prev–next 20 give ratio 0.25, an elevation of
		/// 97.5, and a depth of ground minus 97.5. The adjusted node is not flagged itself.
		/// </summary>
		private void AdjustExtensionNodeElevations(List<Node> boundaryNodes)
		{
			Node firstNode = boundaryNodes.First();
			Node lastNode = boundaryNodes.Last();
			Node prevNode = boundaryNodes.Last();
			for (int i = 0; i < boundaryNodes.Count; i++)
			{
				Node currentNode = boundaryNodes[i];
				Node nextNode = currentNode == lastNode ? firstNode : boundaryNodes[i + 1];
				if (!currentNode.IsDepthElevationCalculatedFromStratumSlope && prevNode.IsDepthElevationCalculatedFromStratumSlope && nextNode.IsDepthElevationCalculatedFromStratumSlope)
				{
					double ratio = prevNode.TopLocation.GetDistanceTo(currentNode.TopLocation) / prevNode.TopLocation.GetDistanceTo(nextNode.TopLocation);
					double diff = (prevNode.StratumDefinitionForLensing.TopElevation - nextNode.StratumDefinitionForLensing.TopElevation) * ratio;
					double elev = prevNode.StratumDefinitionForLensing.TopElevation - diff;
					double depth = currentNode.StratumDefinitionForLensing.GroundElevation - elev;
					currentNode.StratumDefinitionForLensing.TopDepth = depth;
					currentNode.StratumDefinitionForLensing.BottomDepth = depth;
				}

				prevNode = currentNode;
			}
		}

		/// <summary>
		/// Draws a grey (ACI 8) 3D line at top elevations from each node to each of its matched,
		/// insert and extension nodes. A line is skipped when its midpoint lies within 0.01 of one
		/// already drawn, so a pair linked from both ends is drawn once.
		/// </summary>
		private void CreateSurfaceLines(List<Node> nodes)
		{
			Tolerance tolerance = new Tolerance(0.1, 0.1);

			List<Point2d> midPoints = new List<Point2d>();
			
			foreach (Node node in nodes)
			{
				List<Node> loopNodes = new List<Node>(node.MatchedNodes);
				loopNodes.AddRange(node.InsertNodes);
				loopNodes.AddRange(node.ExtensionNodes);
				foreach (Node loopNode in loopNodes)
				{
					bool isNew = false;
					Point2d midPoint = (node.TopLocation + loopNode.TopLocation.GetAsVector())/2.0;
					
					foreach (Point2d midPoint2 in midPoints)
					{
						if (midPoint2.GetDistanceTo(midPoint) < 0.01)
						{
							isNew = true;
							break;
						}
					}
					
					if (!isNew)
					{
						midPoints.Add(midPoint);
						
						Point3d point1 = new Point3d(node.TopLocation.X, node.TopLocation.Y, node.StratumDefinitionForLensing.TopElevation);
						Point3d point2 = new Point3d(loopNode.TopLocation.X, loopNode.TopLocation.Y, loopNode.StratumDefinitionForLensing.TopElevation);
						Line line = new Line(point1, point2);
						_docService.AppendEntity(line);
						line.ColorIndex = 8;
					}
				}
			}
		}

		/// <summary>
		/// Erases only surfaces filed directly in a subfolder of the lensing folder whose name
		/// prefix before " &gt; " is "GM - Lens - " plus a selected stratum. Example: "GM - Lens -
		/// Clay &gt; BH1_top" gives "GM - Lens - Clay". A name without " &gt; " is compared whole.
		/// </summary>
		private void DeleteExistingSurfaces(List<string> stratumNames, Folder lensingFolder)
		{
			List<ObjectId> surfaceStratumFolderIds = new List<ObjectId>();
			foreach (ObjectId folderId in lensingFolder.GetSubFolders())
			{
				surfaceStratumFolderIds.Add(folderId);
			}

			List<string> surfaceNames = stratumNames.Select(o => $"GM - Lens - {o}").ToList();
			
			foreach (TinSurface surface in _landServices.GetSurfaces())
			{
				if (surfaceStratumFolderIds.Contains(surface.FolderId))
				{
					string groupName = surface.Name.Split(new[] { " > " }, StringSplitOptions.None)[0];
					if (surfaceNames.Contains(groupName)) //only delete lens surfaces with current name
					{
						// Surfaces may come back read-only, and Erase needs write access.
						if (!surface.IsWriteEnabled)
						{
							surface.UpgradeOpen();
						}
						surface.Erase();
					}
				}
			}
		}

		/// <summary>
		/// Deletes direct subfolders of the lensing folder that no surface in the drawing is filed
		/// in. Passing false means a missing lensing folder is not created, and the method then
		/// returns without doing anything. Only the fields set by the light constructor are used.
		/// </summary>
		public void RemoveEmptySurfaceFolders()
		{
			Folder lensingFolder = _landServices.GetOrCreateGeotechModelerLensSurfaceFolder(false);
			if (lensingFolder == null) return;
			
			List<ObjectId> surfaceStratumFolderIds = new List<ObjectId>();
			foreach (TinSurface surface in _landServices.GetSurfaces())
			{
				surfaceStratumFolderIds.Add(surface.FolderId);
			}
			
			foreach (ObjectId folderId in lensingFolder.GetSubFolders())
			{
				if (!surfaceStratumFolderIds.Contains(folderId))
				{
					Folder folder = (Folder)folderId.GetObject(OpenMode.ForWrite, false);
					folder.DeleteFolder();
				}
			}
		}
	}
}
