/*
 * Checks, on meshes from the host's builders, how the decimator sets itself up and reaches its
 * face targets in total, per submesh, by error, under zones and under each cost mode, and how
 * Triangle gives barycentric weights. Each test builds its own mesh and decimator, and
 * FacesPerSubMesh reads whatever mesh the decimator currently holds. DecimatorUtility.mode is
 * static, so a mode one test sets stays for the tests after it.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The stand-in engine's scene, clock and the decimator's state are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DecimatorTests
{
    static int[] FacesPerSubMesh(Decimator decimator)
    {
        var mesh = decimator.GetCurrentMesh();
        return Enumerable.Range(0, mesh.subMeshCount).Select(i => mesh.GetTriangles(i).Length / 3).ToArray();
    }

    [Fact]
    public void EnablingCountsAndBoxesPerSubMesh()
    {
        var decimator = Program.BuildDecimator(Program.BuildMesh("Hills"));
        // The 9 by 9 grid has 64 quads, 128 triangles, half per submesh; submesh 0 spans x 0 to 4
        // and submesh 1 x 4 to 8, both y 0 to 8, hence centres 2 and 6, 4, and sizes 4 by 8.
        Assert.Equal(128, decimator.totalFaces);
        Assert.Equal(128, decimator.originalCount);
        Assert.Equal(new[] { 64, 64 }, decimator.info.Select(i => i.triangles));
        Assert.Equal(new[] { 64, 64 }, decimator.info.Select(i => i.faces));
        Assert.Equal(new[] { 2f, 6f }, decimator.info.Select(i => i.centre.x));
        Assert.All(decimator.info, i => Assert.Equal((4f, 4f, 8f), (i.centre.y, i.size.x, i.size.y)));
        // allPoints reaches the grid's outer columns: x = 0 in submesh 0 and x = 8 in submesh 1.
        Assert.Equal(0f, decimator.info[0].allPoints.Min(p => p.x));
        Assert.Equal(8f, decimator.info[1].allPoints.Max(p => p.x));
    }

    [Fact]
    public void TotalModeReachesTheTargetAndEachRunStartsFromTheOriginal()
    {
        var decimator = Program.BuildDecimator(Program.BuildMesh("Hills"));
        decimator.totalFaces = 60;
        decimator.Decimate();
        Assert.Equal(60, decimator.faceCount);
        Assert.Equal("Hills (Decimated)", decimator.GetCurrentMesh().name);
        // A target above the last result is still reached and originalCount stays 128, so each run
        // starts from the original mesh.
        decimator.totalFaces = 100;
        decimator.Decimate();
        Assert.Equal(100, decimator.faceCount);
        Assert.Equal(128, decimator.originalCount);
    }

    [Fact]
    public void SubMeshModesFollowTheirOwnRules()
    {
        var decimator = Program.BuildDecimator(Program.BuildMesh("Hills"));
        decimator.info[0].decimate = true;
        decimator.info[0].faces = 20;
        decimator.mode = Decimator.Modes.subMeshesSpecific;
        decimator.Decimate();
        // Every face a collapse removes counts against submesh 0's target, submesh 1's on the seam too.
        Assert.Equal(128 - (64 - 20), decimator.faceCount);

        decimator.totalFaces = 40;
        decimator.mode = Decimator.Modes.subMeshesEnabled;
        decimator.Decimate();
        // Seam vertices touch enabled submesh 0, so submesh 1 loses faces there; then candidates run out.
        var enabled = FacesPerSubMesh(decimator);
        Assert.True(enabled[1] < 64 && enabled.Sum() > 40);
        decimator.mode = Decimator.Modes.subMeshesWeighted;
        decimator.Decimate();
        // Weighted goes by each vertex's last submesh: seam vertices belong to submesh 1, whose missing weight leaves it whole.
        Assert.Equal(64, FacesPerSubMesh(decimator)[1]);

        decimator.info[1].decimate = true;
        decimator.totalFaces = 80;
        decimator.info[1].weight = 4f;
        decimator.Decimate();
        // The same total of 80 with submesh 1 weighted 4 and then 0.25; the lower weight leaves it
        // fewer faces.
        var dear = FacesPerSubMesh(decimator)[1];
        decimator.info[1].weight = 0.25f;
        decimator.Decimate();
        Assert.True(FacesPerSubMesh(decimator)[1] < dear);
    }

    [Fact]
    public void DecimateErrorRemovesOnlyFlatVerticesFromTheCurrentMesh()
    {
        var skinned = Program.BuildDecimator(Program.BuildMesh("Skinned hills", true));
        var before = skinned.GetCurrentMesh().vertices;
        skinned.DecimateError();
        // Decimation by error stops at 102 of 128 faces, and each vertex it removed lies on the
        // flat part, x below 3.
        Assert.Equal(102, skinned.faceCount);
        Assert.All(before.Except(skinned.GetCurrentMesh().vertices), v => Assert.True(v.x < 3));

        var filtered = Program.BuildDecimator(Program.BuildMesh("Hills"));
        filtered.totalFaces = 60;
        filtered.Decimate();
        // DecimateError after a Decimate to 60 still leaves 60 faces.
        filtered.DecimateError();
        Assert.Equal(60, filtered.faceCount);
    }

    [Fact]
    public void AZoneWeightMakesCollapsesInsideItDearerOrCheaper()
    {
        int KeptInZone(float weight, bool skinned = true)
        {
            var decimator = Program.BuildDecimator(Program.BuildMesh("Skinned hills", skinned));
            decimator.zones.Add(new DecimatorUtility.DecimatorZone { centre = new Vector3(6, 2, 0), size = new Vector3(2.5f, 2.5f, 1), weight = weight });
            decimator.totalFaces = 60;
            decimator.Decimate();
            // Kept vertices in the rolling part's lower half, 25 before decimation; the zone at
            // (6, 2, 0) lies over it.
            return decimator.GetCurrentMesh().vertices.Count(v => v.x > 3 && v.y < 4.5f);
        }
        var plain = KeptInZone(1f);
        Assert.True(KeptInZone(4f) > plain);
        Assert.True(KeptInZone(0.25f) < plain);
        // A static mesh has no bones: its zones hold its own vertex positions.
        Assert.True(KeptInZone(4f, false) > KeptInZone(1f, false));

        // By error, zone centres are taken from the given root bone's root.
        var root = new GameObject("Root").transform;
        root.position = new Vector3(100, 0, 0);
        // Centre x -94 plus the root's 100 gives 6, the spot of the zones above; weight 0 there
        // must keep fewer vertices than no zones at all.
        var zones = new[] { new DecimatorUtility.DecimatorZone { centre = new Vector3(-94, 2, 0), size = new Vector3(2.5f, 2.5f, 1), weight = 0f } };
        int KeptByError(DecimatorUtility.DecimatorZone[] useZones) =>
            DecimatorUtility.Decimate(0.01f, Program.BuildMesh("Hills"), useZones, null, root).vertices.Count(v => v.x > 3 && v.y < 4.5f);
        Assert.True(KeptByError(zones) < KeptByError(null));
    }

    [Fact]
    public void AVertexWithMoreThanAHundredNeighboursCollapses()
    {
        // A flat disc: a centre, an inner ring and an outer ring of 120 vertices each.
        var mesh = new Mesh { name = "Disc", subMeshCount = 1 };
        // Index 0 is the centre; i from 0 to 119 gives radius 1 and 120 to 239 radius 2 (1 + i /
        // 120 in integers), in steps of 3 degrees, so i and i + 120 share an angle.
        mesh.vertices = new[] { Vector3.zero }.Concat(Enumerable.Range(0, 240).Select(i =>
            new Vector3(MathF.Cos(i * MathF.PI / 60), MathF.Sin(i * MathF.PI / 60), 0) * (1 + i / 120))).ToArray();
        // Per i, one fan triangle at the centre and two joining the rings: 360 triangles, with the
        // centre touching all 120 inner vertices; the target is 300.
        mesh.SetTriangles(Enumerable.Range(0, 120).SelectMany(i => new[] { 0, 1 + i, 1 + (i + 1) % 120,
            1 + i, 121 + i, 1 + (i + 1) % 120, 1 + (i + 1) % 120, 121 + i, 121 + (i + 1) % 120 }).ToArray(), 0);
        var decimator = Program.BuildDecimator(mesh);
        decimator.totalFaces = 300;
        decimator.Decimate();
        Assert.Equal(300, decimator.faceCount);
    }

    [Fact]
    public void TheCostModeChangesWhichVerticesGo()
    {
        var decimator = Program.BuildDecimator(Program.BuildMesh("Hills"));
        decimator.totalFaces = 60;
        var kept = new[] { DecimatorUtility.Mode.curvature, DecimatorUtility.Mode.justArea, DecimatorUtility.Mode.curvatureAndArea }.Select(mode =>
        {
            DecimatorUtility.mode = mode;
            decimator.Decimate();
            return decimator.GetCurrentMesh().vertices;
        }).ToList();
        Assert.NotEqual(kept[0], kept[1]);
        Assert.NotEqual(kept[1], kept[2]);
        Assert.NotEqual(kept[0], kept[2]);
    }

    [Fact]
    public void TriangleGivesBarycentricWeightsAndInterpolatesUVs()
    {
        var triangle = new Triangle();
        triangle.Initialize(Vector3.zero, new Vector3(2, 0, 0), new Vector3(0, 2, 0), true);
        var bary = triangle.Bary(new Vector3(0.5f, 1f, 3f));
        // Projection drops z: edges (2, 0, 0) and (0, 2, 0) give d00 = d11 = 4, d01 = 0 and
        // denominator 16; d20 = 1 and d21 = 2, so v = 0.25, w = 0.5 and the first weight is 0.25.
        Assert.Equal(new Vector3(0.25f, 0.25f, 0.5f), bary);
        // (3, 3, 0) gives v = w = 1.5 and a first weight of -2, so it lies outside.
        Assert.True(triangle.Bary(new Vector3(3, 3, 0)).x < 0);
        // 0.25 * (0, 0) + 0.25 * (1, 0) + 0.5 * (0, 1) = (0.25, 0.5).
        Assert.Equal(new Vector2(0.25f, 0.5f), triangle.CalculateUV(bary, Vector2.zero, new Vector2(1, 0), new Vector2(0, 1)));
    }
}
