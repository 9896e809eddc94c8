/*
 * Runs a two-state scene interaction, begin and end, that asks the user to confirm a point. While
 * in the begin state it copies the cursor's world position into the editor data on every move.
 * Only in that state is the position offered as an editable property.
 */
using System.Collections.Generic;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene;

namespace CalreLor.Core
{
    public class PositionSelector : ObservableWithStateMachine<Vector2>
    {
        public PositionSelector() 
            : base(false, true)
        {
        }

        public override string Name => string.Empty;

        public override IEnumerable<IProperty> AvailableProperties
        {
            get
            {
                // In the end state the sequence yields nothing, so no properties are offered for
                // editing.
                if (StateMachine.State == BeginState)
                    yield return LorsaRa.Common.PropertyDefinitions.Helper.SubProperty(EditorDataProperty, EditorData<Vector2>.PositionProperty, null);
            }
        }

        protected override string[] CreateStates()
        {
            return new[]
            {
                BeginState,
                EndState
            };
        }

        protected override string GetMessage(string state)
        {
            return ResourceValue<string>.GetValue("SceneNodeFactory_ConfirmPoint");
        }

        protected override void PointMoved()
        {
            // After leaving the begin state, further cursor moves no longer change the stored
            // position.
            if (StateMachine.State == BeginState)
                EditorData.SetPosition(Observable.CursorPositionInWorld);
        }
    }
}
