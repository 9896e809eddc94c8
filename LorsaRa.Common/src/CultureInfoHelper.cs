/*
 * Keeps process-wide lists of usable cultures and UI cultures and provides name-based sort
 * comparisons and sorted culture lists. It also reads or sets the current thread's culture
 * according to ThreadCultureModes flags. Setting a name list rebuilds the matching CultureInfo
 * array immediately, so each array follows its names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace LorsaRa.Common
{
  public static class CultureInfoHelper
  {
    #region Private static fields
    private static string[] _usableCultureNames;
    private static string[] _usableUICultureNames;
    private static CultureInfo[] _usableCultures;
    private static CultureInfo[] _usableUICultures;
    #endregion

    #region Public static properties

    public static CultureInfo[] UsableCultures => _usableCultures;
    public static CultureInfo[] UsableUICultures => _usableUICultures;

    public static string[] UsableCultureNames
    {
      get { return _usableCultureNames; }
      // Each name is resolved to a CultureInfo at assignment time, with "iv" standing for the
      // invariant culture. A null or empty array sets the matching culture array to null.
      set
      {
        _usableCultureNames = value;
        if (Collections.Helper.IsNullOrEmpty(value))
          _usableCultures = null;
        else
          _usableCultures = (from name in _usableCultureNames
                             select (name == "iv") ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfo(name)).ToArray();
      }
    }

    public static string[] UsableUICultureNames
    {
      get { return _usableUICultureNames; }
      set
      {
        _usableUICultureNames = value;
        if (Collections.Helper.IsNullOrEmpty(value))
          _usableUICultures = null;
        else
          _usableUICultures = (from name in _usableUICultureNames
                               select (name == "iv") ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfo(name)).ToArray();
      }
    }
    #endregion

    #region Storting algoritms
    /// <summary>
    /// Built once during type initialization from every culture the platform reports, sorted by
    /// native name and wrapped as read-only.
    /// </summary>
    public static readonly IList<CultureInfo> AllCulturesNativeNameSorted = GetSortedCultures(CultureTypes.AllCultures, NativeNameSorter, true);

    /// <summary>
    /// These comparisons use string.CompareTo, which compares with the current culture's rules.
    /// </summary>
    public static int NameSorter(CultureInfo item1, CultureInfo item2)
    {
      return item1.Name.CompareTo(item2.Name);
    }

    public static int DisplayNameSorter(CultureInfo item1, CultureInfo item2)
    {
      return item1.DisplayName.CompareTo(item2.DisplayName);
    }

    public static int NativeNameSorter(CultureInfo item1, CultureInfo item2)
    {
      return item1.NativeName.CompareTo(item2.NativeName);
    }
    #endregion

    #region Public static methods

    /// <summary>
    /// The UI culture wins when both flags are set; with neither flag set the result is null.
    /// </summary>
    public static CultureInfo GetCurrentCulture(ThreadCultureModes mode)
    {
      if ((mode & ThreadCultureModes.CurrentUICulture) > 0)
        return Thread.CurrentThread.CurrentUICulture;
      if ((mode & ThreadCultureModes.CurrentCulture) > 0)
        return Thread.CurrentThread.CurrentCulture;
      return null;
    }

    /// <summary>
    /// Returns whether anything changed. Mode 0 returns false before the null check, so a null
    /// culture is accepted in that case. For CurrentCulture a neutral culture is first made
    /// specific, for example "de" becomes "de-DE". The UI culture, however, receives the culture
    /// exactly as passed in.
    /// </summary>
    public static bool SetCurrentCulture(ThreadCultureModes mode, CultureInfo culture)
    {
      bool result = false;
      if (mode == 0)
        return result;
      if (culture == null)
        throw new ArgumentNullException("culture");
      if (((mode & ThreadCultureModes.CurrentUICulture) > 0) && (!EqualityComparer<CultureInfo>.Default.Equals(Thread.CurrentThread.CurrentUICulture, culture)))
      {
        Thread.CurrentThread.CurrentUICulture = culture;
        result = true;
      }
      if ((mode & ThreadCultureModes.CurrentCulture) > 0)
      {
        if (culture.IsNeutralCulture)
          culture = CultureInfo.CreateSpecificCulture(culture.Name);
        if (!EqualityComparer<CultureInfo>.Default.Equals(Thread.CurrentThread.CurrentCulture, culture))
        {
          Thread.CurrentThread.CurrentCulture = culture;
          result = true;
        }
      }
      return result;
    }

    /// <summary>
    /// A null name passes a null culture on, which the overload rejects unless mode is 0; the bool
    /// result is discarded.
    /// </summary>
    public static void SetCurrentCulture(ThreadCultureModes mode, string cultureName)
    {
      CultureInfo culture = null;
      if (cultureName != null)
        culture = new CultureInfo(cultureName);
      SetCurrentCulture(mode, culture);
    }

    public static IList<CultureInfo> GetSortedCultures(CultureTypes cultureTypes, Comparison<CultureInfo> sorter,
      bool asReadOnly)
    {
      return GetSortedCultures(CultureInfo.GetCultures(cultureTypes), sorter, asReadOnly);
    }

    /// <summary>
    /// Each name goes through the CultureInfo constructor, so an unknown name throws before any
    /// sorting.
    /// </summary>
    public static IList<CultureInfo> GetSortedCultures(IEnumerable<string> cultureNames, Comparison<CultureInfo> sorter,
      bool asReadOnly)
    {
      if (cultureNames == null)
        throw new ArgumentNullException(nameof(cultureNames));
      var cultureList = new List<CultureInfo>();
      foreach (var cultureName in cultureNames)
        cultureList.Add(new CultureInfo(cultureName));
      return GetSortedCultures(cultureList, sorter, asReadOnly);
    }

    /// <summary>
    /// Sorts a new copy, so the source sequence is never reordered; asReadOnly returns a read-only
    /// wrapper over that copy.
    /// </summary>
    public static IList<CultureInfo> GetSortedCultures(IEnumerable<CultureInfo> cultures, Comparison<CultureInfo> sorter,
      bool asReadOnly)
    {
      if (cultures == null)
        throw new ArgumentNullException(nameof(cultures));
      if (sorter == null)
        throw new ArgumentNullException(nameof(sorter));
      var sortedCultures = new List<CultureInfo>(cultures);
      sortedCultures.Sort(sorter);
      if (asReadOnly)
        return sortedCultures.AsReadOnly();
      return sortedCultures;
    }

    #endregion
  }
}
