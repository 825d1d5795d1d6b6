/*
 * Walks an ordered copy of stage progress definitions, starting on the first, and reports where
 * the current stage begins on the overall scale.
 */
using System;
using System.Collections.Generic;

namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.StageControl
{
    internal class StageProgressIterator : IStageProgressIterator, IStageProgressInfoReader
    {
        private readonly List<StageProgressDefinition> stages;
        private int currentStageIndex;

        public StageProgressIterator(IEnumerable<StageProgressDefinition> stages)
        {
            if (stages == null)
            {
                throw new ArgumentNullException(nameof(stages));
            }
            this.stages = new List<StageProgressDefinition>(stages);
        }

        /// <summary>
        /// Throws if the list is empty or the iterator has moved past the last entry.
        /// </summary>
        public StageProgressDefinition StageProgress => this.stages[this.currentStageIndex];

        /// <summary>
        /// Sums the weights of the stages before the current one. With weights 15, 40, 5 and the
        /// index at 2, the offset is 55.
        /// </summary>
        public int GetCurrentOffset()
        {
            var offset = 0;
            for(var i = 0; i < this.currentStageIndex; i++)
            {
                offset += this.stages[i].Weight;
            }
            return offset;
        }

        /// <summary>
        /// Advances before checking, so once past the last stage it returns false and the index
        /// stays out of range.
        /// </summary>
        public bool NextStage()
        {
            this.currentStageIndex++;
            return this.currentStageIndex < this.stages.Count;
        }
    }
}
