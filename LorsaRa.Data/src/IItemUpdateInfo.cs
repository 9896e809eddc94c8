/*
 * Declares a cloneable piece of update information applied to an item.
 */
namespace LorsaRa.Data
{
    using System;

    public interface IItemUpdateInfo : ICloneable
    {
        void Update(object item);
    }
}
