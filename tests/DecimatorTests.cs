using System.Linq;
using UnityEngine;
using Xunit;

// The stand-in engine's scene, clock and the decimator's state are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DecimatorTests
{
    [Fact]
    public void TriangleGivesBarycentricWeightsAndInterpolatesUVs()
    {
        var triangle = new Triangle();
        triangle.Initialize(Vector3.zero, new Vector3(2, 0, 0), new Vector3(0, 2, 0), true);
        var bary = triangle.Bary(new Vector3(0.5f, 1f, 3f));
        Assert.Equal(new Vector3(0.25f, 0.25f, 0.5f), bary);
        Assert.True(triangle.Bary(new Vector3(3, 3, 0)).x < 0);
        Assert.Equal(new Vector2(0.25f, 0.5f), triangle.CalculateUV(bary, Vector2.zero, new Vector2(1, 0), new Vector2(0, 1)));
    }
}
