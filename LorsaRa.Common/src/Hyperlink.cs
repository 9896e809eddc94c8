namespace LorsaRa.Common
{
   /// <summary>
   /// Hyperlink type, since link type is not currently platform independent we created our own
   /// hyperlink type.
   /// </summary>
   public class Hyperlink
   {
      /// <summary>
      /// Gets or sets the target url of the hyperlink.
      /// </summary>
      public string NavigateUri
      {
         // The value is kept as a plain string and is not parsed or checked, so it need not be a
         // well-formed URI.
         get;
         set;
      }

      /// <summary>
      /// Gets or sets a user defined tag that can be used to identify the hyperlink.
      /// </summary>
      public string Tag
      {
         // Tag is never read by this class, so callers can store any identifying text in it.
         get;
         set;
      }

      /// <summary>
      /// Gets or sets the tool tip of the hyperlink.
      /// </summary>
      public string ToolTip
      {
         get;
         set;
      }
   }
}
