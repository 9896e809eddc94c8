/*
 * Tests that a ResourceBrush keeps the UriContainer it was given, defaults its opacity to 1, and
 * rejects a null container.
 */
using System;
using LorsaRa.Common;
using LorsaRa.Modelling.Materials;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace LorsaRa.Modelling.Tests
{
    [TestClass]
    public class ResourceBrushTests
    {
        [TestMethod]
        public void ResourceBrushInitialization()
        {
            // The relative URI is only stored here; nothing is loaded.
            var resourceSource = new UriContainer(new Uri("img.png", UriKind.Relative));
            var brush = new ResourceBrush(resourceSource);


            Assert.AreEqual(resourceSource, brush.Uri);
            // No opacity is passed, so 1 is the default.
            Assert.AreEqual(1, brush.Opacity);
        }

        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void ResourceBrushInitializationWithoutUri()
        {
            new ResourceBrush(null);
        }
    }
}
