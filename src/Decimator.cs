/*
 * Reads the mesh on this object's SkinnedMeshRenderer or MeshFilter, records per-submesh bounding
 * corners and triangle counts, and swaps in a decimated copy built by DecimatorUtility. GetMesh
 * caches the first mesh it finds in original, so Decimate always starts from that source mesh
 * rather than from an earlier result. SetMesh writes results back to whichever renderer component
 * is present. EnsureInfo builds the info array that the submesh modes filter, and Decimate picks
 * one DecimatorUtility overload per mode, passing zones and any skin bones.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering;
using System.Linq;

[ExecuteInEditMode]
public class Decimator : MonoBehaviour {

	public int totalFaces;

	public enum Modes
	{
		total,
		subMeshesEnabled,
		subMeshesSpecific,
		subMeshesWeighted,
	}

	public Modes mode;

	[System.Serializable]
	public class MeshInfo 
	{
		public Vector3 centre;
		public Vector3 size;
		public Vector3[] allPoints = new Vector3[8];
		public int triangles;
		public bool decimate;
		public int faces;
		public int index;
		public float weight = 1.0f;
	}

	public List<DecimatorUtility.DecimatorZone> zones = new List<DecimatorUtility.DecimatorZone>();

	Mesh original;

	[Range(0.01f,10f)]
	public float error = 0.01f;

	public MeshInfo[] info;

	Mesh oldMesh;

	void Awake() {
		// Zero counts as unset and defaults to the whole source mesh, e.g. 300 triangle indices
		// give 100 faces.
		if (totalFaces == 0)
		{
			totalFaces = GetMesh().triangles.Length / 3;
		}
	}

	void OnEnable()
	{
		EnsureInfo();
	}

	public void EnsureInfo()
	{
		Mesh m = GetMesh();

		// GetMesh returns the cached original, so after the first build this normally returns
		// early and keeps edited info values.
		if (m == oldMesh)
			return;
		
		oldMesh = m;
		
		info = new MeshInfo[m.subMeshCount];
		
		var cubeVerts = new Vector3[8];
		
		// Each entry fixes, per axis, where one box corner starts; the branches below raise a
		// negative-infinity axis to the largest coordinate seen and lower a positive-infinity axis
		// to the smallest.
		var extremes = new Vector3[]{
			new Vector3(float.NegativeInfinity,float.NegativeInfinity,float.NegativeInfinity),	// min x, y, z
			new Vector3(float.PositiveInfinity,float.NegativeInfinity,float.NegativeInfinity),	// max x, min y, min z
			new Vector3(float.NegativeInfinity,float.PositiveInfinity,float.NegativeInfinity),	// min x, max y, min z
			new Vector3(float.NegativeInfinity,float.NegativeInfinity,float.PositiveInfinity),	// min x, min y, max z
			new Vector3(float.PositiveInfinity,float.PositiveInfinity,float.NegativeInfinity),	// max x, max y, min z
			new Vector3(float.PositiveInfinity,float.NegativeInfinity,float.PositiveInfinity),	// max x, min y, max z
			new Vector3(float.NegativeInfinity,float.PositiveInfinity,float.PositiveInfinity),	// min x, max y, max z
			new Vector3(float.PositiveInfinity,float.PositiveInfinity,float.PositiveInfinity)	// max x, y, z
		};
		
		Vector3[] allVerts = m.vertices;

		int faces = m.triangles.Length/3;
		
		for (int j=0; j<m.subMeshCount; j++)
		{
			var tris = m.GetTriangles(j);
			
			info[j] = new MeshInfo();
			info[j].index = j;

			float[] realVals = new float[3];
			
			// Reset the corners for every submesh so one submesh's bounds never leak into the
			// next; an empty submesh keeps these infinite values.
			extremes.CopyTo(cubeVerts,0);
			
			// Shared vertices are visited once per index that uses them, which is harmless because
			// the min and max updates repeat to the same result.
			for (int i=0; i<tris.Length; i++)
			{
				var vert = allVerts[tris[i]];
				
				for (int k=0; k<8; k++)
				{
					var cubeVert = cubeVerts[k];
					
					for (int l=0; l<3; l++)
					{					
						realVals[l] = cubeVert[l];
						
						// The threshold only separates the two infinite starting values, so it
						// tests how the corner started, not its current value.
						if (extremes[k][l]<-1000000f) // min
						{
							if (vert[l]>cubeVert[l])
							{
								realVals[l] = vert[l];
							}
						}
						else // max
						{
							if (vert[l]<cubeVert[l])
							{
								realVals[l] = vert[l];
							}
						}
					}
					
					cubeVerts[k] = new Vector3(realVals[0],realVals[1],realVals[2]);
				}
			}
			
			info[j].triangles = tris.Length/3;
			// Both start at the submesh's real count; faces is the editable target that
			// subMeshesSpecific mode passes on.
			info[j].faces = tris.Length / 3;

			// Centre is the mean of the eight corners, e.g. x extremes 0 and 2 give four corners
			// at each and a centre x of 1.
			info[j].centre = cubeVerts.Aggregate(Vector3.zero, (c,v)=>c+v)/8;
			
			// Corners 1, 2 and 3 differ from corner 0 on only x, y and z respectively, so each
			// distance is that axis's extent.
			info[j].size.x = (cubeVerts[1]-cubeVerts[0]).magnitude;
			info[j].size.y = (cubeVerts[2]-cubeVerts[0]).magnitude;
			info[j].size.z = (cubeVerts[3]-cubeVerts[0]).magnitude;
			
			cubeVerts.CopyTo(info[j].allPoints,0);
		}

	}
	
	public void Decimate()
	{
		switch (mode)
		{
			case Modes.total:
				var origMesh = GetMesh();
				var decMesh = DecimatorUtility.Decimate(totalFaces, GetMesh(), zones.ToArray(), bones, rootBone);
				decMesh.name = origMesh.name + " (Decimated)";
				SetMesh(decMesh);
				break;

			case Modes.subMeshesSpecific:
				var meshToDec1 = GetMesh();

				// Only submeshes flagged decimate are passed, keyed by the index stored in
				// EnsureInfo, which is unique per submesh.
				var subSpecific = info.Where(i=>i.decimate).ToDictionary(i=>i.index, i=>i.faces);
				var decMesh3 = DecimatorUtility.Decimate(subSpecific, GetMesh(), zones.ToArray(), bones, rootBone);
				decMesh3.name = meshToDec1.name + " (Decimated)";
				SetMesh(decMesh3);
				break;
			case Modes.subMeshesEnabled:
				var meshToDec = GetMesh();

				var subEnabled = info.Where(i=>i.decimate).ToDictionary(i=>i.index, i=>true);
				var decMesh1 = DecimatorUtility.Decimate(totalFaces, subEnabled, GetMesh(), zones.ToArray(), bones, rootBone);
				decMesh1.name = meshToDec.name + " (Decimated)";
				SetMesh(decMesh1);
				break;
			case Modes.subMeshesWeighted:
				var meshToDec2 = GetMesh();

				var subWeighted = info.Where(i=>i.decimate).ToDictionary(i=>i.index, i=>i.weight);
				var decMesh2 = DecimatorUtility.Decimate(totalFaces, subWeighted, GetMesh(), zones.ToArray(), bones, rootBone);
				decMesh2.name = meshToDec2.name + " (Decimated)";
				SetMesh(decMesh2);
				break;
		}
	}

	/// <summary>
	/// Reads the mesh currently assigned, possibly already decimated, whereas originalCount reads
	/// the cached source.
	/// </summary>
	public int faceCount
	{
		get 
		{
			SkinnedMeshRenderer skin = GetComponent<SkinnedMeshRenderer>();
			
			if (skin)
			{
				return (skin.sharedMesh.triangles.Length / 3);
			}
			else
			{
				MeshFilter mesh = GetComponent<MeshFilter>();
				return (mesh.sharedMesh.triangles.Length / 3);
			}
		}
	}

	public int originalCount
	{
		get 
		{
			return (GetMesh().triangles.Length / 3);
		}
	}
	
	public void SetMesh(Mesh mesh)
	{
		SkinnedMeshRenderer skin = GetComponent<SkinnedMeshRenderer>();
		
		if (skin)
		{
			skin.sharedMesh = mesh;
		}
		else
		{
			MeshFilter mf = GetComponent<MeshFilter>();
			mf.mesh = mesh;
		}
	}

	public Mesh GetCurrentMesh()
	{
		SkinnedMeshRenderer skin = GetComponent<SkinnedMeshRenderer>();
		
		if (skin)
		{
			return skin.sharedMesh;
		}
		else
		{
			MeshFilter mesh = GetComponent<MeshFilter>();
			return mesh.sharedMesh;
		}
	}

	public Transform[] bones
	{
		get {
			SkinnedMeshRenderer skin = GetComponent<SkinnedMeshRenderer>();
			
			if (skin)
			{
				return skin.bones;
			}
			else
			{
				return new Transform[0];
			}
		}
	}

	public Transform rootBone
	{
		get {
			SkinnedMeshRenderer skin = GetComponent<SkinnedMeshRenderer>();
			
			if (skin)
			{
				return skin.rootBone;
			}
			else
			{
				return null;
			}
		}
	}

	/// <summary>
	/// Once cached, original is never replaced by SetMesh, so every later call returns the first
	/// mesh found.
	/// </summary>
	public Mesh GetMesh()
	{
		if (original != null)
		{
			return original;
		}
		SkinnedMeshRenderer skin = GetComponent<SkinnedMeshRenderer>();
		
		if (skin)
		{
			return original = skin.sharedMesh;
		}
		else
		{
			MeshFilter mesh = GetComponent<MeshFilter>();
			return original = mesh.sharedMesh;
		}
	}
	
	/// <summary>
	/// Unlike Decimate, this checks MeshFilter first, reads the current shared mesh rather than the
	/// cached original, and passes no zones or bones.
	/// </summary>
	public void DecimateError()
	{
		var mf = GetComponent<MeshFilter>();
		if (mf) {
			var mesh = mf.sharedMesh;

			// The slider value is divided by 3000, e.g. the default 0.01 becomes about 0.0000033.
			mf.sharedMesh = DecimatorUtility.Decimate( error / (500 * 6), mesh, null, null, null);
		}
		else {
			var smr = GetComponent<SkinnedMeshRenderer>();
			var mesh = smr.sharedMesh;
	
			smr.sharedMesh = DecimatorUtility.Decimate( error / (500 * 6), mesh, null, null, null);
		}
	}
	
}
