/*
 * Declares the Win32 interop for asking the shell about a file: SHGetFileInfo fills an SHFILEINFO
 * according to the SHGFI flags ORed into uFlags, and DestroyIcon frees an icon handle it returned
 * in hIcon.
 */
using System;
using System.Runtime.InteropServices;

namespace LorsaRa.Common
{
  class IconHandler
  {
    /// <summary>
    /// Mirrors the native structure; ByValTStr makes each string an inline fixed-size buffer whose
    /// length comes from SizeConst.
    /// </summary>
    public struct SHFILEINFO
    {
      public const int NAMESIZE = 80;
      public IntPtr hIcon;
      public int iIcon;
      public uint dwAttributes;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
      public string szDisplayName;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NAMESIZE)]
      public string szTypeName;
    };

    public const int MAX_PATH = 256;
    public const uint SHGFI_ICON = 0x100;
    public const uint SHGFI_DISPLAYNAME = 0x200;
    public const uint SHGFI_TYPENAME = 0x400;
    public const uint SHGFI_ATTRIBUTES = 0x800;
    public const uint SHGFI_ICONLOCATION = 0x1000;
    public const uint SHGFI_EXETYPE = 0x2000;
    public const uint SHGFI_SYSICONINDEX = 0x4000;
    public const uint SHGFI_LINKOVERLAY = 0x8000;
    public const uint SHGFI_SELECTED = 0x10000;
    public const uint SHGFI_ATTR_SPECIFIED = 0x20000;
    /// <summary>
    /// SHGFI_LARGEICON is zero, so large icons result when neither size flag is set.
    /// </summary>
    public const uint SHGFI_LARGEICON = 0x0; // 'Large icon
    public const uint SHGFI_SMALLICON = 0x1; // 'Small icon
    public const uint SHGFI_OPENICON = 0x2; // 'Open icon
    public const uint SHGFI_SHELLICONSIZE = 0x4; // 'Shell Icon Size
    public const uint SHGFI_PIDL = 0x8; // 'pszPath is a pidl
    public const uint SHGFI_USEFILEATTRIBUTES = 0x10; // 'Use passed dwFileAttribute
    public const uint SHGFI_ADDOVERLAYS = 0x20; // 'Apply the appropriate overlays
    public const uint SHGFI_OVERLAYINDEX = 0x40; // 'Get the index of the overlay in the upper 8 bits of the iIcon

    /// <summary>
    /// These are meant for dwFileAttributes, which the call uses only together with
    /// SHGFI_USEFILEATTRIBUTES.
    /// </summary>
    public const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
    public const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;


    /// <summary>
    /// psfi is passed by ref so the native call can write into it; cbFileInfo should be its
    /// marshalled size.
    /// </summary>
    [DllImport("Shell32.dll")]
    public static extern IntPtr SHGetFileInfo(
        string pszPath,
        uint dwFileAttributes,
        ref SHFILEINFO psfi,
        uint cbFileInfo,
        uint uFlags
    );

    [DllImport("User32.dll")]
    public static extern int DestroyIcon(IntPtr hIcon);
  }
}
