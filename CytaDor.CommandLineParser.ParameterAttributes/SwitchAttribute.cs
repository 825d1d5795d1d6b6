/*
 * Parameter attribute whose use ParameterInfo.IsSwitch reports as a switch.
 */
namespace CytaDor.CommandLineParser.ParameterAttributes
{
    public class SwitchAttribute : ParameterAttribute
    {
        public SwitchAttribute(params string[] switches) : base(switches)
        {
        }
    }
}
