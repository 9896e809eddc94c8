/*
 * Extension helpers for contexts: a null context is replaced by the shared default instance, and
 * HasContexts negates IsNullOrEmpty on the Contexts collection.
 */
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.Contexts
{
  public static class Helper
  {
    public static IContext<T> ContextOrDefault<T>(this IContext<T> context) where T : System.IEquatable<T> { return context != null ? context : DefaultContext<T>.Instance; }

    public static bool HasContexts<T>(this IHaveContexts<T> contexts) { return !contexts.Contexts.IsNullOrEmpty(); }
  }
}
