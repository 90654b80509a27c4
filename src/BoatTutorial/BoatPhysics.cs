/*
 * Floats a boat by pushing up on each of its underwater triangles. Each physics step,
 * ModifyBoatMesh rebuilds the list of submerged triangles. It can also show them on an optional
 * preview object. AddUnderWaterForces then turns each triangle into a vertical force through the
 * BuoyancyForce extension and applies it to the rigidbody. It also records where that lift acts on
 * average. TriangleData computes each triangle's centre, normal, area and depth when it is built,
 * so the force loop only reads stored values.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Debug = System.Diagnostics.Debug;

namespace BoatTutorial
{
    public static class BuoyancyExtensions
    {
        /// <summary>
        /// Force is density times gravity times depth times area along the normal, with only the
        /// vertical part kept: rho 1027, depth 0.5, area 2 and normal (0,-1,0) give y ≈ 10075,
        /// pointing up.
        /// </summary>
        public static Vector3 BuoyancyForce (this TriangleData data, float rho)
        {
            // Depth is never negative, so the sign of the force comes only from the normal and the
            // negative gravity constant.
            var buoyancy = rho * -9.81f * data.distanceToSurface * data.area * data.normal;
            buoyancy.x = 0;
            buoyancy.z = 0;
            
            return buoyancy;
        }   
    }

    public class BoatPhysics : MonoBehaviour
    {
        public Rigidbody boatRB;
        public MeshCollider meshCollider;
        public float rhoWater = 1027f;

        public bool divideBuoyancyForceByScale;

        public GameObject underWaterObj;

        private ModifyBoatMesh modifyBoatMesh;
        private Mesh underWaterMesh;

        public AnimationCurve rigidbodyWeightMultiplier = new AnimationCurve(new Keyframe(0f,1), new Keyframe(10000,1));
        public bool applyWeightModifier;

        [NonSerialized]
        public Vector3 lastAverageBuoyancyForcePosition;
        [NonSerialized] 
        public float[] gzCurve;
        [NonSerialized]
        public Vector3 gzLocalTorque;

        private const float gzForceMultiplier = 1000f;

        private void Start()
        {
            if (boatRB == null)
            {
                boatRB = GetComponentInChildren<Rigidbody>();
            }

            if (meshCollider == null)
            {
                meshCollider = GetComponentInChildren<MeshCollider>();
            }

            // Any fields left empty in the Inspector must be found first, because the mesh cutter
            // needs both the body's transform and the collider mesh.
            modifyBoatMesh = new ModifyBoatMesh(boatRB.transform, meshCollider.sharedMesh);

            if (underWaterObj)
            {
                underWaterMesh = underWaterObj.GetComponent<MeshFilter>().mesh;
            }
            
        }

        private void OnEnable()
        {
            // Enabling the component again rebuilds the mesh cutter from the collider mesh as it
            // is at that moment.
            Start();
        }

        private void UpdateUnderWaterMesh()
        {
            modifyBoatMesh.GenerateUnderwaterMesh();

            if (underWaterObj)
            {
                modifyBoatMesh.DisplayMesh(underWaterMesh,"UnderWater Mesh", modifyBoatMesh.underWaterTriangleData);
            }
        }

        void Update()
        {
        }

        void FixedUpdate()
        {
            UpdateUnderWaterMesh();

            // Forces are only added when part of the hull is under water.
            if (modifyBoatMesh.underWaterTriangleData.Count > 0)
            {
                AddUnderWaterForces();
            }

            if (gzCurve != null && gzCurve.Length != 0)
            {
                float boatAngleZ = transform.eulerAngles.z;
                
                // Euler angles come in as 0 to 360, so 350 becomes -10 and a lean to either side
                // is signed.
                if (boatAngleZ > 180)
                {
                    boatAngleZ -= 360;
                }

                float maxAngle = 75;
                if (boatAngleZ < -maxAngle)
                {
                    boatAngleZ = -maxAngle;
                }
                else if (boatAngleZ > maxAngle)
                {
                    boatAngleZ = maxAngle;
                }
                
                boatAngleZ /= maxAngle;
                // This maps -75..75 onto 0..1: -10 gives -0.133, then 0.433.
                boatAngleZ = boatAngleZ / 2f + 0.5f;
    
    
                // With 11 samples, 0.433 gives index 4.33, so the value is blended 33% of the way
                // from sample 4 to sample 5.
                float GZIndex = boatAngleZ * (gzCurve.Length - 1);

                int start = Mathf.FloorToInt(GZIndex);
                int end = Mathf.CeilToInt(GZIndex);
    
                float lerpIndex = (GZIndex - start) / (end - start);
    
                float GZValue = Mathf.Lerp(gzCurve[start], gzCurve[end], lerpIndex);
            }

        }

        private void AddUnderWaterForces()
        {
            var underwaterTriangleData = modifyBoatMesh.underWaterTriangleData;

            Vector3 averagePos = Vector3.zero;

            Vector3 localScale = transform.localScale;

            float summedBuoyant = 0;

            //Loop through the underwater triangles
            for (int i = 0; i < underwaterTriangleData.Count; i++)
            {
                TriangleData data = underwaterTriangleData[i];

                Vector3 buoyancyForce = data.BuoyancyForce( rhoWater );

                // Only the x scale is used, so the scale is taken to be uniform.
                if (divideBuoyancyForceByScale)
                {
                    buoyancyForce /= localScale.x;
                }
                
                
                
                //Apply underwater force at the triangle center

                if (applyWeightModifier)
                {
                    buoyancyForce *= rigidbodyWeightMultiplier.Evaluate(boatRB.mass);
                }
                
                boatRB.AddForceAtPosition(buoyancyForce, data.center);

                // Centres are weighted by their upward force, so the average lands where the total
                // lift acts.
                averagePos += data.center *buoyancyForce.y ;
                summedBuoyant += buoyancyForce.y;
            }

            averagePos /= summedBuoyant;

            // Stored in the boat's local space so it stays valid as the boat moves and rotates.
            lastAverageBuoyancyForcePosition = transform.InverseTransformPoint( averagePos );
        }
    }

    public struct TriangleData
    {
        public Vector3 p1;
        public Vector3 p2;
        public Vector3 p3;

        public Vector3 center;

        public float distanceToSurface;

        public Vector3 normal;

        public float area;

        public TriangleData( Vector3 p1, Vector3 p2, Vector3 p3 )
        {
            this.p1 = p1;
            this.p2 = p2;
            this.p3 = p3;

            this.center = (p1 + p2 + p3) / 3f;
            this.distanceToSurface = Mathf.Abs( WaterController.current.DistanceToWater( this.center, Time.time ) );
            // The normal's direction follows the vertex order (p1→p2→p3), which sets which way the
            // buoyancy pushes.
            this.normal = Vector3.Cross( p2 - p1, p3 - p1 ).normalized;

            float a = Vector3.Distance( p1, p2 );
            float b = Vector3.Distance( p3, p1 );
            // Half of |p2−p1|·|p3−p1|·sin(angle between them) is the triangle's area.
            this.area = a * b * Mathf.Sin( Vector3.Angle( p2 - p1, p3 - p1 ) * Mathf.Deg2Rad ) / 2;
        }
    }
}
