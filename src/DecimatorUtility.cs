using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Every vertex ever created, indexed by its original mesh index. Collapsed vertices stay in it, so
/// face indices always resolve.
/// </summary>
public static class DecimatorUtility {
  private static Vertex[] allVertices;

  /// <summary>
  /// Only the vertices that are still live. BuildMesh writes these out in the order they enumerate.
  /// </summary>
  private static Dictionary<uint, Vertex> vertices;

  public enum Mode {
    curvature,
    curvatureAndArea,
    justArea,
  }

  public static Mode mode = Mode.curvatureAndArea;

  private static HashSet<uint> contracted = new HashSet<uint>();

  /// <summary>
  /// Original triangle count of each submesh, keyed by submesh index.
  /// </summary>
  private static Dictionary<int, int> original;

  private static Transform rootBone;

  private static DecimatorZone[] zones;

  private static Matrix4x4[] boneMatrices;
  private static Matrix4x4[] bindPoses;
  private static Transform[] bones;

  /// <summary>
  /// One mesh vertex, its attributes, and the cheapest collapse from it onto a neighbour.
  /// </summary>
  private class Vertex {
    public uint index;

    public bool preserve;

    public HashSet<Vertex> neighbours = new HashSet<Vertex>();

    public HashSet<Face> faces = new HashSet<Face>();

    public HashSet<int> subMeshes = new HashSet<int>();

    /// <summary>
    /// The submesh of the last face seen for this vertex while building faces. When the vertex is
    /// shared, earlier submeshes are not kept here.
    /// </summary>
    public int useSubMesh;

    public float removalCost = float.PositiveInfinity;
    public Vertex removalCandidate;

    public Vector3 n;
    public Vector3 v;

    public Vector2 uv1;
    public Vector2 uv2;
    public BoneWeight bw;
    public Color color;

    private uint[] tvertices = new uint[3];

    private Triangle triangle = new Triangle();

    public float area {
      get {
        var ret = 0f;
        foreach (var face in faces) {
          ret += face.area;
        }

        return ret;
      }
    }

    public void RemoveIfNonNeighbour(Vertex v) {
      neighbours.Remove(v);
    }

    private static List<Face> candidateFaces = new List<Face>();

    /// <summary>
    /// Finds the neighbour this vertex can merge into at the least cost. A preserved vertex, or one
    /// with no usable neighbour, keeps an infinite cost and a null candidate.
    /// </summary>
    public void CalculateError() {
      removalCandidate = null;
      removalCost = float.PositiveInfinity;

      // A preserved vertex never moves. A preserved neighbour is also never chosen, so boundary
      // edges keep their shape.
      if (preserve) {
        return;
      }

      foreach (var n in neighbours) {
        if (n.preserve) {
          continue;
        }

        var uvErr = 0f;
        var isSafe = true;
        foreach (var face in faces) {
          // Builds each face as it would look after the move, with this vertex swapped for the
          // neighbour.
          face.vertices.CopyTo(tvertices, 0);
          for (var i = 0; i < 3; i++) {
            if (tvertices[i] == index) {
              tvertices[i] = n.index;
            }
          }

          var nor = CalculateNormal(tvertices);
          // A clear normal that turns 90 degrees or more would fold the surface over, so that
          // neighbour is rejected. Near-degenerate normals (squared length 0.01 or less) skip this
          // test.
          if (nor.sqrMagnitude > 0.01f && Vector3.Dot(nor, face.normal) <= 0) {
            isSafe = false;
            break;
          }

          triangle.Initialize(allVertices[tvertices[0]], allVertices[tvertices[1]], allVertices[tvertices[2]], true);

          // When this vertex's old position lies inside the moved face, the UV interpolated there
          // is compared with its own UV. The worst mismatch raises the cost.
          var bary = triangle.Bary(v);
          if (bary.x >= 0f && bary.y >= 0f && bary.z >= 0f) {
            var nuv1 = triangle.CalculateUV(bary, allVertices[tvertices[0]].uv1, allVertices[tvertices[1]].uv1, allVertices[tvertices[2]].uv1);
            uvErr = Mathf.Max(uvErr, (nuv1 - uv1).magnitude);
          }
        }

        if (!isSafe) {
          continue;
        }


        var curvature = 0f;

        candidateFaces.Clear();

        // Faces that contain both this vertex and the neighbour, meaning the faces on their shared
        // edge.
        candidateFaces.AddRange(n.faces.Where(f => f.HasVertex(this)));

        // Fewer than two shared faces means the edge is not interior, so no cost is set for that
        // neighbour.
        if (candidateFaces.Count >= 2) {
          foreach (var face in n.faces) {
            var minCurvature = 1f;
            foreach (var fc in candidateFaces) {
              float dotProd = Vector3.Dot(face.normal, fc.normal) * (hasNormals ? Vector3.Dot(this.n, n.n) : 1f);
              // Maps the normal agreement to 0..1. Parallel normals (dot 1) give 0 and opposite
              // normals (dot -1) give 1. For example, perpendicular normals give 0.5.
              minCurvature = Mathf.Min(minCurvature, (1f - dotProd) / 2f);
            }
            curvature = Mathf.Max(curvature, minCurvature);
          }

          var ucost = 0f;
          // In every mode a larger UV error raises the cost. In curvatureAndArea, for example,
          // curvature 0.25 over area 2 with no UV error gives 1 * 0.5 * 2 = 1.
          switch (mode) {
            case Mode.curvature:
              ucost = (1f + uvErr) * curvature;
              break;
            case Mode.curvatureAndArea:
              ucost = (1f + uvErr) * (curvature * 2f) * area;
              break;
            case Mode.justArea:
              ucost = uvErr + area;
              break;
          }
          // The zone weight is taken at the neighbour's position. A zone weight below 1 makes
          // collapses there cheaper, and one above 1 protects them.
          ucost *= GetWeight(n);

          if (ucost < removalCost) {
            removalCost = ucost;
            removalCandidate = n;
          }
        }
      }
    }

    /// <summary>
    /// Lets a Vertex be passed where a position is needed, such as CalculateNormal.
    /// </summary>
    public static implicit operator Vector3(Vertex v) {
      return v.v;
    }
  }

  private class Face {
    public int subMesh;

    public bool removed;

    public uint[] vertices;

    public Vector3 normal;

    private bool calculatedArea;
    private float lastArea;

    /// <summary>
    /// Cached until Replace moves one of the corners.
    /// </summary>
    public float area {
      get {
        if (calculatedArea) {
          return lastArea;
        }

        var vert0 = allVertices[vertices[0]].v;
        var vert1 = allVertices[vertices[1]].v;
        var vert2 = allVertices[vertices[2]].v;
        lastArea = Vector3.Cross(vert2 - vert0, vert1 - vert0).magnitude / 2f;
        calculatedArea = true;
        return lastArea;
      }
    }

    /// <summary>
    /// Moves this face from vertex u to vertex v. Neighbour links of all three corners are cut from
    /// u and then rebuilt from the face's new corners.
    /// </summary>
    public void Replace(Vertex u, Vertex v) {
      calculatedArea = false;
      v.faces.Add(this);
      u.faces.Remove(this);

      var uidx = u.index;
      var vidx = v.index;
      for (var i = 0; i < 3; i++) {
        var v0 = allVertices[vertices[i]];
        u.neighbours.Remove(v0);
        v0.neighbours.Remove(u);
        if (vertices[i] == uidx) {
          vertices[i] = vidx;
        }
      }

      for (var i = 0; i < 3; i++) {
        var v0 = allVertices[vertices[i]];
        for (var j = 0; j < 3; j++) {
          if (i != j) {
            var v1 = allVertices[vertices[j]];
            v0.neighbours.Add(v1);
          }
        }
      }
    }

    public bool HasVertex(Vertex v) {
      // Removed faces match no vertex, so stale references in neighbour sets are ignored.
      if (removed) {
        return false;
      }

      var idx = v.index;
      return vertices[0] == idx || vertices[1] == idx || vertices[2] == idx;
    }
  }

  [System.Serializable]
  public class DecimatorZone {
    public Vector3 centre;
    /// <summary>
    /// Half-extents of the zone box. A point counts as inside when each axis offset is strictly
    /// less than these.
    /// </summary>
    public Vector3 size = Vector3.one;
    public float weight = 1f;
  }

  public class MovedPair {
    public Vector3 from;
    public Vector3 to;
  }

  private static Face[] removeFaces = new Face[50];

  private static Vertex[] tmpNeighbours = new Vertex[100];

  public static List<Vector3> weighted = new List<Vector3>();

  private static void CalculateErrors() {
    foreach (var v in allVertices) {
      v.CalculateError();
    }
  }

  /// <summary>
  /// Any edge used by fewer than two of its vertex's faces is an open boundary. Both of its ends
  /// are marked so they are never collapsed.
  /// </summary>
  private static void SpecifyPreserved() {
    foreach (var v in allVertices) {
      foreach (var n in v.neighbours) {
        var sharedFaces = 0;
        foreach (var f in v.faces) {
          if (f.HasVertex(n)) {
            sharedFaces++;
          }
        }

        if (sharedFaces < 2) {
          v.preserve = true;
          n.preserve = true;
        }
      }
    }
  }

  /// <summary>
  /// Order matters here. Vertices must exist before faces link to them, and boundaries must be
  /// marked before costs are computed.
  /// </summary>
  private static void Prepare(Mesh mesh, HashSet<Face> faces) {
    original = new Dictionary<int, int>();

    var all = new int[mesh.subMeshCount][];
    for (var i = 0; i < mesh.subMeshCount; i++) {
      all[i] = mesh.GetTriangles(i);

      // Triangle count per submesh, for example 300 indices give 100 triangles.
      original[i] = all[i].Length / 3;
    }

    InitializeVertices(mesh);
    CalculateFaces(all, faces);

    SpecifyPreserved();

    CalculateErrors();
  }

  /// <summary>
  ///   This function decimates a given mesh to a certain number of faces.
  /// </summary>
  /// <param name="numberOfFaces">The target number of faces.</param>
  /// <param name="mesh">The mesh to decimate.</param>
  /// <param name="useZones">The set of zones to be used to bias the process.</param>
  /// <param name="useBones">The set of bones to be used to determine the location of weighted vertices.</param>
  /// <param name="useRootBone">The root bone to be used to translate skinned vertex positions into world points.</param>
  /// <returns>The new mesh with the decimated triangles.</returns>
  public static Mesh Decimate(int numberOfFaces, Mesh mesh, DecimatorZone[] useZones = null, Transform[] useBones = null,
    Transform useRootBone = null) {
    bones = useBones;
    rootBone = useRootBone;
    zones = useZones;

    weighted.Clear();

    SetupBones(mesh);

    var faces = new HashSet<Face>();
    Prepare(mesh, faces);

    RemoveFaces(numberOfFaces, faces);

    return BuildMesh(mesh, faces);
  }

  /// <summary>
  ///   This function decimates a given mesh to a certain number of faces per submesh.
  /// </summary>
  /// <param name="subMeshCounts">The target number of faces per submesh.</param>
  /// <param name="mesh">The mesh to decimate.</param>
  /// <param name="useZones">The set of zones to be used to bias the process.</param>
  /// <param name="useBones">The set of bones to be used to determine the location of weighted vertices.</param>
  /// <param name="useRootBone">The root bone to be used to translate skinned vertex positions into world points.</param>
  /// <returns>The new mesh with the decimated triangles.</returns>
  public static Mesh Decimate(Dictionary<int, int> subMeshCounts, Mesh mesh, DecimatorZone[] useZones = null,
    Transform[] useBones = null, Transform useRootBone = null) {
    weighted.Clear();

    var lookup = new int[mesh.subMeshCount];
    for (int i = 0, c = mesh.subMeshCount; i < c; i++) {
      // A submesh with no entry gets 0, and a target of 0 leaves that submesh untouched.
      lookup[i] = subMeshCounts.ContainsKey(i) ? subMeshCounts[i] : 0;
    }

    return Decimate(lookup, mesh, useZones, useBones, useRootBone);
  }

  /// <summary>
  ///   This function decimates a given mesh to a certain number of faces per submesh.
  /// </summary>
  /// <param name="subMeshCounts">The target number of faces per submesh.</param>
  /// <param name="mesh">The mesh to decimate.</param>
  /// <param name="useZones">The set of zones to be used to bias the process.</param>
  /// <param name="useBones">The set of bones to be used to determine the location of weighted vertices.</param>
  /// <param name="useRootBone">The root bone to be used to translate skinned vertex positions into world points.</param>
  /// <returns>The new mesh with the decimated triangles.</returns>
  public static Mesh Decimate(int[] subMeshCounts, Mesh mesh, DecimatorZone[] useZones = null,
    Transform[] useBones = null, Transform useRootBone = null) {
    weighted.Clear();

    bones = useBones;
    rootBone = useRootBone;
    zones = useZones;

    SetupBones(mesh);

    var faces = new HashSet<Face>();
    Prepare(mesh, faces);

    RemoveFaces(original, faces, subMeshCounts);

    return BuildMesh(mesh, faces);
  }

  /// <summary>
  ///   This function decimates a given mesh to a certain number of faces.
  /// </summary>
  /// <param name="numberOfFaces">The target number of faces.</param>
  /// <param name="useSubMeshes">The table of submeshes that can be decimated.</param>
  /// <param name="mesh">The mesh to decimate.</param>
  /// <param name="useZones">The set of zones to be used to bias the process.</param>
  /// <param name="useBones">The set of bones to be used to determine the location of weighted vertices.</param>
  /// <param name="useRootBone">The root bone to be used to translate skinned vertex positions into world points.</param>
  /// <returns>The new mesh with the decimated triangles.</returns>
  public static Mesh Decimate(int numberOfFaces, Dictionary<int, bool> useSubMeshes, Mesh mesh,
    DecimatorZone[] useZones = null, Transform[] useBones = null, Transform useRootBone = null) {
    weighted.Clear();

    var lookup = new bool[mesh.subMeshCount];

    for (int i = 0, c = mesh.subMeshCount; i < c; i++) {
      // Submeshes missing from the table are not decimated.
      lookup[i] = useSubMeshes.ContainsKey(i) && useSubMeshes[i];
    }

    return Decimate(numberOfFaces, lookup, mesh, useZones, useBones, useRootBone);
  }

  /// <summary>
  ///   This function decimates a given mesh to a certain number of faces.
  /// </summary>
  /// <param name="numberOfFaces">The target number of faces.</param>
  /// <param name="useSubMeshes">The array of submeshes that can be decimated.</param>
  /// <param name="mesh">The mesh to decimate.</param>
  /// <param name="useZones">The set of zones to be used to bias the process.</param>
  /// <param name="useBones">The set of bones to be used to determine the location of weighted vertices.</param>
  /// <param name="useRootBone">The root bone to be used to translate skinned vertex positions into world points.</param>
  /// <returns>The new mesh with the decimated triangles.</returns>
  public static Mesh Decimate(int numberOfFaces, bool[] useSubMeshes, Mesh mesh, DecimatorZone[] useZones = null,
    Transform[] useBones = null, Transform useRootBone = null) {
    weighted.Clear();

    bones = useBones;
    rootBone = useRootBone;
    zones = useZones;

    SetupBones(mesh);

    var faces = new HashSet<Face>();
    Prepare(mesh, faces);

    RemoveFaces(numberOfFaces, original, faces, useSubMeshes);

    return BuildMesh(mesh, faces);
  }

  /// <summary>
  ///   This function decimates a given mesh to a certain number of faces.
  /// </summary>
  /// <param name="numberOfFaces">The target number of faces.</param>
  /// <param name="subMeshWeights">The table of weights to be applied per submesh.</param>
  /// <param name="mesh">The mesh to decimate.</param>
  /// <param name="useZones">The set of zones to be used to bias the process.</param>
  /// <param name="useBones">The set of bones to be used to determine the location of weighted vertices.</param>
  /// <param name="useRootBone">The root bone to be used to translate skinned vertex positions into world points.</param>
  /// <returns>The new mesh with the decimated triangles.</returns>
  public static Mesh Decimate(int numberOfFaces, Dictionary<int, float> subMeshWeights, Mesh mesh,
    DecimatorZone[] useZones = null, Transform[] useBones = null, Transform useRootBone = null) {
    weighted.Clear();

    var lookup = new float[mesh.subMeshCount];

    for (int i = 0, c = mesh.subMeshCount; i < c; i++) {
      // A missing weight of 0 excludes that submesh from selection.
      lookup[i] = subMeshWeights.ContainsKey(i) ? subMeshWeights[i] : 0f;
    }

    return Decimate(numberOfFaces, lookup, mesh, useZones, useBones, useRootBone);
  }

  /// <summary>
  ///   This function decimates a given mesh to a certain number of faces.
  /// </summary>
  /// <param name="numberOfFaces">The target number of faces.</param>
  /// <param name="subMeshWeights">The array of weights to be applied per submesh.</param>
  /// <param name="mesh">The mesh to decimate.</param>
  /// <param name="useZones">The set of zones to be used to bias the process.</param>
  /// <param name="useBones">The set of bones to be used to determine the location of weighted vertices.</param>
  /// <param name="useRootBone">The root bone to be used to translate skinned vertex positions into world points.</param>
  /// <returns>The new mesh with the decimated triangles.</returns>
  public static Mesh Decimate(int numberOfFaces, float[] subMeshWeights, Mesh mesh, DecimatorZone[] useZones = null,
    Transform[] useBones = null, Transform useRootBone = null) {
    weighted.Clear();

    bones = useBones;
    rootBone = useRootBone;
    zones = useZones;

    SetupBones(mesh);

    var faces = new HashSet<Face>();
    Prepare(mesh, faces);

    RemoveFaces(numberOfFaces, original, faces, subMeshWeights);

    return BuildMesh(mesh, faces);
  }

  /// <summary>
  ///   This function decimates a given mesh to a certain error threshold.
  /// </summary>
  /// <param name="maxError">The maximum error deviation allowed.</param>
  /// <param name="mesh">The mesh to decimate.</param>
  /// <param name="useZones">The set of zones to be used to bias the process.</param>
  /// <param name="useBones">The set of bones to be used to determine the location of weighted vertices.</param>
  /// <param name="useRootBone">The root bone to be used to translate skinned vertex positions into world points.</param>
  /// <returns>The new mesh with the decimated triangles.</returns>
  public static Mesh DecimateByError(float maxError, Mesh mesh, DecimatorZone[] useZones = null,
    Transform[] useBones = null, Transform useRootBone = null) {
    weighted.Clear();

    bones = useBones;
    rootBone = useRootBone;
    zones = useZones;

    SetupBones(mesh);

    var faces = new HashSet<Face>();
    Prepare(mesh, faces);

    RemoveFaces(maxError, faces);

    return BuildMesh(mesh, faces);
  }

  /// <summary>
  ///   This function decimates a given mesh to a certain error threshold.
  /// </summary>
  /// <param name="maxError">The maximum error deviation allowed.</param>
  /// <param name="mesh">The mesh to decimate.</param>
  /// <param name="useZones">The set of zones to be used to bias the process.</param>
  /// <param name="useBones">The set of bones to be used to determine the location of weighted vertices.</param>
  /// <param name="useRootBone">The root bone to be used to translate skinned vertex positions into world points.</param>
  /// <returns>The new mesh with the decimated triangles.</returns>
  public static Mesh Decimate(float maxError, Mesh mesh, DecimatorZone[] useZones = null, Transform[] useBones = null,
    Transform useRootBone = null) {
    return DecimateByError(maxError, mesh, useZones, useBones, useRootBone);
  }

  /// <summary>
  /// Without bones there are no bone matrices, and GetWeight uses the mesh-space positions.
  /// </summary>
  private static void SetupBones(Mesh mesh) {
    if (bones == null || bones.Length == 0) {
      boneMatrices = null;
      return;
    }

    boneMatrices = new Matrix4x4[bones.Length];
    var bindPoses = mesh.bindposes;
    for (int i = 0, c = bones.Length; i < c; i++) {
      // A bone matrix times its bind pose maps a mesh-space vertex to the bone's current world
      // position.
      boneMatrices[i] = bones[i].localToWorldMatrix * bindPoses[i];
    }
  }

  private static Mesh BuildMesh(Mesh mesh, HashSet<Face> faces) {
    var m = new Mesh();

    // Maps surviving original indices to compact new indices. It uses the same enumeration order
    // as the attribute arrays below.
    var remapVertices = new Dictionary<uint, int>();
    var curr = 0;
    foreach (var vert in vertices.Values) {
      remapVertices[vert.index] = curr++;
    }

    m.subMeshCount = mesh.subMeshCount;
    m.vertices = vertices.Values.Select(v => (Vector3) v).ToArray();

    if (hasUv) {
      m.uv = vertices.Values.Select(v => v.uv1).ToArray();
    }

    if (hasNormals) {
      m.normals = vertices.Values.Select(v => v.n).ToArray();
    }

    if (hasUv2) {
      m.uv2 = vertices.Values.Select(v => v.uv2).ToArray();
    }

    if (hasColor) {
      m.colors = vertices.Values.Select(v => v.color).ToArray();
    }

    for (var i = 0; i < mesh.subMeshCount; i++) {
      var j = i;
      m.SetTriangles(
        faces.Where(f => f.subMesh == j)
          .SelectMany(f => f.vertices)
          .Select(v => remapVertices[v])
          .ToArray(), i);
    }

    if (hasBoneWeights) {
      m.bindposes = mesh.bindposes;
      m.boneWeights = vertices.Values.Select(v => v.bw).ToArray();
    }

    m.RecalculateBounds();

    return m;
  }

  private static bool hasUv;
  private static bool hasUv2;
  private static bool hasNormals;
  private static bool hasColor;
  private static bool hasBoneWeights;

  private static void RemoveFaces(int numberOfFaces, HashSet<Face> faces) {
    while (faces.Count > numberOfFaces) {
      var curr = GetLowestCost();

      // A cost above 10000, including infinity for vertices with no candidate, ends the run even
      // if the target is not met.
      if (curr == null || curr.removalCost > 10000f) {
        break;
      }

      var other = curr.removalCandidate;

      Collapse(faces, curr, other);
    }
  }

  private static void RemoveFaces(int numberOfFaces, Dictionary<int, int> originalInfo, HashSet<Face> faces,
    float[] lookup) {
    while (faces.Count > numberOfFaces) {
      var curr = GetLowestCost(lookup);

      if (curr == null || curr.removalCost > 10000f) {
        break;
      }

      var other = curr.removalCandidate;

      Collapse(faces, curr, other);
    }
  }

  private static void RemoveFaces(int numberOfFaces, Dictionary<int, int> originalInfo, HashSet<Face> faces,
    bool[] lookup) {
    while (faces.Count > numberOfFaces) {
      var curr = GetLowestCost(lookup);

      if (curr == null || curr.removalCost > 10000f) {
        break;
      }

      var other = curr.removalCandidate;

      Collapse(faces, curr, other);
    }
  }

  /// <summary>
  /// Works through each submesh in turn. Each collapse can remove faces from other submeshes too,
  /// yet the whole drop in faces is counted against the current one.
  /// </summary>
  private static void RemoveFaces(Dictionary<int, int> originalInfo, HashSet<Face> faces, int[] lookup) {
    for (var i = 0; i < originalInfo.Count; i++) {
      if (lookup[i] != 0) {
        var target = lookup[i];
        var curr = originalInfo[i];

        while (curr > target) {
          var last = faces.Count;

          var cheapest = GetLowestCost(i);

          if (cheapest == null || cheapest.removalCost > 10000f) {
            break;
          }

          var other = cheapest.removalCandidate;

          Collapse(faces, cheapest, other);
          // A collapse usually removes two faces, the pair on the collapsed edge.
          curr -= last - faces.Count;
        }
      }
    }
  }

  private static void RemoveFaces(float maxError, HashSet<Face> faces) {
    // The error limit is scaled into cost units. For example, maxError 50 becomes a cost limit of
    // 0.01.
    maxError /= 5000f;

    while (true) {
      var curr = GetLowestCost();

      if (curr == null || curr.removalCost > maxError) {
        break;
      }

      var other = curr.removalCandidate;

      Collapse(faces, curr, other);
    }
  }

  /// <summary>
  /// Merges u into v. v keeps its position and attributes, while its normal becomes the average of
  /// the two.
  /// </summary>
  private static void Collapse(HashSet<Face> faces, Vertex u, Vertex v) {
    var nn = u.neighbours.Count;

    v.n = (v.n + u.n).normalized;

    if (nn > tmpNeighbours.Length) {
      tmpNeighbours = new Vertex[nn];
    }
    u.neighbours.CopyTo(tmpNeighbours);

    var nf = 0;
    // Faces holding both u and v would become degenerate, so they are dropped.
    foreach (var f in u.faces) {
      if (f.HasVertex(v)) {
        removeFaces[nf++] = f;
      }
    }

    for (var i = 0; i < nf; i++) {
      u.faces.Remove(removeFaces[i]);
      faces.Remove(removeFaces[i]);

      for (var j = 0; j < nn; j++) {
        tmpNeighbours[j].faces.Remove(removeFaces[i]);
      }
    }

    // Copies the set first because Replace removes faces from u.faces during the loop.
    foreach (var f in u.faces.ToList()) {
      f.Replace(u, v);
    }

    for (var i = 0; i < nf; i++) {
      // Marked only after the rebuild, so HasVertex skips them from now on.
      removeFaces[i].removed = true;
    }

    vertices.Remove(u.index);
    // Only the old neighbours of u can have changed cost, so only they are recomputed.
    for (var i = 0; i < nn; i++) {
      tmpNeighbours[i].CalculateError();
    }
  }

  private static float GetWeight(Vertex vertex) {
    if (zones == null || zones.Length == 0) {
      return 1f;
    }

    // Skinned position from the first two bone influences only. For example, weights 0.7 and 0.3
    // blend the two bone-space points 70/30. Without bones both matrices are the identity and the
    // vertex keeps its own position.
    var boneMatrix0 = boneMatrices == null ? Matrix4x4.identity : boneMatrices[vertex.bw.boneIndex0];
    var boneMatrix1 = boneMatrices == null ? Matrix4x4.identity : boneMatrices[vertex.bw.boneIndex1];

    var vert = vertex.v;

    var pos0 = boneMatrix0.MultiplyPoint3x4(vert);
    var pos1 = boneMatrix1.MultiplyPoint3x4(vert);

    if (boneMatrices != null) {
      pos0 = pos0 * vertex.bw.weight0 + pos1 * vertex.bw.weight1;
    }

    var weight = 1f;

    foreach (var zone in zones) {
      // Zone centres are relative to the root bone's root, or to the world origin without one.
      var point = pos0 - (zone.centre + (rootBone ? rootBone.root.position : Vector3.zero));
      if (Mathf.Abs(point.x) < zone.size.x) {
        if (Mathf.Abs(point.y) < zone.size.y) {
          if (Mathf.Abs(point.z) < zone.size.z) {
            // Overlapping zones multiply. For example, 0.5 and 2 give 1.
            weight *= zone.weight;
          }
        }
      }
    }

    return weight;
  }

  /// <summary>
  /// A subMesh of -1 searches every live vertex. Otherwise only vertices that touch that submesh
  /// are searched.
  /// </summary>
  private static Vertex GetLowestCost(int subMesh = -1) {
    float lowestCost = float.PositiveInfinity;
    Vertex cheapest = null;

    foreach (var v in vertices.Values) {
      if (subMesh == -1 || v.subMeshes.Contains(subMesh)) {
        float rc = v.removalCost;
        if (rc < lowestCost) {
          lowestCost = rc;
          cheapest = v;
        }
      }
    }

    if (cheapest == null) {
      Debug.Log("Ran out of possibilities to remove");
    }

    return cheapest;
  }

  private static Vertex GetLowestCost(bool[] lookup) {
    float lowestCost = float.PositiveInfinity;
    Vertex cheapest = null;

    foreach (var v in vertices.Values) {
      // A vertex qualifies if any submesh it touches is enabled.
      if (v.subMeshes.Any(x => lookup[x])) {
        float rc = v.removalCost;
        if (rc < lowestCost) {
          lowestCost = rc;
          cheapest = v;
        }
      }
    }

    if (cheapest == null) {
      Debug.LogWarning("Ran out of possibilities to remove");
    }

    return cheapest;
  }

  private static Vertex GetLowestCost(float[] lookup) {
    float lowestCost = float.PositiveInfinity;
    Vertex cheapest = null;

    foreach (var v in vertices.Values) {
      if (lookup[v.useSubMesh] != 0) {
        // The per-submesh weight scales the cost. For example, weight 0.5 makes that submesh's
        // collapses look twice as cheap.
        float rc = v.removalCost * lookup[v.useSubMesh];
        if (rc < lowestCost) {
          lowestCost = rc;
          cheapest = v;
        }
      }
    }

    if (cheapest == null) {
      Debug.LogWarning("Ran out of possibilities to remove");
    }

    return cheapest;
  }

  private static Vector3 CalculateNormal(params Vector3[] verts) {
    var v0 = verts[0];
    var v1 = verts[1];
    var v2 = verts[2];

    return Vector3.Cross(v1 - v0, v2 - v0).normalized;
  }

  private static Vector2 CalculateUV(uint[] verts) {
    var um = allVertices[verts[0]].uv1 + allVertices[verts[1]].uv1 + allVertices[verts[2]].uv1;

    return um / 3;
  }

  /// <summary>
  /// Face normal from three vertices in the winding order given.
  /// </summary>
  private static Vector3 CalculateNormal(uint[] verts) {
    return CalculateNormal(allVertices[verts[0]], allVertices[verts[1]], allVertices[verts[2]]);
  }

  private static void InitializeVertices(Mesh mesh) {
    vertices = new Dictionary<uint, Vertex>();

    var verticesL = mesh.vertices;
    var normalsL = mesh.normals;

    var uvsL = mesh.uv;
    var uvs2L = mesh.uv2;
    var colorsL = mesh.colors;
    var boneWeightsL = mesh.boneWeights;

    hasUv = uvsL.Length > 0;
    hasUv2 = uvs2L.Length > 0;
    hasColor = colorsL.Length > 0;
    hasBoneWeights = boneWeightsL.Length > 0;
    hasNormals = normalsL.Length > 0;

    for (var i = 0u; i < verticesL.Length; i++) {
      vertices.Add(i, new Vertex {
        index = i,
        n = hasNormals ? normalsL[i] : Vector3.zero,
        v = verticesL[i],
        uv1 = hasUv ? uvsL[i] : Vector2.zero,
        uv2 = hasUv2 ? uvs2L[i] : Vector2.zero,
        color = hasColor ? colorsL[i] : Color.black,
        bw = hasBoneWeights ? boneWeightsL[i] : default(BoneWeight),
      });
    }

    // Snapshot taken before any collapse, so it keeps every vertex.
    allVertices = vertices.Values.ToArray();
  }

  private static uint Min(uint a, uint b) {
    return a < b ? a : b;
  }

  private static uint Max(uint a, uint b) {
    return a < b ? b : a;
  }

  private static void CalculateFaces(int[][] source, HashSet<Face> faces) {
    for (var j = 0; j < source.Length; j++) {
      var s = source[j];

      // Each three consecutive indices form one triangle, and the normal follows their winding.
      for (int i = 0, c = s.Length; i < c; i += 3) {
        var face = new Face {
          subMesh = j,
          vertices = new[] { (uint) s[i], (uint) s[i + 1], (uint) s[i + 2] },
        };

        var v0 = allVertices[face.vertices[0]];
        var v1 = allVertices[face.vertices[1]];
        var v2 = allVertices[face.vertices[2]];

        v0.useSubMesh = j;
        v1.useSubMesh = j;
        v2.useSubMesh = j;

        v0.subMeshes.Add(j);
        v1.subMeshes.Add(j);
        v2.subMeshes.Add(j);

        v0.faces.Add(face);
        v1.faces.Add(face);
        v2.faces.Add(face);

        v0.neighbours.Add(v1);
        v0.neighbours.Add(v2);
        v1.neighbours.Add(v0);
        v1.neighbours.Add(v2);
        v2.neighbours.Add(v0);
        v2.neighbours.Add(v1);

        face.normal = CalculateNormal(v0.v, v1.v, v2.v);

        faces.Add(face);
      }
    }
  }
}
