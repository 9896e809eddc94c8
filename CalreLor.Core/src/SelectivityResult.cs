using System.Collections.Generic;
using LorsaRa.Products;

namespace CalreLor.Core
{
    public class SelectivityResult
    {
        /// <summary>
        /// List of fuse protection nodes with linked MCB nodes
        /// </summary>
        public Dictionary<Product, IList<Product>> NonSelectiveMCBs { get; } = new Dictionary<Product, IList<Product>>();

        /// <summary>
        /// Fuse nodes mapped to the MCBs confirmed selective against them; an MCB lands in exactly
        /// one of the three collections.
        /// </summary>
        public Dictionary<Product, IList<Product>> SelectiveMCBs { get; } = new Dictionary<Product, IList<Product>>();

        /// <summary>
        /// MCBs where no pole position reached a main fuse.
        /// </summary>
        public List<Product> MCBsWithoutFuses { get; } = new List<Product>();
    }
}
