/*
 * Builds a race track from its child STBTrackElement buoy pairs. UpdateTrack numbers the elements,
 * writes a ribbon mesh between the buoys, places each gate trigger and indicator, and rebuilds one
 * convex trigger collider per segment, with the last collider closing back to the first. Start
 * runs it, then hooks those colliders through TriggerRelay so that boats touching them are
 * recorded for IsBoatInsideTrack until the next FixedUpdate clears the list. Update switches buoy
 * physics on only near players. In the editor, while not playing, the gizmo pass rebuilds
 * everything.
 */
using UnityEngine;
using System.Collections.Generic;

public class STDTrack : MonoBehaviour
{
	[System.Serializable]
	public class PreRaceCameraMovement {
		public Transform startPosition;
		public Transform endPosition;
		public float time;
	};
	
	public List<PreRaceCameraMovement> preRaceCameraMovements;
	
	public MeshFilter trackMeshFilter;
	public Transform[] spawnPoints;
	public Transform cameraStartPosition;
	
	public Transform trackCollidersHolder;
	public Mesh trackCollisionPrefabMesh;


	void OnDrawGizmos()
	{
		STBTrackElement[] elems = GetComponentsInChildren<STBTrackElement>();
		// Draws the left and right boundaries by joining consecutive buoys on each side.
		for ( int i = 0; i < elems.Length - 1; i++ ) {
			Gizmos.DrawLine(elems[i].leftBuoy.transform.position, elems[i + 1].leftBuoy.transform.position);
			Gizmos.DrawLine(elems[i].rightBuoy.transform.position, elems[i + 1].rightBuoy.transform.position);
		}

		if (!Application.isPlaying) {
			// Keeps the mesh, triggers and colliders in step with buoy edits in edit mode,
			// rebuilding on every gizmo draw.
			UpdateTrack();
		}
	}

	/// <summary>
	/// Filled by UpdateTrack; the lookup methods below need it to have run, which Start ensures.
	/// </summary>
	private STBTrackElement[] elements;

	private STDBoatController playerBoatController;

	public void HideAllIndicators() {
		for (int i = 0; i < elements.Length; ++i) {
			elements[i].SetIndicatorsVisibility(false);
		}
	}

	public int GetTrackElementIndex(STBTrackElement element)
	{
		for (int i = 0; i < elements.Length; ++i) {
			if (elements[i] == element) {
				return i;
			}
		}
		// A result of -1 means the element is not part of this track.
		return -1;
	}

	public int GetTrackElementCount()
	{
		return elements.Length;
	}

	public STBTrackElement GetElement (int index)
	{
		if (index >= 0 && index < elements.Length ) {
			return elements[index];
		}
		// Out-of-range indexes give null rather than throwing.
		return null;
	}

	private void UpdateTrack()
	{
		elements = GetComponentsInChildren<STBTrackElement>();

		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<int> triangles = new List<int>();

		Vector3 origin = transform.position;
		for ( int i = 0; i < elements.Length; i++ ) {
			// The child order of the elements becomes their race order.
			elements[i].order = i;
			
			// Vertices are the world buoy positions minus the track position; element i gives
			// vertex 2i on the left and 2i+1 on the right.
			Vector3 leftPos = elements[i].leftBuoy.transform.position - origin;
			Vector3 rightPos = elements[i].rightBuoy.transform.position - origin;
			
			vertices.Add( leftPos );
			vertices.Add( rightPos );
			
			// V is 0 at the first pair, 1 at the last and 0.5 on every pair between.
			if ( i == 0 ) {
				uvs.Add(new Vector2(0f, 0f));
				uvs.Add(new Vector2(1f, 0f));
			} else if ( i == elements.Length - 1 ) {
				uvs.Add(new Vector2(0f, 1f));
				uvs.Add(new Vector2(1f, 1f));
			} else {
				uvs.Add(new Vector2(0f, 0.5f));
				uvs.Add(new Vector2(1f, 0.5f));
			}

			// Each segment adds two triangles over vertices 2i..2i+3; for i = 0, these are (2,1,0)
			// and (1,2,3). A single element yields no triangles.
			if ( i < elements.Length - 1 ) {
				triangles.Add(i * 2 + 2);
				triangles.Add(i * 2 + 1);
				triangles.Add(i * 2 + 0);

				triangles.Add(i * 2 + 1);
				triangles.Add(i * 2 + 2);
				triangles.Add(i * 2 + 3);
			}
		}

		// The existing mesh is reused and cleared, so rebuilds do not pile up meshes.
		if ( trackMeshFilter.sharedMesh == null ) {
			trackMeshFilter.sharedMesh = new Mesh();
		}

		Mesh m = trackMeshFilter.sharedMesh;
		m.Clear();
		m.vertices = vertices.ToArray();
		m.uv = uvs.ToArray();
		m.SetIndices(triangles.ToArray(), MeshTopology.Triangles, 0);
		m.RecalculateNormals();
		m.RecalculateBounds();
		

		for ( int i = 0; i < elements.Length; i++ ) {
			// The trigger is aimed from the left to the right buoy and pulled back 6 units along
			// that line, and its z scale is set to the buoy gap plus 12; buoys 20 apart give a z
			// scale of 32.
			elements[i].trigger.transform.position = elements[i].leftBuoy.transform.position;
			elements[i].trigger.transform.LookAt(elements[i].rightBuoy.transform.position);
			elements[i].trigger.transform.Translate(new Vector3(0f, 0f, -6f), Space.Self);
			Vector3 triggerScale = elements[i].trigger.transform.localScale;
			triggerScale.z = Vector3.Distance(elements[i].leftBuoy.transform.position, elements[i].rightBuoy.transform.position);
			elements[i].trigger.transform.localScale = triggerScale + new Vector3(0, 0, 12f);

			// The indicator floats 8 units above the gate midpoint.
			elements[i].indicator.transform.position = Vector3.Lerp(elements[i].leftBuoy.transform.position, elements[i].rightBuoy.transform.position, 0.5f) + Vector3.up * 8;
		}
		
		// Recreate the collider holder
		if (trackCollidersHolder && trackCollisionPrefabMesh) {
			for (var i = trackCollidersHolder.childCount - 1; i >= 0; i--) {
				// Destroy is not allowed in edit mode, so the editor path uses DestroyImmediate;
				// each collider mesh is freed along with its object.
				if (Application.isPlaying) {
					Destroy(trackCollidersHolder.GetChild(i).GetComponent<MeshCollider>().sharedMesh);
					Destroy(trackCollidersHolder.GetChild(i).gameObject);
				} else {
					DestroyImmediate(trackCollidersHolder.GetChild(i).GetComponent<MeshCollider>().sharedMesh);
					DestroyImmediate(trackCollidersHolder.GetChild(i).gameObject);
				}
			}
			
			// Create colliders
			for (var i = 0; i < elements.Length; i++) {
				var newPrefab = new GameObject("TrackCollider_" + i, typeof(MeshCollider));
				newPrefab.transform.parent = trackCollidersHolder;
				newPrefab.transform.position = elements[i].leftBuoy.transform.position;

				// The last segment joins back to element 0, closing the loop.
				var nextElement = elements[(i < elements.Length - 1) ? i + 1 : 0];
				
				newPrefab.transform.LookAt(nextElement.leftBuoy.transform.position);
				var newPrefabMeshCollider = newPrefab.GetComponent<MeshCollider>();
				var newPrefabMesh = Instantiate(trackCollisionPrefabMesh);
				
				var newPrefabMeshPositions = newPrefabMesh.vertices;
				
				for (var ii = 0; ii < newPrefabMeshPositions.Length; ii++) {
					// Template vertices are classed by local x and z: x of 0 is the left side and
					// x above 0 the right, z of 0 is this gate and z of 1 the next.
					var pos = newPrefabMeshPositions[ii];
					// Right Top
					var objAtRightTop = (pos.x > 0f && pos.z == 1f);

					// Left Bottom
					var objAtLeftBottom = (pos.x == 0f && pos.z == 0f);
					
					// Left Top
					var objAtLeftTop = (pos.x == 0f && pos.z == 1f);

					// Right Bottom
					var objAtRightBottom = (pos.x > 0f && pos.z == 0f);

					if (objAtRightBottom)
					{
						// Template corners move to the real buoy positions, expressed in the
						// collider's local frame; the left-bottom corner stays at the origin,
						// which is already the left buoy.
						var vTransformed = newPrefab.transform.InverseTransformPoint(elements[i].rightBuoy.transform.position);
						pos.x = vTransformed.x;
						pos.z = vTransformed.z;
					}

					if (objAtLeftTop) {
						var vTransformed = newPrefab.transform.InverseTransformPoint(nextElement.leftBuoy.transform.position);
						pos.x = vTransformed.x;
						pos.z = vTransformed.z;
					}
					
					if (objAtRightTop)
					{
						var vTransformed = newPrefab.transform.InverseTransformPoint(nextElement.rightBuoy.transform.position);
						pos.x = vTransformed.x;
						pos.z = vTransformed.z;
					}

					// Template heights become a wall reaching from -4 to 16.
					if (pos.y == 0f) {
						pos.y = -4f;
					} else {
						pos.y = 16f;
					}

					// The first segment's near edge is pushed 30 units back, so the area behind
					// the first gate counts as inside.
					if (i == 0 && (objAtLeftBottom || objAtRightBottom)) {
						pos.z = -30f;
					}

					newPrefabMeshPositions[ii] = pos;
				}
				
				newPrefabMesh.SetVertices(newPrefabMeshPositions);
				newPrefabMeshCollider.sharedMesh = newPrefabMesh;
				// Unity only allows convex mesh colliders to act as triggers.
				newPrefabMeshCollider.convex = true;
				newPrefabMeshCollider.isTrigger = true;
			}
		}
	}


	void Start ()
	{
		UpdateTrack();

		// randomly rotate buoys along their position
		var buoys = GetComponentsInChildren<STBTrackElement>();
		for (int i = 0; i < buoys.Length; i++) {
			// Tilts each buoy by a random angle of up to 5 degrees on every axis.
			buoys[i].leftBuoy.transform.Rotate(UnityEngine.Random.Range(-5f, 5f), UnityEngine.Random.Range(-5f, 5f), UnityEngine.Random.Range(-5f, 5f));
			buoys[i].rightBuoy.transform.Rotate(UnityEngine.Random.Range(-5f, 5f), UnityEngine.Random.Range(-5f, 5f), UnityEngine.Random.Range(-5f, 5f));
		}
		
		// Each BuoyPhysics child is cached with its rigidbody and transform for the distance check
		// in Update.
		var floaters = GetComponentsInChildren<BuoyPhysics>();
		for (int i = 0; i < floaters.Length; i++) {
			var floatingObject = new FloatingObject();
			floatingObject.physics = floaters[i];
			floatingObject.rigidbody = floaters[i].GetComponent<Rigidbody>();
			floatingObject.transform = floaters[i].transform;
			floatingObjects.Add(floatingObject);
		}
		
		var meshColliders = trackCollidersHolder.GetComponentsInChildren<MeshCollider>();
		for (int i = 0; i < meshColliders.Length; i++) {
			var meshCol = meshColliders[i];
			var triggerRelay = meshCol.gameObject.AddComponent<TriggerRelay>();
			// The colliders only exist once UpdateTrack above has run, so the relay hook must come
			// after it.
			triggerRelay.onTriggerStayActions.Add(OnTrackColliderTriggerStay);
		}
	}

	private void OnTrackColliderTriggerStay(Collider other) {
		// Only a boat's main collision shape counts, and its controller is looked up on a parent.
		if (other.CompareTag("VesselMainCollisionShape"))
		{
			var b = other.GetComponentInParent<STDBoatController>();
			// The same boat may be added several times per step; only membership is checked.
			boatsInsideTrack.Add(b);
		}	
	}

	public bool IsBoatInsideTrack(STDBoatController boatController) {
		if (boatsInsideTrack.Contains(boatController)) {
			return true;
		}
		return false;
	}

	private List<FloatingObject> floatingObjects = new List<FloatingObject>(200);
	/// <summary>
	/// Emptied at the start of each physics step and refilled by trigger-stay callbacks, so it
	/// reflects the most recent step.
	/// </summary>
	private readonly List<STDBoatController> boatsInsideTrack = new List<STDBoatController>();

	public class FloatingObject
	{
		public Rigidbody rigidbody;
		public BuoyPhysics physics;
		public Transform transform;
	}
	
	void FixedUpdate()
	{
		boatsInsideTrack.Clear();
	}

	void Update()
	{
		var playerPositions = STBRaceManager.instance.GetPlayerPositions();
		for (int i = 0; i < floatingObjects.Count; i++) {
			bool shouldEnable = false;
			var objectPosition = floatingObjects[i].transform.position;
			foreach (var playerPosition in playerPositions) {
				// Objects further than 80 units from every player are made kinematic, with their
				// buoy physics turned off.
				if (Vector3.Distance(objectPosition, playerPosition) < 80f) {
					shouldEnable = true;
					break;
				}
			}
			floatingObjects[i].physics.enabled = shouldEnable;
			floatingObjects[i].rigidbody.isKinematic = !shouldEnable;
		}
	}
}
