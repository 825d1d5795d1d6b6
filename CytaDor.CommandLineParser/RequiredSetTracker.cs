/*
 * Counts supplied parameters per required-set name for one parameter level. Validate throws for
 * the first set that no parameter supplied.
 */
using System.Collections.Generic;
using System.Linq;

namespace CytaDor.CommandLineParser
{
    internal class RequiredSetTracker
    {
        private Dictionary<string, int> requireSets;

        private RequiredSetTracker(Dictionary<string, int> requireSets)
        {
            this.requireSets = requireSets;
        }

        public static RequiredSetTracker From(IParameterInfo[] parameters)
        {
            // Duplicate set names collapse to one entry, which starts at zero.
            return new RequiredSetTracker(
                parameters.Select(p => p.RequiredSet).Where(r => r != RequiredSet.NotRequired).Select(p => p.Name)
                    .Distinct().ToDictionary(r => r, r => 0));
        }

        public void Confirm(IParameterInfo parameter)
        {
            if (parameter.RequiredSet != RequiredSet.NotRequired)
            {
                // Parameters must come from the array given to From; otherwise their set name has
                // no entry.
                requireSets[parameter.RequiredSet.Name]++;
            }
        }

        internal void Validate()
        {
            foreach (var keyValue in requireSets)
            {
                // E.g. a set "input" shared by two properties passes with one of them supplied and
                // throws with none.
                if (keyValue.Value == 0)
                {
                    throw new MissingParameterSetException(keyValue.Key);
                }
            }
        }
    }
}
