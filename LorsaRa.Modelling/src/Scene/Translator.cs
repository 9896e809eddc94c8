/*
 * Moves the selected scene nodes with the cursor in world space and applies a typed offset when
 * the tool is entered or finished. A drag starts either with a left press or with
 * StartTranslatingSelectedNodes, which moves the nodes without a button held. Each start records
 * MouseDownPosition and PreviousPosition and adds the selection and its children to the snapper's
 * ignored nodes. Each cursor move updates EditorData.Offset with the total offset and moves
 * TranslatedNodes by the step since the last move. Releasing the button or disabling the tool
 * removes the nodes from the snapper's ignore list again.
 */
using LorsaRa.Common;
using LorsaRa.Math.LinearAlgebra;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Collections;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Common.MVVM;

namespace LorsaRa.Modelling.Scene
{
  #region Translator

  public abstract partial class Translator<V> : ObservableWithStateMachine<V>
                            where V : struct, IVector<V, double>
  {
    /// <summary>
    /// Holds the nodes this tool added to the snapper's ignore list, so that exactly that same list
    /// can be removed later.
    /// </summary>
    List<ISceneNode<V>> _disabledNodes;

    protected Translator()
      : base(true, true)
    {
      this._disabledNodes = new List<ISceneNode<V>>();
      this.NodesToTranslate = new List<ISceneNode<V>>();
    }

    public IList<ISceneNode<V>> TranslatedNodes
    {
      get;
      set;
    }

    public override string Name
    {
      get { return ResourceValue<string>.GetValue("Translator"); }
    }

    public override IEnumerable<IProperty> AvailableProperties
    {
      get
      {
        yield return EditorDataProperty.SubProperty(EditorData<V>.OffsetProperty);
      }
    }


     /// <summary>
    ///   Gets or sets the previous position.
    /// </summary>
    public V PreviousPosition
    {
      get;
      protected set;
    }

    public V MouseDownPosition
    {
      get;
      set;
    }

    public bool TranslateWithoutLeftButtonPressed
    {
      get;
      private set;
    }

    public void StartTranslatingSelectedNodes()
    {
      ValidationHelper.ValidateNonNullArgument(Observable, "Observable");
      // The flag is set before IsEnabled, because OnIsEnabledChanged only records the start
      // positions when the flag is set or the left button is down.
      TranslateWithoutLeftButtonPressed = true;
      SetSnapperIgnoredNodes();
      IsEnabled = true;
    }


    public void ResetPreviousPosition()
    {
      PreviousPosition = default(V);
    }


    public void UpdatePreviousPosition()
    {
      if (this.Observable != null)
      {
        PreviousPosition = Observable.CursorPositionInWorld;
      }
    }

    public void UpdateMouseDownPosition()
    {
      if (this.Observable != null)
      {
        MouseDownPosition = Observable.CursorPositionInWorld;
      }
    }

    public override void OnFinish()
    {
      // If TranslatedNodes is null, no offset is applied and the bounding volume hierarchy is not
      // regenerated.
      if (TranslatedNodes != null)
      {
        //Apply shortcut translation.
        ApplyOffset();
        Observable.SceneManager.RegenerateBVHIfSuppressed();
      }
      base.OnFinish();
    }

    public override void OnEnter()
    {
      if (TranslatedNodes != null)
      {
        //Apply shortcut translation.
        ApplyOffset();
        Observable.SceneManager.RegenerateBVHIfSuppressed();
      }
      base.OnEnter();
    }

    protected List<ISceneNode<V>> NodesToTranslate { get; private set; }


    protected override void PointMoved()
    {
      if (TranslateWithoutLeftButtonPressed || NavigationService.Current.IsMouseLeftButtonDown())
      {
        V t = Observable.CursorPositionInWorld;
        // t becomes the cursor minus the press point, which is the total offset shown in
        // EditorData. The nodes themselves move by the step since PreviousPosition. For example,
        // pressing at (0,0) and moving to (2,1) and then to (3,1) shows offsets (2,1) and (3,1),
        // while the nodes move by (2,1) and then by (1,0).
        t.Minus(MouseDownPosition);
        this.EditorData.Offset = t;
        if (TranslatedNodes != null)
        {
          DoTranslation();
        }
      }
    }

    protected override string GetMessage(string state)
    {
      return ResourceValue<string>.GetValue("Translation");
    }

    protected void DoTranslation()
    {
      V vector = Observable.CursorPositionInWorld;
      V temPosition = vector;
      temPosition.Minus(PreviousPosition);
      // PreviousPosition is updated before the move, so the next call measures only its own step.
      this.PreviousPosition = vector;
      DoTranslation(temPosition);
    }

    /// <summary>
    /// Moves every translated node by the offset.
    /// </summary>
    protected void DoTranslation(V offset)
    {
      foreach (ISceneNode<V> node in TranslatedNodes)
        node.Transform(CreateTranslation(offset));
    }

    /// <summary>
    /// Without AutoReset the typed offset is where the (first) node's origin ends, in its parent's
    /// space; the offset returned moves it there.
    /// </summary>
    V GetAbsoluteTranslationOffset()
    {
      V origin = default(V);
      // If the list is empty or the first node has no transformation, origin stays default(V) and
      // the typed offset is used as it is. For example, with the origin at (5,0) and a typed value
      // of (8,0), the nodes move by (3,0).
      if (TranslatedNodes.Count > 0)
        TranslatedNodes[0].Transformation?.TransformPoint(ref origin);
      V offset = EditorData.Offset;
      offset.Minus(origin);
      return offset;
    }

    protected abstract ITransformation<V, double> CreateTranslation(V nodeOffset);

    protected override void OnIsEnabledChanged()
    {
      base.OnIsEnabledChanged();
      if (Observable != null)
      {
        if (IsEnabled)
        {
          if (TranslateWithoutLeftButtonPressed || NavigationService.Current.IsMouseLeftButtonDown())
          {
            V cursorPosition;
            PreviousPosition = cursorPosition = Observable.CursorPositionInWorld;
            MouseDownPosition = cursorPosition;
            SetSnapperIgnoredNodes();
            return;
          }
        }
        else
        {
          // On disable, the same list reference that was added to the snapper is removed and then
          // cleared, so a later start adds a fresh set.
          Snapper<V> snapper = Observable.Observers.FirstOrDefault(o => o is Snapper<V>) as Snapper<V>;
          if (snapper != null && _disabledNodes.Count > 0)
          {
            snapper.Settings.IgnoredNodes.Remove(_disabledNodes);
            this._disabledNodes.Clear();
          }
        }
      }
    }

    protected override void OnSceneEditorLeftMouseDown()
    {
      base.OnSceneEditorLeftMouseDown();
      V cursorPosition;
      PreviousPosition = cursorPosition = Observable.CursorPositionInWorld;
      MouseDownPosition = cursorPosition;
      SetSnapperIgnoredNodes();
    }

    protected override void OnSceneEditorLeftMouseUp()
    {
      base.OnSceneEditorLeftMouseUp();
      Snapper<V> snapper = Observable.Observers.FirstOrDefault(o => o is Snapper<V>) as Snapper<V>;
      if (snapper != null && _disabledNodes.Count > 0)
      {
        snapper.Settings.IgnoredNodes.Remove(_disabledNodes);
        this._disabledNodes.Clear();
      }
      // A drag started from StartTranslatingSelectedNodes ends with this release and also disables
      // the tool.
      if (TranslateWithoutLeftButtonPressed)
      {
        TranslateWithoutLeftButtonPressed = false;
        IsEnabled = false;
      }
    }

    protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
    {
      base.DoOnPropertyChanged(propertyName, newValue, oldValue);
      // Any path that turns IsEnabled off also drops the shortcut flag, so the next move needs a
      // left button press again.
      if (propertyName == "IsEnabled"
        && IsEnabled == false)
      {
        TranslateWithoutLeftButtonPressed = false;
      }
    }

    void ApplyOffset()
    {
      // With AutoReset the typed offset is a relative move. Without it, the offset is treated as a
      // target position.
      if (this.AutoReset)
      {
        DoTranslation(this.EditorData.Offset);
      }
      else
      {
        DoTranslation(GetAbsoluteTranslationOffset());
      }
    }

    void SetSnapperIgnoredNodes()
    {
      Snapper<V> snapper = Observable?.Observers.FirstOrDefault(o => o is Snapper<V>) as Snapper<V>;
      if (snapper != null && this.Observable.SceneManager.SelectedNodes.Count > 0)
      {
        this._disabledNodes.Clear();
        // Children are included so that the snapper cannot snap the moving nodes to their own
        // parts.
        this._disabledNodes.AddRange(this.Observable.SceneManager.SelectedNodes.SelectMany(n => n.ThisAndAllChildren()));
        snapper.Settings.IgnoredNodes.Add(this._disabledNodes);
      }
    }
  }

  #endregion // Translator
}
