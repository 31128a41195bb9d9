/*
 * Refines the attached mesh at startup by repeatedly splitting triangles that are too large or
 * badly shaped. Awake takes the MeshFilter's mesh, then runs a number of splitting passes that
 * depends on the object's name and World._weakSystem. Each pass reads the current mesh into the
 * shared arrays, builds new lists, writes them back into those arrays and calls ApplyMesh, which
 * replaces the mesh. The next pass reads that replacement, so passes must run one after another.
 */
using UnityEngine;
using System.Collections.Generic;

public class MeshSubdivision : MonoBehaviour {
	
	/// <summary>
	/// Current mesh instance; ApplyMesh destroys it and replaces it after every pass.
	/// </summary>
	Mesh _mesh;
	/// <summary>
	/// Working arrays shared by the passes and ApplyMesh, indexed in parallel by vertex, so normals
	/// and uv must have one entry per vertex.
	/// </summary>
	Vector3[] verts;
	Vector3[] norms;
	Vector2[] uvs;
	int[] trigs;
	
	void Awake () {
		// Must run first, because every pass reads from _mesh.
		UpdateMesh();

		// Floor objects get one pass, or three when _weakSystem is false; other objects get two or
		// four. A pass splits each triangle at most once, so more passes give finer results.
		if (name.Contains("floor")) {
			SubdivideLargeTriangles(0.5f);
			if (!World._weakSystem) {
				SubdivideLargeTriangles(0.5f);
				SubdivideLargeTriangles(0.5f);
			}			
		} else {
			SubdivideLargeTriangles(0.5f);
			SubdivideLargeTriangles(0.5f);
			if (!World._weakSystem)
			{
				SubdivideLargeTriangles(0.5f);
				SubdivideLargeTriangles(0.5f);
			}			
		}
		
		_mesh.Optimize();
	}
	
	void Start () {
	
	}
	
	void Update () {
	
	}
	
	/// <summary>
	/// Heron's formula, where s is half the perimeter. Example: sides 3, 4 and 5 give s = 6 and
	/// sqrt(6*3*2*1) = 6.
	/// </summary>
	float TriangleArea (Vector3 va, Vector3 vb, Vector3 vc) {
		float a = (va - vb).magnitude;
		float b = (vb - vc).magnitude;
		float c = (vc - va).magnitude;
		float s = (a+b+c)/2.0f;
		return Mathf.Sqrt(s*(s-a)*(s-b)*(s-c));
	}
	
	/// <summary>
	/// Edges a and b meet at vb, and area = a*b*sin(angle)/2, so area*5 &lt; a*b/2 means that angle
	/// has a sine below 0.2 (roughly under 11.5° or over 168.5°). The other two tests cover vc and
	/// va.
	/// </summary>
	bool WideTriangle (Vector3 va, Vector3 vb, Vector3 vc) {
		float a = (va - vb).magnitude;
		float b = (vb - vc).magnitude;
		float c = (vc - va).magnitude;
		float s = (a+b+c)/2.0f;
		float area = Mathf.Sqrt(s*(s-a)*(s-b)*(s-c));
		if (area*5.0f < a*b/2.0f) {
			return true;
		}
		if (area*5.0f < b*c/2.0f) {
			return true;
		}
		if (area*5.0f < c*a/2.0f) {
			return true;
		}		
		return false;
	}
	
	/// <summary>
	/// True when any edge is more than four times another. Example: sides 1, 4.5 and 4 count, since
	/// 4.5 &gt; 4*1.
	/// </summary>
	bool SkinnyTriangle (Vector3 va, Vector3 vb, Vector3 vc) {
		float a = (va - vb).magnitude;
		float b = (vb - vc).magnitude;
		float c = (vc - va).magnitude;
		if (a > 4.0f*b || a > 4.0f*c) {
			return true;
		}
		if (b > 4.0f*c || b > 4.0f*a) {
			return true;
		}
		if (c > 4.0f*a || c > 4.0f*b) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Rebuilds the mesh with unshared vertices, giving three output vertices per kept triangle and
	/// six per split one.
	/// </summary>
	void SubdivideLargeTriangles (float thresholdArea) {
		verts = _mesh.vertices;
		trigs = _mesh.triangles;
		uvs = _mesh.uv;
		norms = _mesh.normals;
		
		List<Vector3> verNew = new List<Vector3>();
		List<int> triNew = new List<int>();
		List<Vector2> uvNew = new List<Vector2>();
		List<Vector3> normNew = new List<Vector3>();
		
		for (int i = 2; i < trigs.Length; i += 3) {
			int ind3 = trigs[i-2];
			int ind2 = trigs[i-1];
			int ind1 = trigs[i];	
		
			Vector3 a = verts[ind3];
			Vector3 b = verts[ind2];
			Vector3 c = verts[ind1];
			
			Vector3 na = norms[ind3];
			Vector3 nb = norms[ind2];
			Vector3 nc = norms[ind1];
			
			Vector2 ta = uvs[ind3];
			Vector2 tb = uvs[ind2];
			Vector2 tc = uvs[ind1];
			
			float area = TriangleArea(a,b,c);
			
			// A triangle is kept only if it is below the threshold and well shaped; otherwise it
			// is halved. Example with threshold 0.5: area 2 becomes two triangles of 1, then 0.5
			// (not below, so split again), then 0.25.
			if (area < thresholdArea && !SkinnyTriangle(a, b, c) && !WideTriangle(a, b, c)) {
				triNew.Add(verNew.Count);
				triNew.Add(verNew.Count+1);
				triNew.Add(verNew.Count+2);
				
				verNew.Add(a);
				verNew.Add(b);
				verNew.Add(c);				
				
				normNew.Add(na);
				normNew.Add(nb);
				normNew.Add(nc);
				
				uvNew.Add(ta);
				uvNew.Add(tb);
				uvNew.Add(tc);
			}	else {
				// Splits at the midpoint of the longest edge. Normals are averaged and
				// renormalized, and uvs are averaged. Ties fall to the last branch, so an
				// equilateral triangle splits edge ca. Both halves keep the a, b, c winding.
				float ab = (b-a).magnitude;
				float bc = (c-b).magnitude;
				float ca = (a-c).magnitude;
					
				if (ab > bc && ab > ca) {
					Vector3 ma1 = (a + b)/2.0f;
					Vector3 nma1 = ((na + nb)/2.0f).normalized;
					Vector2 uma1 = (ta + tb)/2.0f;

					triNew.Add(verNew.Count);
					triNew.Add(verNew.Count+1);
					triNew.Add(verNew.Count+2);
					
					verNew.Add(a);
					verNew.Add(ma1);
					verNew.Add(c);
					
					normNew.Add(na);
					normNew.Add(nma1);
					normNew.Add(nc);
					
					uvNew.Add(ta);
					uvNew.Add(uma1);
					uvNew.Add(tc);
									
					triNew.Add(verNew.Count);
					triNew.Add(verNew.Count+1);
					triNew.Add(verNew.Count+2);
					
					verNew.Add(c);
					verNew.Add(ma1);
					verNew.Add(b);
					
					normNew.Add(nc);
					normNew.Add(nma1);
					normNew.Add(nb);
					
					uvNew.Add(tc);
					uvNew.Add(uma1);
					uvNew.Add(tb);
								
				} else if (bc > ab && bc > ca) {
					Vector3 mb1 = (b + c)/2.0f;
					Vector3 nmb1 = ((nb + nc)/2.0f).normalized;
					Vector2 umb1 = (tb + tc)/2.0f;

					triNew.Add(verNew.Count);
					triNew.Add(verNew.Count+1);
					triNew.Add(verNew.Count+2);
					
					verNew.Add(b);
					verNew.Add(mb1);
					verNew.Add(a);
					
					normNew.Add(nb);
					normNew.Add(nmb1);
					normNew.Add(na);
					
					uvNew.Add(tb);
					uvNew.Add(umb1);
					uvNew.Add(ta);
					
					
					triNew.Add(verNew.Count);
					triNew.Add(verNew.Count+1);
					triNew.Add(verNew.Count+2);
					
					verNew.Add(a);
					verNew.Add(mb1);
					verNew.Add(c);
					
					normNew.Add(na);
					normNew.Add(nmb1);
					normNew.Add(nc);
					
					uvNew.Add(ta);
					uvNew.Add(umb1);
					uvNew.Add(tc);
								
				} else {
					Vector3 mc1 = (c + a)/2.0f;
					Vector3 nmc1 = ((nc + na)/2.0f).normalized;
					Vector2 umc1 = (tc + ta)/2.0f;

					triNew.Add(verNew.Count);
					triNew.Add(verNew.Count+1);
					triNew.Add(verNew.Count+2);
					
					verNew.Add(c);
					verNew.Add(mc1);
					verNew.Add(b);
					
					normNew.Add(nc);
					normNew.Add(nmc1);
					normNew.Add(nb);

					uvNew.Add(tc);
					uvNew.Add(umc1);
					uvNew.Add(tb);

					triNew.Add(verNew.Count);
					triNew.Add(verNew.Count+1);
					triNew.Add(verNew.Count+2);
					
					verNew.Add(b);
					verNew.Add(mc1);
					verNew.Add(a);
					
					normNew.Add(nb);
					normNew.Add(nmc1);
					normNew.Add(na);
					
					uvNew.Add(tb);
					uvNew.Add(umc1);
					uvNew.Add(ta);
				}				
			}

		}

		verts = verNew.ToArray();
		norms = normNew.ToArray();
		uvs = uvNew.ToArray();
		trigs = triNew.ToArray();
		
		ApplyMesh();
	}	
		
	/// <summary>
	/// Splits every triangle, keeping the existing vertices and appending new ones that are not
	/// shared with neighbours. Without center, the three edge midpoints make four triangles, and
	/// the original slot becomes a, mid-ab, mid-ac. With center, the centroid makes three triangles
	/// that share it.
	/// </summary>
	void Subdivide (bool center) {
		verts = _mesh.vertices;
		trigs = _mesh.triangles;
		uvs = _mesh.uv;
		norms = _mesh.normals;
		
		List<Vector3> verNew = new List<Vector3>(verts);
		List<int> triNew = new List<int>(trigs);
		List<Vector2> uvNew = new List<Vector2>(uvs);
		List<Vector3> normNew = new List<Vector3>(norms);
		
		if (!center) {
			for (int i = 2; i < trigs.Length; i += 3) {
				int ind3 = trigs[i-2];
				int ind2 = trigs[i-1];
				int ind1 = trigs[i];	
			
					
				int ind31 = i-2;
				int ind21 = i-1;
				int ind11 = i;
			
				Vector3 a = verts[ind3];
				Vector3 b = verts[ind2];
				Vector3 c = verts[ind1];
				
				Vector3 na = norms[ind3];
				Vector3 nb = norms[ind2];
				Vector3 nc = norms[ind1];
				
				Vector2 ta = uvs[ind3];
				Vector2 tb = uvs[ind2];
				Vector2 tc = uvs[ind1];
				
				Vector3 mab = (a + b)/2.0f;
				Vector3 mbc = (b + c)/2.0f;
				Vector3 mac = (a + c)/2.0f;
				
				Vector3 nab = ((na + nb)/2.0f).normalized;
				Vector3 nbc = ((nb + nc)/2.0f).normalized;
				Vector3 nac = ((na + nc)/2.0f).normalized;
				
				Vector2 uab = (ta + tb)/2.0f;
				Vector2 ubc = (tb + tc)/2.0f;
				Vector2 uac = (ta + tc)/2.0f;
				
				// Indices the appended midpoints will have: ind for ab, ind1_ for bc, ind2_ for
				// ac.
				int ind = verNew.Count; 
				int ind1_ = verNew.Count+1;
				int ind2_ = verNew.Count+2;
				
				verNew.Add(mab);
				verNew.Add(mbc);
				verNew.Add(mac);
				
				normNew.Add(nab);
				normNew.Add(nbc);
				normNew.Add(nac);
				
				uvNew.Add(uab);
				uvNew.Add(ubc);
				uvNew.Add(uac);
								
				triNew[ind31] = ind3;
				triNew[ind21] = ind;
				triNew[ind11] = ind2_;			
				
				triNew.Add(ind);
				triNew.Add(ind1_);
				triNew.Add(ind2_);
				
				triNew.Add(ind);
				triNew.Add(ind2);
				triNew.Add(ind1_);
				
				triNew.Add(ind2_);
				triNew.Add(ind1_);
				triNew.Add(ind1);
			}
		} else {
			for (int i = 2; i < trigs.Length; i += 3) {
				int ind3 = trigs[i-2];
				int ind2 = trigs[i-1];
				int ind1 = trigs[i];	
			
					
				int ind31 = i-2;
				int ind21 = i-1;
				int ind11 = i;
			
				Vector3 a = verts[ind3];
				Vector3 b = verts[ind2];
				Vector3 c = verts[ind1];
				
				Vector3 na = norms[ind3];
				Vector3 nb = norms[ind2];
				Vector3 nc = norms[ind1];
				
				Vector2 ta = uvs[ind3];
				Vector2 tb = uvs[ind2];
				Vector2 tc = uvs[ind1];
				
				Vector3 mab = (a + b + c)/3.0f;
				
				Vector3 nab = ((na + nb + nc)/3.0f).normalized;
				
				Vector2 uab = (ta + tb + tc)/3.0f;

				
				int ind = verNew.Count;
				
				verNew.Add(mab);

				normNew.Add(nab);

				uvNew.Add(uab);
				
				triNew[ind31] = ind3;
				triNew[ind21] = ind2;
				triNew[ind11] = ind;						
				
				triNew.Add(ind);
				triNew.Add(ind2);
				triNew.Add(ind1);
				
				triNew.Add(ind3);
				triNew.Add(ind);
				triNew.Add(ind1);				
			}			
		}
		
		verts = verNew.ToArray();
		norms = normNew.ToArray();
		uvs = uvNew.ToArray();
		trigs = triNew.ToArray();
		
		ApplyMesh();
	}
	
	/// <summary>
	/// Vertices are assigned before triangles because Unity checks triangle indices against the
	/// current vertex count.
	/// </summary>
	void ApplyMesh () {
		Destroy(_mesh);
		_mesh = new Mesh();
		_mesh.vertices = verts;
		_mesh.uv = uvs;
		_mesh.normals = norms;
		_mesh.triangles = trigs;
		_mesh.RecalculateBounds();
				
		GetComponent<MeshFilter>().mesh = _mesh;	
	}
	
	/// <summary>
	/// MeshFilter.mesh gives this object its own mesh instance, so edits leave the shared asset
	/// unchanged.
	/// </summary>
	void UpdateMesh () {
		_mesh = GetComponent<MeshFilter>().mesh;
	}
}
