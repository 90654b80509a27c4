using System.Collections.Generic;
using UnityEngine;

namespace BoatTutorial
{
    // Cuts the hull mesh at the waterline and keeps the part under water as TriangleData.
    public class ModifyBoatMesh
    {
        private Transform boatTrans;
        private Vector3[] hullVertices;
        private int[] hullTriangles;

        private Vector3[] worldVertices;
        private float[] distances;

        // A triangle cut by a plane has at most four corners.
        private Vector3[] polygon = new Vector3[4];
        private int polygonCount;

        public List<TriangleData> underWaterTriangleData = new List<TriangleData>();

        public ModifyBoatMesh(Transform boatTrans, Mesh hull)
        {
            this.boatTrans = boatTrans;
            hullVertices = hull.vertices;
            hullTriangles = hull.triangles;

            worldVertices = new Vector3[hullVertices.Length];
            distances = new float[hullVertices.Length];
        }

        public void GenerateUnderwaterMesh()
        {
            underWaterTriangleData.Clear();

            WaterController water = WaterController.current;
            float time = Time.time;

            for (int i = 0; i < hullVertices.Length; i++)
            {
                worldVertices[i] = boatTrans.TransformPoint(hullVertices[i]);
                distances[i] = water.DistanceToWater(worldVertices[i], time);
            }

            for (int i = 0; i + 2 < hullTriangles.Length; i += 3)
            {
                AddUnderwaterPart(hullTriangles[i], hullTriangles[i + 1], hullTriangles[i + 2]);
            }
        }

        // Walks the triangle's edges in their original order, keeping the corners under water and
        // the points where an edge crosses the surface. The resulting polygon (three or four
        // corners) keeps the hull's winding and is split into a fan of triangles.
        private void AddUnderwaterPart(int a, int b, int c)
        {
            polygonCount = 0;

            AddEdge(a, b);
            AddEdge(b, c);
            AddEdge(c, a);

            // A corner exactly on the surface can be added twice; drop the repeat.
            if (polygonCount > 1 && polygon[polygonCount - 1] == polygon[0])
            {
                polygonCount--;
            }

            for (int k = 1; k + 1 < polygonCount; k++)
            {
                underWaterTriangleData.Add(new TriangleData(polygon[0], polygon[k], polygon[k + 1]));
            }
        }

        private void AddEdge(int from, int to)
        {
            float dFrom = distances[from];
            float dTo = distances[to];
            bool fromUnder = dFrom < 0f;

            if (fromUnder)
            {
                AddPoint(worldVertices[from]);
            }

            if (fromUnder != (dTo < 0f))
            {
                AddPoint(WaterlinePoint(worldVertices[from], worldVertices[to], dFrom, dTo));
            }
        }

        private void AddPoint(Vector3 p)
        {
            if (polygonCount > 0 && polygon[polygonCount - 1] == p)
            {
                return;
            }

            polygon[polygonCount++] = p;
        }

        // The point between p and q where the distance to the water is zero. The signs differ, so
        // dp - dq is never zero.
        private static Vector3 WaterlinePoint(Vector3 p, Vector3 q, float dp, float dq)
        {
            float t = dp / (dp - dq);

            if (t <= 0f)
            {
                return p;
            }

            if (t >= 1f)
            {
                return q;
            }

            return p + (q - p) * t;
        }

        public void DisplayMesh(Mesh mesh, string name, List<TriangleData> triangleData)
        {
            Vector3[] vertices = new Vector3[triangleData.Count * 3];
            int[] triangles = new int[triangleData.Count * 3];

            for (int i = 0; i < triangleData.Count; i++)
            {
                TriangleData triangle = triangleData[i];
                vertices[i * 3] = boatTrans.InverseTransformPoint(triangle.p1);
                vertices[i * 3 + 1] = boatTrans.InverseTransformPoint(triangle.p2);
                vertices[i * 3 + 2] = boatTrans.InverseTransformPoint(triangle.p3);
            }

            for (int i = 0; i < triangles.Length; i++)
            {
                triangles[i] = i;
            }

            mesh.Clear();
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.name = name;
            mesh.RecalculateBounds();
        }
    }
}
