/*
 * Specialises Graph for surface points by wrapping its queries in casts to SubsurfaceEdge,
 * SubsurfaceNode and SubsurfaceFace, so every stored edge, node and face must be of those types or
 * the cast throws. It can copy itself, either whole with new node objects or limited to faces
 * whose points are in a given list, by replaying each face through InsertFace, which relinks
 * shared edges. SerializeToLandXml writes the distinct points and the faces as a LandXML 1.2 TIN
 * surface and parses the text back into an XmlDocument.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Belretec.Dalretro.CADServices.StratumServices.GraphServices;
using System.Xml;
using System;
using System.Globalization;

namespace Belretec.Dalretro.CADServices.StratumServices
{
    public class SubsurfaceGraph : Graph
    {
        public bool InsertEdge(SubsurfaceEdge edgeToInsert) { return base.InsertEdge(edgeToInsert); }
        public List<SubsurfaceEdge> GetEdgesForNode(SubsurfaceNode node)
        {
            return base.GetEdgesForNode(node).Cast<SubsurfaceEdge>().ToList();
        }

        public List<SubsurfaceEdge> GetEdges()
        {
            return base.GetEdges().Cast<SubsurfaceEdge>().ToList()!;
        }
        /// <summary>
        /// Gets the edges ordered by their weight
        /// </summary>
        /// <returns></returns>
        public List<SubsurfaceEdge> GetEdgesByWeight()
        {
            return base.GetEdgesByWeight().Cast<SubsurfaceEdge>().ToList();
        }

        /// <summary>
        /// The cast gives null for an unknown ID, since the base returns null.
        /// </summary>
        public SubsurfaceNode GetNode(string graphNodeId)
        {
            return (SubsurfaceNode)base.GetNode(graphNodeId);
        }
        public List<SubsurfaceNode> GetNodes()
        {
            return base.GetNodes().Cast<SubsurfaceNode>().ToList();
        }

        public List<SubsurfaceFace> GetFacesForEdge(SubsurfaceEdge edge)
        {
            return base.GetFacesForEdge(edge).Cast<SubsurfaceFace>().ToList();
        }

        public new List<SubsurfaceFace> GetFaces()
        {
            return base.GetFaces().Cast<SubsurfaceFace>().ToList();
        }

        /// <summary>
        /// Gets a copy of this graph without copying objects held in the nodes
        /// </summary>
        /// <returns></returns>
        public SubsurfaceGraph GetCopy()
        {
            // Each edge gets fresh copies of its nodes, even where faces share a point. Graph
            // keeps the first copy per ID in its node table, and InsertFace replaces
            // already-linked edges with the stored ones, so each shared side is a single Edge
            // object in the copy.
            SubsurfaceGraph graph = new();

            foreach (SubsurfaceFace face in GetFaces())
            {
                SubsurfaceEdge edge1 = new(face.Edge1.Node1.GetCopy(), face.Edge1.Node2.GetCopy(), face.Edge1.Weight);
                SubsurfaceEdge edge2 = new(face.Edge2.Node1.GetCopy(), face.Edge2.Node2.GetCopy(), face.Edge2.Weight);
                SubsurfaceEdge edge3 = new(face.Edge3.Node1.GetCopy(), face.Edge3.Node2.GetCopy(), face.Edge3.Weight);

                SubsurfaceFace copy = new(edge1, edge2, edge3);

                graph.InsertFace(copy);
            }

            return graph;
        }

        /// <summary>
        /// Returns a copy of this graph. Copies the faces only if the Civil3DPointNumber fields of all their nodes are matched in the given set
        /// </summary>
        /// <param name="Civil3DPointNumbers"></param>
        /// <returns></returns>
        public SubsurfaceGraph GetCopy(List<uint> Civil3DPointNumbers)
        {
            // Kept faces reuse the original node objects; only the edges and faces are new.
            SubsurfaceGraph graph = new();

            foreach (SubsurfaceFace face in GetFaces())
            {
                List<SubsurfaceNode> nodes = face.GetNodes();

                // A face is kept only if all three of its point numbers are listed; with [1,2,3],
                // face 1-2-3 is kept and 2-3-4 is dropped. Each Contains is a linear scan of the
                // list.
                if (Civil3DPointNumbers.Contains(nodes[0].Civil3DPointNumber) &&
                    Civil3DPointNumbers.Contains(nodes[1].Civil3DPointNumber) &&
                    Civil3DPointNumbers.Contains(nodes[2].Civil3DPointNumber))
                {
                    SubsurfaceEdge edge1 = new(face.Edge1.Node1, face.Edge1.Node2, face.Edge1.Weight);
                    SubsurfaceEdge edge2 = new(face.Edge2.Node1, face.Edge2.Node2, face.Edge2.Weight);
                    SubsurfaceEdge edge3 = new(face.Edge3.Node1, face.Edge3.Node2, face.Edge3.Weight);

                    SubsurfaceFace copy = new(edge1, edge2, edge3);

                    graph.InsertFace(copy);
                }
            }

            return graph;
        }

        public XmlDocument SerializeToLandXml(string surfaceName)
        {
            // Points are collected from the edges and deduplicated by point number, so each shared
            // point is written once; the uint numbers widen to long keys.
            var dict = new Dictionary<long, SubsurfaceNode>();

            foreach(SubsurfaceEdge edge in GetEdges())
            {
                if (!dict.ContainsKey(edge.Node1.Civil3DPointNumber))
                    dict.Add(edge.Node1.Civil3DPointNumber, edge.Node1);
                if (!dict.ContainsKey(edge.Node2.Civil3DPointNumber))
                    dict.Add(edge.Node2.Civil3DPointNumber, edge.Node2);
            }

            XmlDocument doc = new();

            StringBuilder sb = new();
            sb.AppendLine("<?xml version=\"1.0\"?>");
            sb.AppendLine("<LandXML xmlns=\"http://www.landxml.org/schema/LandXML-1.2\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"http://www.landxml.org/schema/LandXML-1.2 http://www.landxml.org/schema/LandXML-1.2/LandXML-1.2.xsd\" date=\"2010-05-25\" time=\"16:41:30\" version=\"1.2\" language=\"English\" readOnly=\"false\">");
            sb.AppendLine("<Units>");
            sb.AppendLine("<Imperial areaUnit=\"squareFoot\" linearUnit=\"foot\" volumeUnit=\"cubicYard\" temperatureUnit=\"fahrenheit\" pressureUnit=\"inchHG\" diameterUnit=\"inch\" angularUnit=\"decimal degrees\" directionUnit=\"decimal degrees\"></Imperial>");
            sb.AppendLine("</Units>");
            sb.AppendLine("<Application name=\"AutoCAD Civil 3D\" desc=\"Civil 3D\" manufacturer=\"Autodesk, Inc.\" version=\"2010\" manufacturerURL=\"www.autodesk.com/civil\" timeStamp=\"2010-05-25T16:41:30\"></Application>");
            sb.AppendLine("<Surfaces>");
            // SecurityElement.Escape turns characters such as <, & and quotes into entities, so
            // the surface name cannot break the attribute.
            sb.AppendLine("<Surface name=\"" + System.Security.SecurityElement.Escape(surfaceName) + "\" desc=\"\">");
            sb.AppendLine("<Definition surfType=\"TIN\">");

            sb.AppendLine("<Pnts>");

            foreach(var v in dict)
            {
                var val = v.Value;
                // Each point is written as Y, then X, then an elevation of 0, using
                // InvariantCulture so decimals use a point whatever the machine's locale.
                sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "<P id=\"{0}\">{1} {2} {3}</P>", val.Civil3DPointNumber, val.YCoord, val.XCoord, 0));
            }

            sb.AppendLine("</Pnts>");
            sb.AppendLine("<Faces>");

            // Each face becomes an F element holding its three point numbers. The line gets a
            // leading space before every number, and Substring(1) drops the first one, so nodes 4,
            // 9, 2 give "4 9 2".
            foreach(SubsurfaceFace face in GetFaces())
            {
                string line = "";

                foreach(SubsurfaceNode n in face.GetNodes())
                {
                    line += " " + n.Civil3DPointNumber.ToString();
                }

                sb.AppendLine("<F>" + line.Substring(1) + "</F>");
            }

            sb.AppendLine("</Faces>");
            sb.AppendLine("</Definition>");
            sb.AppendLine("</Surface>");
            sb.AppendLine("</Surfaces>");
            sb.AppendLine("</LandXML>");

            // LoadXml parses the built text and throws XmlException if it is not well-formed.
            doc.LoadXml(sb.ToString());

            return doc;
        }
    }
}
