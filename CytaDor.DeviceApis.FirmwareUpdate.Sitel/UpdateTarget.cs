/*
 * Holds one firmware file chosen for flashing: its SitelHidFwuWrapper.Target id, its file name,
 * its target and subtarget names, its update order and whether it is a headset target.
 * UpdateTargetStack builds these with the six-argument constructor and orders them by UpdateOrder.
 * The two shorter constructors leave UpdateOrder at 0 and HeadsetTarget false.
 */
using CytaDor.DeviceApis.FwBuildVectorReader;

namespace CytaDor.DeviceApis.FirmwareUpdate.Sitel
{
    internal class UpdateTarget
    {
        private readonly int updateOrder;

        private readonly SitelHidFwuWrapper.Target targetId;

        private readonly bool headsetTarget;

        /// <summary>
        /// This is the only field that can change after construction, through the Filename setter.
        /// </summary>
        private string filename;

        private readonly string targetName;

        private readonly string subtargetName;

        public UpdateTarget(SitelHidFwuWrapper.Target targetId, string filename, string targetName, string subtargetName)
        {
            this.targetId = targetId;
            this.filename = filename;
            this.targetName = targetName;
            this.subtargetName = subtargetName;
        }

        /// <summary>
        /// Copies the file name and the target and subtarget names from the FirmwareFile. The
        /// file's update order and headset flag are not taken over.
        /// </summary>
        public UpdateTarget(SitelHidFwuWrapper.Target targetId, FirmwareFile firmwareFile)
        {
            this.targetId = targetId;
            filename = firmwareFile.Filename;
            targetName = firmwareFile.Target.Name;
            subtargetName = firmwareFile.Subtarget.Name;
        }

        public UpdateTarget(int updateOrder, SitelHidFwuWrapper.Target targetId, string filename, string targetName, string subtargetName, bool isHeadsetTarget)
        {
            this.updateOrder = updateOrder;
            this.targetId = targetId;
            this.filename = filename;
            this.targetName = targetName;
            this.subtargetName = subtargetName;
            headsetTarget = isHeadsetTarget;
        }

        /// <summary>
        /// In UpdateTargetStack, targets with lower values are popped first.
        /// </summary>
        public int UpdateOrder
        {
            get
            {
                return updateOrder;
            }
        }

        public SitelHidFwuWrapper.Target TargetId
        {
            get
            {
                return targetId;
            }
        }

        public bool HeadsetTarget
        {
            get
            {
                return headsetTarget;
            }
        }

        public string Filename
        {
            get
            {
                return filename;
            }

            set
            {
                filename = value;
            }
        }

        public string TargetName
        {
            get
            {
                return targetName;
            }
        }

        public string SubtargetName
        {
            get
            {
                return subtargetName;
            }
        }
    }
}
