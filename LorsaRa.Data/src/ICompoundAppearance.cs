/*
 * Appearance whose content is made of other appearances.
 */
using LorsaRa.Common.Collections;

namespace LorsaRa.Data
{
    public interface ICompoundAppearance : IAppearance, IContent<IAppearance>
    {
    }
}
