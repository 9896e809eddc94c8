namespace LorsaRa.Physics.Flows.Characteristics.Heating.Electric
{
    public partial class GraphCharacteristic
    {
        /// <summary>
        /// Temperature rise read off the graph at the flow's volume flow.
        /// </summary>
        public double FlowToTemperatureGradient(double state, Flow flow)
        {
            return VolumeFlowToTemperatureGradient(state, flow).Evaluate(flow.VolumeFlow());
        }
    }
}
