using System;

using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Math.LinearAlgebra.Geometry;
using LorsaRa.Math.LinearAlgebra.Geometry.D3;

using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace CalreLor.Tests.Math
{
    [TestClass]
    public class MeshCacheTests
    {
        [TestMethod]
        public void FailedAddReleasesTheWriteLock()
        {
            // A null mesh makes the reverse map throw inside Add; the write lock must still be
            // released, so the cache keeps working afterwards.
            var cache = new MeshCache<TriangleMesh>();
            var key = MeshCache<TriangleMesh>.CreateMeshKey(new Rectangle(1, 2), null, typeof(TriangleMesh));
            Assert.ThrowsException<ArgumentNullException>(() => cache.Add(key, null));

            var mesh = new TriangleMesh(new Vector3[0], new IndexTriangle[0]);
            Assert.IsTrue(cache.Add(key, mesh));
            Assert.AreSame(mesh, cache.GetCachedMesh(key));
        }
    }
}
