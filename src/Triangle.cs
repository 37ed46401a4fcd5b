using UnityEngine;

/// <summary>
/// One triangle's corners, for barycentric coordinates of points against it and UVs interpolated
/// with them.
/// </summary>
public class Triangle {
  private Vector3 a;
  private Vector3 edge0;
  private Vector3 edge1;
  private float d00, d01, d11, denominator;
  private bool calculated;

  /// <summary>
  /// With calculate set, the terms Bary needs are worked out now; otherwise on its first call.
  /// </summary>
  public void Initialize(Vector3 a, Vector3 b, Vector3 c, bool calculate) {
    this.a = a;
    edge0 = b - a;
    edge1 = c - a;
    calculated = false;
    if (calculate) {
      Calculate();
    }
  }

  private void Calculate() {
    d00 = Vector3.Dot(edge0, edge0);
    d01 = Vector3.Dot(edge0, edge1);
    d11 = Vector3.Dot(edge1, edge1);
    denominator = d00 * d11 - d01 * d01;
    calculated = true;
  }

  /// <summary>
  /// The weights of the three corners at p, projected onto the triangle's plane. All three are 0
  /// or more when p lies inside.
  /// </summary>
  public Vector3 Bary(Vector3 p) {
    if (!calculated) {
      Calculate();
    }

    var offset = p - a;
    var d20 = Vector3.Dot(offset, edge0);
    var d21 = Vector3.Dot(offset, edge1);
    var v = (d11 * d20 - d01 * d21) / denominator;
    var w = (d00 * d21 - d01 * d20) / denominator;
    return new Vector3(1f - v - w, v, w);
  }

  public Vector2 CalculateUV(Vector3 bary, Vector2 uv0, Vector2 uv1, Vector2 uv2) {
    return uv0 * bary.x + uv1 * bary.y + uv2 * bary.z;
  }
}
