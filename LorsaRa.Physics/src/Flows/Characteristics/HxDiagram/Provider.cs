/*
 * Holds the available humidity diagrams in one shared instance and picks the one whose atmospheric
 * pressure is closest to a requested pressure. Diagrams must be assigned before use; with none
 * assigned, GetDiagram returns null.
 */
using LorsaRa.Common.Collections;

namespace LorsaRa.Physics.Flows.Characteristics.HxDiagram
{
    public class Provider
    {
        public static Provider Instance = new Provider();
        #region singelton
        private System.Collections.Generic.IEnumerable<IHxDiagram> _diagrams;

        protected Provider()
        {
        }
        #endregion
        #region properties
        public System.Collections.Generic.IEnumerable<IHxDiagram> Diagrams
        {
            get { return _diagrams; }
            set { _diagrams = value;}
        }
        #endregion

        #region methods
        /// <summary>
        /// Scans all diagrams and keeps the smallest absolute pressure difference. Only a strictly
        /// smaller difference replaces the choice, so ties keep the earlier diagram. Example:
        /// diagrams at 101325 and 95000 with a request of 98000 give differences 3325 and 3000, so
        /// the second diagram is chosen.
        /// </summary>
        public virtual IHxDiagram GetDiagram(double atmosphericPressure)
        {
            if (Diagrams.IsNullOrEmpty())
            {
                return null;
            }

            IHxDiagram result = null;
            double minDelta = System.Double.MaxValue;
            foreach (var diagram in Diagrams)
            {
                if (result == null)
                {
                    result = diagram;
                    minDelta = System.Math.Abs(diagram.AtmosphericPressure - atmosphericPressure);
                }
                else
                {
                    var delta = System.Math.Abs(diagram.AtmosphericPressure - atmosphericPressure);
                    if (delta < minDelta)
                    {
                        result = diagram;
                        minDelta = delta;
                    }
                }
            }

            return result;
        }
        #endregion
    }
}
