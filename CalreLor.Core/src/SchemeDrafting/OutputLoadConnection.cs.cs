/*
 * Holds one editable text value, passing to SetValue whether a new value differs so that changes
 * can be notified.
 */
using LorsaRa.Common.Events;

namespace CalreLor.Core.SchemeDrafting
{
  public class OutputLoadConnection : NotifyPropertyChangeSimple
  {
    #region Fields

    private string _text;

    #endregion

    #region Properties

    public string Text
    {
      get { return _text; }
      set
      {
        SetValue(nameof(Text), _text != value, value, ref _text);
      }
    }

    #endregion
  }
}
