/*
 * Builds the ordered work list of firmware files to flash from a FirmwareBuildVector and hands the
 * files out one at a time through Pop. Each of the three Push...UpdateTargets methods validates
 * every file entry and filters it by region, by headset or by the version read from the device.
 * Each then sorts the kept entries by UpdateOrder, descending, and pushes them so the lowest order
 * is on top. An entry with a missing id, or with a target id outside SitelHidFwuWrapper.Target,
 * ends the build before the stack is cleared, so the earlier contents stay.
 * RemoveHeadsetUpdateTargets can later drop headset entries without changing the order.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.FirmwareUpdate.FirmwareUpdaterUtilities;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.UsbDeviceInformation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.Sitel
{
    internal class UpdateTargetStack
    {
        private readonly ILogger logger;

        /// <summary>
        /// The top of the stack is the next target to flash. Each rebuild method clears the stack
        /// only after its whole loop has succeeded.
        /// </summary>
        private readonly Stack<UpdateTarget> updateTargetStack = new Stack<UpdateTarget>();

        public UpdateTargetStack(ILogger logger)
        {
            this.logger = logger;
        }

        public void Push(UpdateTarget updateTarget)
        {
            updateTargetStack.Push(updateTarget);
        }

        public UpdateTarget Pop()
        {
            return updateTargetStack.Pop();
        }

        public void Clear()
        {
            updateTargetStack.Clear();
        }

        public int Count
        {
            get
            {
                return updateTargetStack.Count;
            }
        }

        /// <summary>
        /// Selects targets without asking the device. It returns false on the first malformed
        /// entry; otherwise it returns true after replacing the stack's contents.
        /// </summary>
        public bool PushUpdateTargets(FirmwareBuildVector buildVectorInfo, RegionId languagePackRegionCode, RegionId tunePackRegionCode, bool skipHeadsetTargets)
        {
            var updateTargetList = new List<UpdateTarget>();

            foreach (FirmwareFile fi in buildVectorInfo.FirmwareFiles)
            {
                if (fi.SitelHidFwuTargetId == null
                    || fi.TargetGnpAddress == null
                    || fi.UpdateOrder == null
                    )
                {
                    return false;
                }

                SitelHidFwuWrapper.Target targetId;
                
                // The cast to int reads the nullable value, which the check above has already
                // shown to be non-null. An id outside the enum makes the method return false.
                if (typeof(SitelHidFwuWrapper.Target).IsEnumDefined((int)fi.SitelHidFwuTargetId))
                {
                    targetId = (SitelHidFwuWrapper.Target)fi.SitelHidFwuTargetId.Value;
                }
                else
                {
                    return false;
                }

                // An LP entry is kept only when its region equals languagePackRegionCode, and a TP
                // entry only when its region equals tunePackRegionCode. An HS-target entry is
                // dropped when skipHeadsetTargets is set. Entries of any other kind are kept.
                if ((fi.ContentId != ContentID.LP || fi.RegionId == languagePackRegionCode) &&
                   (fi.ContentId != ContentID.TP || fi.RegionId == tunePackRegionCode) &&
                   !(fi.Target.Id == TargetID.HS && skipHeadsetTargets))
                {
                    updateTargetList.Add(new UpdateTarget((int)fi.UpdateOrder, targetId, fi.Filename, fi.Target.Name, fi.Subtarget.Name, fi.Target.Id == TargetID.HS));
                }
            }

            // A descending sort followed by pushing puts the lowest UpdateOrder on top. For
            // example, orders 3, 1, 2 sort to 3, 2, 1 and pop as 1, 2, 3. List.Sort is not stable,
            // so entries with equal orders have no fixed relative order.
            updateTargetList.Sort(delegate (UpdateTarget target1, UpdateTarget target2)
            {
                return target2.UpdateOrder.CompareTo(target1.UpdateOrder);
            });

            // The stack is cleared only after every entry has passed validation, so an early false
            // return keeps the previous contents.
            updateTargetStack.Clear();

            foreach (UpdateTarget target in updateTargetList)
            {
                updateTargetStack.Push(target);
            }

            return true;
        }

        /// <summary>
        /// Queues only the entries whose installed version differs from the file's version, reading
        /// the version by content type from the entry's GNP address. It returns ERROR_INTERNAL for
        /// a malformed entry and a PrerequisitesNotOk code when a read fails without being excused.
        /// In every non-OK case the stack is left unchanged.
        /// </summary>
        public async Task<PreconditionStatusCode> PushUpdateTargetsThatAreNotUpToDateAsync(IDevice device, FirmwareBuildVector buildVectorInfo, RegionId languagePackRegionCode, RegionId tunePackRegionCode, bool allowNoHeadset)
        {
            var updateTargetList = new List<UpdateTarget>();

            foreach (FirmwareFile fi in buildVectorInfo.FirmwareFiles)
            {
                if (fi.SitelHidFwuTargetId == null
                    || fi.TargetGnpAddress == null
                    || fi.UpdateOrder == null
                   )
                {
                    return PreconditionStatusCode.ERROR_INTERNAL;
                }

                SitelHidFwuWrapper.Target targetId;

                if (typeof(SitelHidFwuWrapper.Target).IsEnumDefined(fi.SitelHidFwuTargetId ?? default))
                {
                    targetId = (SitelHidFwuWrapper.Target)(fi.SitelHidFwuTargetId ?? default);
                }
                else
                {
                    return PreconditionStatusCode.ERROR_INTERNAL;
                }

                try
                {
                    FirmwareVersion version;

                    // FW and BV entries read the GNP firmware version, and GFX entries read the
                    // graphics version. Any other content id, and LP or TP entries for another
                    // region, are skipped with continue and never queued.
                    switch (fi.ContentId)
                    {
                        case ContentID.FW:
                        case ContentID.BV:
                            version = await device.GetGnpFirmwareVersionAsync(GetAddressOrDefault(fi.TargetGnpAddress, Address.BASE));
                            break;

                        case ContentID.GFX:
                            version = await device.GetGraphicsFirmwareVersionAsync(GetAddressOrDefault(fi.TargetGnpAddress, Address.BASE));
                            break;

                        case ContentID.LP:
                            if (fi.RegionId != languagePackRegionCode)
                            {
                                continue;
                            }

                            RegionId currentLpRegionCode = await device.GetLanguagePackRegionAsync(GetAddressOrDefault(fi.TargetGnpAddress, Address.BASE));

                            // When the installed pack belongs to another region, the version is
                            // set to 0.0.0. The comparison below then queues the file unless the
                            // file's own version is also 0.0.0. For example, a device on region B
                            // is updated with the file for region A.
                            if (languagePackRegionCode != currentLpRegionCode)
                            {
                                version = new FirmwareVersion(0, 0, 0);
                            }
                            else
                            {
                                version = await device.GetLanguagePackFirmwareVersionAsync(GetAddressOrDefault(fi.TargetGnpAddress, Address.BASE));
                            }

                            break;

                        case ContentID.TP:
                            if (fi.RegionId != tunePackRegionCode)
                            {
                                continue;
                            }

                            RegionId currentTpRegionCode = await device.GetTunePackRegionAsync(GetAddressOrDefault(fi.TargetGnpAddress, Address.BASE));
                            if (tunePackRegionCode != currentTpRegionCode)
                            {
                                version = new FirmwareVersion(0, 0, 0);
                            }
                            else
                            {
                                version = await device.GetTunePackFirmwareVersionAsync(GetAddressOrDefault(fi.TargetGnpAddress, Address.BASE));
                            }

                            break;
                        default:
                            continue;
                    }

                    // Any inequality, including a newer installed version, queues the file; only
                    // an exact match skips it.
                    if (version != fi.Version)
                    {
                        updateTargetList.Add(new UpdateTarget(fi.UpdateOrder ?? default, targetId, fi.Filename, fi.Target.Name, fi.Subtarget.Name, fi.Target.Id == TargetID.HS));
                    }
                }
                catch (Exception ex)
                {
                    // A failed read at HS_CRADLE is excused in two cases. If the headset is
                    // docked, the file is queued without a version check; if allowNoHeadset is
                    // set, the file is skipped. If IsHeadsetDockedAsync itself throws, or neither
                    // case applies, the original failure is logged and returned.
                    if (fi.TargetGnpAddress == (byte)Address.HS_CRADLE)
                    {
                        try
                        {
                            //If the exception was due to the dongle missing the headset we can still continue the update
                            bool isHeadsetDocked = await device.IsHeadsetDockedAsync();

                            if (isHeadsetDocked)
                            {
                                updateTargetList.Add(new UpdateTarget(fi.UpdateOrder ?? default, targetId, fi.Filename, fi.Target.Name, fi.Subtarget.Name, fi.Target.Id == TargetID.HS));

                                continue;
                            }

                            if (allowNoHeadset)
                            {
                                continue;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    logger.LogError(ex, $"Exception reading version from GNP address {fi.TargetGnpAddress}.");

                    // A failure at the cradle maps to the missing-headset code, and a failure at
                    // any other address maps to PrerequisitesNotOk.
                    if (fi.TargetGnpAddress == (byte)Address.HS_CRADLE)
                    {
                        return PreconditionStatusCode.PrerequisitesNotOkIsDongleWithoutHeadset;
                    }

                    return PreconditionStatusCode.PrerequisitesNotOk;
                }
            }

            updateTargetList.Sort(delegate (UpdateTarget target1, UpdateTarget target2)
            {
                return target2.UpdateOrder.CompareTo(target1.UpdateOrder);
            });

            updateTargetStack.Clear();

            foreach (UpdateTarget target in updateTargetList)
            {
                updateTargetStack.Push(target);
            }

            return PreconditionStatusCode.OK;
        }

        /// <summary>
        /// This OTA variant handles only FW and TP entries. For TP, only tunePackRegionCode is
        /// considered, and the region check works as in the method above. Any exception while
        /// reading a version aborts with PrerequisitesNotOk, with no headset exception.
        /// </summary>
        public async Task<PreconditionStatusCode> PushOtaUpdateTargetsAsync(IDevice device, IOtaDevice otaDevice, FirmwareBuildVector buildVectorInfo, RegionId tunePackRegionCode, bool skipSubtargetUpdateIfUpToDate)
        {
            var updateTargetList = new List<UpdateTarget>();

            foreach (FirmwareFile fi in buildVectorInfo.FirmwareFiles)
            {
                if (fi.SitelHidFwuTargetId == null
                    || fi.TargetGnpAddress == null
                    || fi.UpdateOrder == null
                   )
                {
                    return PreconditionStatusCode.ERROR_INTERNAL;
                }

                SitelHidFwuWrapper.Target targetId;

                if (typeof(SitelHidFwuWrapper.Target).IsEnumDefined(fi.SitelHidFwuTargetId ?? default))
                {
                    targetId = (SitelHidFwuWrapper.Target)(fi.SitelHidFwuTargetId ?? default);
                }
                else
                {
                    return PreconditionStatusCode.ERROR_INTERNAL;
                }

                try
                {
                    FirmwareVersion version;
                    switch (fi.ContentId)
                    {
                        case ContentID.FW:
                            version = await device.GetGnpFirmwareVersionAsync(GetAddressOrDefault(fi.TargetGnpAddress, otaDevice.PrimaryGnpAddress));
                            break;

                        case ContentID.TP:
                            if (fi.RegionId != tunePackRegionCode)
                            {
                                continue;
                            }

                            RegionId currentTpRegionCode = await device.GetTunePackRegionAsync(GetAddressOrDefault(fi.TargetGnpAddress, otaDevice.PrimaryGnpAddress));
                            if (tunePackRegionCode != currentTpRegionCode)
                            {
                                version = new FirmwareVersion(0, 0, 0);
                                break;
                            }

                            version = await device.GetTunePackFirmwareVersionAsync(GetAddressOrDefault(fi.TargetGnpAddress, otaDevice.PrimaryGnpAddress));
                            break;
                        default:
                            continue;
                    }

                    // When skipSubtargetUpdateIfUpToDate is false, every FW entry and every TP
                    // entry for the chosen region is queued, even if it is up to date. When it is
                    // true, only entries with a version mismatch are queued.
                    if (version != fi.Version || !skipSubtargetUpdateIfUpToDate)
                    {
                        updateTargetList.Add(
                            new UpdateTarget(
                                fi.UpdateOrder ?? default,
                                targetId,
                                fi.Filename,
                                fi.Target.Name,
                                fi.Subtarget.Name,
                                fi.Target.Id == TargetID.HS));
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, $"Exception reading version from GNP address {fi.TargetGnpAddress}.");

                    return PreconditionStatusCode.PrerequisitesNotOk;
                }
            }

            updateTargetList.Sort(delegate (UpdateTarget target1, UpdateTarget target2)
            {
                return target2.UpdateOrder.CompareTo(target1.UpdateOrder);
            });

            updateTargetStack.Clear();

            foreach (UpdateTarget target in updateTargetList)
            {
                updateTargetStack.Push(target);
            }

            return PreconditionStatusCode.OK;
        }

        /// <summary>
        /// Stack.ToArray lists items from top to bottom. Walking the array backwards pushes the
        /// bottom item first, which rebuilds the stack in its original order without the headset
        /// targets. For example, top-to-bottom A, H, B becomes A, B.
        /// </summary>
        public void RemoveHeadsetUpdateTargets()
        {
            if (updateTargetStack.Count == 0)
            {
                return;
            }

            var updateTargetArray = updateTargetStack.ToArray();

            updateTargetStack.Clear();

            for (int i = updateTargetArray.Length - 1; i >= 0; i--)
            {
                if (!updateTargetArray[i].HeadsetTarget)
                {
                    updateTargetStack.Push(updateTargetArray[i]);
                }
            }
        }

        /// <summary>
        /// A null id gives defaultAddress; otherwise Address.Get maps the numeric id to an Address.
        /// </summary>
        private Address GetAddressOrDefault(int? addressId, Address defaultAddress)
        {
            if (!addressId.HasValue)
            {
                return defaultAddress;
            }

            return Address.Get(addressId.Value);
        }
    }
}
