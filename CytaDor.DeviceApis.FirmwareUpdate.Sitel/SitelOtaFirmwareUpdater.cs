/*
 * Runs an over-the-air firmware update of a device reached through a USB dongle, using the
 * SitelHidFwUpdateApi wrapper. InitializeAsync reads the device version and loads the build vector
 * from the firmware file. It then fills an update-target stack to work out a precondition status,
 * which the TunePackRegion setter and GetPreconditionStatusAsync later revise. StartUpdateAsync
 * rebuilds the stack if needed, checks preconditions, switches the dongle into FUOTA mode and
 * opens the device, then waits for a device-present callback. After that a timer starts the first
 * target, library progress callbacks advance a state machine, and each finished target pops the
 * next until the stack is empty and the dongle returns to normal mode. Errors from callbacks,
 * timers and state tasks all lead to the FAILED state and a ProgressChanged event with updateEnded
 * true.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.DeviceApis.UsbDeviceInformation;
using SitelHidFwuWrapper;

namespace CytaDor.DeviceApis.FirmwareUpdate.Sitel
{
	public class SitelOtaFirmwareUpdater : IFirmwareUpdater, IDisposable, IInitializable
	{
		/// <summary>
		/// Raised with percent, status, updateEnded and message; updateEnded is true on the final
		/// event of a run, whether it succeeded or failed.
		/// </summary>
		public event FirmwareUpdateProgressHandler ProgressChanged;

		private readonly ILogger logger;

		private readonly IDevice dongleDevice;

		private readonly string firmwareFile;

		private readonly IOtaDevice otaDevice;

		private readonly SitelOtaPreconditionChecker preconditionChecker;

		private readonly ProgressReporter progressReporter;

		private bool disposedValue;

		/// <summary>
		/// Set by InitializeAsync, then rewritten by the TunePackRegion setter,
		/// GetPreconditionStatusAsync and StartUpdateAsync.
		/// </summary>
		private PreconditionStatusCode preconditionStatus;

		private bool isFirmwareUpToDate;

		/// <summary>
		/// True only after a caller assigns TunePackRegion; InitializeAsync clears it, and the
		/// default region it loads goes straight into the backing field, so it does not count.
		/// </summary>
		private bool tunePackRegionHasBeenSet;

		private FirmwareBuildVector buildVector;

		/// <summary>
		/// Shared by the caller's thread, library callbacks, timer callbacks and state tasks, which
		/// all read and write it.
		/// </summary>
		private State currentState;

		private UpdateTarget currentUpdateTarget;

		/// <summary>
		/// Targets still to be written; its Count drives the progress arithmetic and decides
		/// whether COMPLETED finishes the run or starts the next target.
		/// </summary>
		private UpdateTargetStack updateTargetStack;

		private SitelHidFwUpdateApi sitelFwuApi;

		private string currentTargetName;

		/// <summary>
		/// Percent already earned by finished targets before the current one starts.
		/// </summary>
		private int overallProgress;

		/// <summary>
		/// Number of targets at the moment the first one starts, captured in
		/// StartFirmwareUpdateTimerTick.
		/// </summary>
		private int totalDownloads;

		/// <summary>
		/// Region read from the device during InitializeAsync, compared with TunePackRegion to
		/// decide whether an up-to-date device still needs an update.
		/// </summary>
		private RegionId currentTunePackRegionCode;

		/// <summary>
		/// Highest percent reported so far; progress is taken as Math.Max with it, so reported
		/// progress never moves backward.
		/// </summary>
		private int lastProgressPercent;

		private System.Threading.Timer timerDevicePresentTimeout;

		private System.Threading.Timer startFirmwareUpdateTimer;

		private RegionId _tunePackRegion;

		/// <summary>
		/// Rewrites the stored status rather than only returning it, so the change persists for
		/// StartUpdateAsync.
		/// </summary>
		public Task<PreconditionStatusCode> GetPreconditionStatusAsync()
		{
			// Without skipping, StartUpdateAsync rebuilds the stack afresh, so an up-to-date
			// result from initialization does not block the update.
			if (preconditionStatus == PreconditionStatusCode.FirmwareAlreadyUpToDate && !SkipSubtargetUpdateIfUpToDate)
			{
				preconditionStatus = PreconditionStatusCode.Ok;
			}
			// A caller-chosen region that differs from the device's current region needs an update
			// even when versions match.
			if (preconditionStatus == PreconditionStatusCode.FirmwareAlreadyUpToDate && otaDevice.SupportsTunePackRegion && tunePackRegionHasBeenSet && currentTunePackRegionCode != TunePackRegion)
			{
				preconditionStatus = PreconditionStatusCode.Ok;
			}
			return Task.FromResult(preconditionStatus);
		}

		public FirmwareVersion FirmwareFileVersion { get; private set; }

		public FirmwareVersion DeviceFirmwareVersion { get; private set; }

		public LanguageId LanguageCode { get; set; }

		public RegionId LanguagePackRegion { get; set; }

		public RegionId TunePackRegion
		{
			get
			{
				return _tunePackRegion;
			}
			set
			{
				_tunePackRegion = value;
				tunePackRegionHasBeenSet = true;
				// Only build vectors with region-tagged tune packs let a region change alter the
				// status.
				if (buildVector != null && buildVector.GetTunePacks().WithRegionSet().Any())
				{
					// An unsupported-region status is cleared only if the build vector has
					// firmware files for the new region; otherwise it stays.
					if (preconditionStatus == PreconditionStatusCode.TunePackRegionNotSupported)
					{
						if (buildVector != null && buildVector.FirmwareFiles.WithRegion(_tunePackRegion).Any())
						{
							preconditionStatus = ((!IsFirmwareUpToDate) ? PreconditionStatusCode.Ok : PreconditionStatusCode.FirmwareAlreadyUpToDate);
						}
					}
					else if (preconditionStatus == PreconditionStatusCode.FirmwareAlreadyUpToDate)
					{
						// Example: the device is up to date in region A; setting region B gives
						// Ok, and setting A again restores FirmwareAlreadyUpToDate.
						preconditionStatus = ((IsFirmwareUpToDate && currentTunePackRegionCode == _tunePackRegion) ? PreconditionStatusCode.FirmwareAlreadyUpToDate : PreconditionStatusCode.Ok);
					}
				}
			}
		}

		public FirmwareBuildVector BuildVectorInfo => buildVector;

		public bool IsFirmwareUpToDate => isFirmwareUpToDate;

		public bool SkipSubtargetUpdateIfUpToDate { get; set; }

		public bool CreateLogFile { get; set; }

		public bool AllowNoDockedHeadset { get; set; }

		/// <summary>
		/// Only stores arguments and builds helpers; no device I/O happens until InitializeAsync.
		/// </summary>
		public SitelOtaFirmwareUpdater(ILogger logger, IDevice dongleDevice, string firmwareFile, IOtaDevice otaDevice)
		{
			this.logger = logger;
			this.dongleDevice = dongleDevice ?? throw new ArgumentNullException("dongleDevice");
			this.firmwareFile = firmwareFile ?? throw new ArgumentNullException("firmwareFile");
			this.otaDevice = otaDevice ?? throw new ArgumentNullException("otaDevice");
			preconditionChecker = new SitelOtaPreconditionChecker(logger, dongleDevice, otaDevice);
			progressReporter = new ProgressReporter(ProgressChangedHandler);
		}

		/// <summary>
		/// Each check returns at its first failure, leaving preconditionStatus on that code;
		/// IsFirmwareUpToDate is reset only once the file has loaded.
		/// </summary>
		public async Task InitializeAsync()
		{
			updateTargetStack = new UpdateTargetStack(logger);
			preconditionStatus = PreconditionStatusCode.Ok;
			currentState = State.READY;
			tunePackRegionHasBeenSet = false;
			if (!System.IO.File.Exists(firmwareFile))
			{
				preconditionStatus = PreconditionStatusCode.FirmwareFileNotFound;
				return;
			}
			try
			{
				DeviceFirmwareVersion = await dongleDevice.GetGnpFirmwareVersionAsync(otaDevice.PrimaryGnpAddress);
			}
			catch (Exception)
			{
				preconditionStatus = PreconditionStatusCode.GetFirmwareVersionFailed;
				return;
			}
			try
			{
				buildVector = BuildVectorReader.Load(firmwareFile);
				// The default tune-pack region is written to the backing field, bypassing the
				// setter, so tunePackRegionHasBeenSet stays false and the status logic there does
				// not run.
				if (buildVector.HasRegionSpecificFirmwareFiles)
				{
					Region defaultRegion = buildVector.RegionCollections.GetDefaultRegion(RegionCollectionType.TunePack);
					if (defaultRegion != null)
					{
						_tunePackRegion = defaultRegion.Id;
					}
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "BuildVectorReader.Load exception.");
				preconditionStatus = PreconditionStatusCode.FirmwareFileNotValid;
				return;
			}
			FirmwareFileVersion = buildVector.MainVersion;
			isFirmwareUpToDate = false;
			if (!buildVector.IsUsbPidSupported(otaDevice.FirmwareUpdateModeProductId))
			{
				preconditionStatus = PreconditionStatusCode.UsbProductNotSupported;
				return;
			}
			if (!Helpers.IsBuildVectorValidForGenericUpdate(buildVector))
			{
				logger.LogWarning("Build vector is not valid for generic Sitel OTA update");
				preconditionStatus = PreconditionStatusCode.FirmwareFileNotValid;
				return;
			}
			logger.LogDebug("Build vector is valid for generic Sitel OTA update");
			preconditionStatus = await updateTargetStack.PushOtaUpdateTargetsAsync(dongleDevice, otaDevice, buildVector, TunePackRegion, true);
			// Any status other than zero or FirmwareAlreadyUpToDate ends initialization with that
			// status.
			if (preconditionStatus != 0 && preconditionStatus != PreconditionStatusCode.FirmwareAlreadyUpToDate)
			{
				return;
			}
			try
			{
				if (otaDevice.SupportsTunePackRegion)
				{
					currentTunePackRegionCode = await dongleDevice.GetTunePackRegionAsync(otaDevice.PrimaryGnpAddress);
				}
			}
			catch (Exception)
			{
				preconditionStatus = PreconditionStatusCode.GetTunePackRegionFailed;
				return;
			}
			// An empty stack means every target already matches, so the device counts as up to
			// date.
			if (updateTargetStack.Count == 0)
			{
				isFirmwareUpToDate = true;
			}
			preconditionStatus = ((!isFirmwareUpToDate) ? PreconditionStatusCode.Ok : PreconditionStatusCode.FirmwareAlreadyUpToDate);
		}

		/// <summary>
		/// Needs InitializeAsync to have set READY, whose value is 0; once the update starts the
		/// state leaves READY, so a second call throws until InitializeAsync runs again.
		/// </summary>
		public async Task StartUpdateAsync()
		{
			if (currentState != 0)
			{
				throw new PreconditionNotSatisfiedException(PreconditionStatusCode.InitializeNotCalled);
			}
			lastProgressPercent = 0;
			// When not skipping up-to-date subtargets, the stack is cleared and rebuilt with the
			// last argument false.
			if (!SkipSubtargetUpdateIfUpToDate)
			{
				updateTargetStack.Clear();
				// Any rebuild failure, including the exception thrown inside this block, surfaces
				// as FirmwareFileNotValid.
				try
				{
					preconditionStatus = await updateTargetStack.PushOtaUpdateTargetsAsync(dongleDevice, otaDevice, buildVector, TunePackRegion, false);
					if (preconditionStatus != 0)
					{
						throw new PreconditionNotSatisfiedException(PreconditionStatusCode.FirmwareFileNotValid);
					}
				}
				catch (Exception ex)
				{
					logger.LogError(ex, "Start update failed.");
					throw new PreconditionNotSatisfiedException(PreconditionStatusCode.FirmwareFileNotValid);
				}
			}
			// The final stack decides: targets left force Ok in place of up-to-date, and an empty
			// stack makes the start fail with FirmwareAlreadyUpToDate.
			if (updateTargetStack.Count > 0)
			{
				isFirmwareUpToDate = false;
				if (preconditionStatus == PreconditionStatusCode.FirmwareAlreadyUpToDate)
				{
					preconditionStatus = PreconditionStatusCode.Ok;
				}
			}
			else
			{
				isFirmwareUpToDate = true;
				preconditionStatus = PreconditionStatusCode.FirmwareAlreadyUpToDate;
			}
			if (preconditionStatus != 0)
			{
				throw new PreconditionNotSatisfiedException(preconditionStatus);
			}
			// The first failing check from the precondition checker, if any, is thrown.
			if ((await preconditionChecker.CheckFirmwareUpdatePreconditionsAsync()).TryGetFirst(out PreconditionStatusCode status))
			{
				throw new PreconditionNotSatisfiedException(status);
			}
			// Set before entering FUOTA mode, so OnDeviceAbsent treats a removal from here on as a
			// failure.
			currentState = State.STARTED;
			sitelFwuApi = new SitelHidFwUpdateApi();
			string logPath = null;
			// The log path is a folder under the local application data directory.
			if (CreateLogFile)
			{
				string logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Fenlario");
				if (!Directory.Exists(logFolder))
				{
					Directory.CreateDirectory(logFolder);
				}
				logPath = Path.Combine(logFolder, "SitelFwu");
			}
			sitelFwuApi.Init(logPath);
			sitelFwuApi.SetProgressHandler(OnProgress);
			// Created with no due time, so neither timer fires until Change arms it.
			startFirmwareUpdateTimer = new Timer(StartFirmwareUpdateTimerTick);
			timerDevicePresentTimeout = new Timer(TimerDevicePresentTimeoutTick);
			try
			{
				logger.LogDebug("Enter FUOTA mode");
				await FuotaHelper.EnterFuotaModeAsync(dongleDevice);
			}
			catch (Exception innerException)
			{
				throw new FirmwareUpdateFailedException("Failed to initialize FUOTA mode.", innerException);
			}
			// Presence handlers are attached only after FUOTA mode is entered, just before the
			// device is opened.
			sitelFwuApi.SetDevicePresentHandler(OnDevicePresent);
			sitelFwuApi.SetDeviceAbsentHandler(OnDeviceAbsent);
			// Opened by the vendor id and the dongle's normal-mode product id.
			if (!sitelFwuApi.OpenOtaDevice(VendorId.Fenlario.Value, dongleDevice.NormalModeProductId.Value))
			{
				throw new FirmwareUpdateFailedException("Could not open OTA device in FUOTA mode");
			}
			logger.LogDebug("OpenDevice() succeeded - now waiting for DevicePresent callback, timerDevicePresentTimeout is started.");
			// One-shot 120-second timeout; a period of -1 means no repeat, and OnDevicePresent
			// disarms it.
			timerDevicePresentTimeout.Change(120000, -1);
		}

		public TimeSpan GetMaxUpdateTimeout()
		{
			return TimeSpan.FromMinutes(30.0);
		}

		/// <summary>
		/// Fire-and-forget: the state task runs on the thread pool and Unwrap lets the continuation
		/// see faults from the async body. Only a faulted task marks FAILED and reports failure;
		/// callers never wait for the transition.
		/// </summary>
		private void EnterStateAsync(State newState)
		{
			Task.Factory.StartNew(() => EnterStateTaskAsync(newState)).Unwrap().ContinueWith(t =>
			{
				logger.LogError(t.Exception, "State transition failed.");
				currentState = State.FAILED;
				this.ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.Failure, updateEnded: true, "Firmware update failed");
			}, TaskContinuationOptions.OnlyOnFaulted);
		}

		private async Task EnterStateTaskAsync(State newState)
		{
			logger.LogDebug($"Entering state: {newState}");
			// Once FAILED, no later transition takes effect, and the FAILED case only records the
			// state.
			if (currentState == State.FAILED)
			{
				return;
			}
			currentState = newState;
			switch (newState)
			{
			case State.COMPLETED:
				// COMPLETED with an empty stack finishes the run. While leaving FUOTA mode the
				// state is still COMPLETED with an empty stack, which OnDeviceAbsent ignores.
				if (updateTargetStack.Count == 0)
				{
					this.ProgressChanged?.Invoke(100, FirmwareUpdateProgressStatus.PerformingUpdate, updateEnded: false, "Returning device to normal mode");
					logger.LogDebug("Exit FUOTA mode");
					await FuotaHelper.ExitFuotaModeAsync(dongleDevice);
					currentState = State.DONE;
					// Handlers are removed before CloseDevice and Cleanup, the same order Dispose
					// uses.
					sitelFwuApi.SetDevicePresentHandler(null);
					sitelFwuApi.SetDeviceAbsentHandler(null);
					sitelFwuApi.SetProgressHandler(null);
					sitelFwuApi.CloseDevice();
					sitelFwuApi.Cleanup();
					sitelFwuApi = null;
					this.ProgressChanged?.Invoke(100, FirmwareUpdateProgressStatus.Ok, updateEnded: true, "Update completed");
				}
				else
				{
					currentUpdateTarget = updateTargetStack.Pop();
					// A one-second pause blocks this pool thread before the next target starts.
					Thread.Sleep(1000);
					logger.LogDebug("Updating " + currentUpdateTarget.TargetName);
					currentTargetName = currentUpdateTarget.TargetName;
					// Example: totalDownloads 3, and after popping the second target Count is 1,
					// so 100*(3-1-1)/3 = 33.
					overallProgress = 100 * (totalDownloads - updateTargetStack.Count - 1) / totalDownloads;
					if (this.ProgressChanged != null)
					{
						lastProgressPercent = Math.Max(lastProgressPercent, overallProgress);
						this.ProgressChanged(overallProgress, FirmwareUpdateProgressStatus.PerformingUpdate, updateEnded: false, "Updating " + currentUpdateTarget.TargetName);
					}
					// A false return from FirmwareUpdate fails the run at once.
					if (!sitelFwuApi.FirmwareUpdate(currentUpdateTarget.TargetId, currentUpdateTarget.Filename))
					{
						this.ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.Failure, updateEnded: true, $"Firmware update of {currentTargetName} failed");
						EnterStateAsync(State.FAILED);
					}
				}
				break;
			case State.FAILED:
				break;
			}
		}

		/// <summary>
		/// Library callback. Each phase's percent is divided by totalDownloads and added to
		/// overallProgress; for example, with 3 targets, overallProgress 33 and writing at 60, the
		/// result is 33 + 60/3 = 53.
		/// </summary>
		private void OnProgress(Status status, int percent)
		{
			try
			{
				logger.LogDebug($"OnProgress: status: {status}, percent: {percent}");
				switch (status)
				{
				case Status.HID_FWU_CHECKING:
					if (currentState != State.CHECKING)
					{
						logger.LogDebug("Checking " + currentTargetName);
						currentState = State.CHECKING;
					}
					if (this.ProgressChanged != null)
					{
						int percentCompleted = (lastProgressPercent = Math.Max(lastProgressPercent, overallProgress + percent / totalDownloads));
						this.ProgressChanged(percentCompleted, FirmwareUpdateProgressStatus.PerformingUpdate, updateEnded: false, "Checking " + currentTargetName);
					}
					// Checking that reaches 100 finishes the current target, as verifying at 100
					// does below.
					if (percent == 100)
					{
						EnterStateAsync(State.COMPLETED);
					}
					break;
				// Erasing only changes the state; it reports no progress.
				case Status.HID_FWU_ERASING:
					if (currentState != State.ERASING)
					{
						logger.LogDebug("Erasing " + currentTargetName);
						currentState = State.ERASING;
					}
					break;
				case Status.HID_FWU_WRITING:
					if (currentState != State.WRITING)
					{
						logger.LogDebug("Writing " + currentTargetName);
						currentState = State.WRITING;
					}
					if (this.ProgressChanged != null)
					{
						int percentCompleted = (lastProgressPercent = Math.Max(lastProgressPercent, overallProgress + percent / totalDownloads));
						this.ProgressChanged(percentCompleted, FirmwareUpdateProgressStatus.PerformingUpdate, updateEnded: false, "Writing " + currentTargetName);
					}
					break;
				case Status.HID_FWU_VERIFYING:
					if (currentState != State.VERIFYING)
					{
						logger.LogDebug("Verifying " + currentTargetName);
						currentState = State.VERIFYING;
					}
					if (this.ProgressChanged != null)
					{
						int percentCompleted = (lastProgressPercent = Math.Max(lastProgressPercent, overallProgress + percent / totalDownloads));
						this.ProgressChanged(percentCompleted, FirmwareUpdateProgressStatus.PerformingUpdate, updateEnded: false, "Verifying " + currentTargetName);
					}
					if (percent == 100)
					{
						EnterStateAsync(State.COMPLETED);
					}
					break;
				// These two reboot statuses end the run as failures, like any unlisted status.
				case Status.HID_FWU_REBOOT_IMG_SAME:
				case Status.HID_FWU_REBOOT_ABORTED:
					this.ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.Failure, updateEnded: true, status.ToString());
					EnterStateAsync(State.FAILED);
					break;
				default:
					this.ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.Failure, updateEnded: true, status.ToString());
					EnterStateAsync(State.FAILED);
					break;
				// Readiness statuses are ignored and leave the state unchanged.
				case Status.HID_FWU_READY:
				case Status.HID_FWU_NOT_READY:
				case Status.HID_FWU_HID_READY:
				case Status.HID_FWU_HID_NOT_READY:
					break;
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "Progress report failed.");
				this.ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.Failure, updateEnded: true, status.ToString());
				EnterStateAsync(State.FAILED);
			}
		}

		/// <summary>
		/// Disarms the timeout and detaches itself, so only the first present callback counts; the
		/// first target starts one second later on the timer thread, not inside this callback.
		/// headsetIsPresent is only logged.
		/// </summary>
		private void OnDevicePresent(bool headsetIsPresent)
		{
			try
			{
				timerDevicePresentTimeout.Change(-1, -1);
				sitelFwuApi.SetDevicePresentHandler(null);
				logger.LogDebug($"OnDevicePresent, headsetPresent = {headsetIsPresent}");
				this.ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.PerformingUpdate, updateEnded: false, "Device detected in firmware update mode");
				startFirmwareUpdateTimer.Change(1000, -1);
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "OnDevicePresent failed.");
			}
		}

		/// <summary>
		/// A removal counts as failure only while a target is being written or another is queued;
		/// in READY, DONE or FAILED it is ignored.
		/// </summary>
		private void OnDeviceAbsent()
		{
			try
			{
				logger.LogDebug($"OnDeviceAbsent callback from SitelHidFwu DLL. currentState: {currentState}");
				if (currentState == State.STARTED || currentState == State.CHECKING || currentState == State.ERASING || currentState == State.WRITING || currentState == State.VERIFYING || (currentState == State.COMPLETED && updateTargetStack.Count > 0))
				{
					this.ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.DeviceRemoved, updateEnded: true, "Device removed");
					EnterStateAsync(State.FAILED);
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "OnDeviceAbsent failed.");
			}
		}

		/// <summary>
		/// Disarms itself first so it runs once. totalDownloads is taken before the first pop, so
		/// it counts every target, and overallProgress starts at 0.
		/// </summary>
		private void StartFirmwareUpdateTimerTick(object state)
		{
			try
			{
				logger.LogDebug("StartFirmwareUpdateTimerTick called");
				startFirmwareUpdateTimer.Change(-1, -1);
				overallProgress = 0;
				totalDownloads = updateTargetStack.Count;
				currentUpdateTarget = updateTargetStack.Pop();
				currentTargetName = currentUpdateTarget.TargetName;
				logger.LogDebug("Updating " + currentTargetName);
				this.ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.PerformingUpdate, updateEnded: false, "Update started");
				if (!sitelFwuApi.FirmwareUpdate(currentUpdateTarget.TargetId, currentUpdateTarget.Filename))
				{
					this.ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.Failure, updateEnded: true, "Start firmware update failed");
					EnterStateAsync(State.FAILED);
				}
				else
				{
					this.ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.PerformingUpdate, updateEnded: false, "Updating " + currentTargetName);
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "StartFirmwareUpdateTimerTick failed");
				this.ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.Failure, updateEnded: true, "Start firmware update failed");
				EnterStateAsync(State.FAILED);
			}
		}

		/// <summary>
		/// Fires if no present callback arrives within the 120-second window set in
		/// StartUpdateAsync.
		/// </summary>
		private void TimerDevicePresentTimeoutTick(object state)
		{
			try
			{
				logger.LogDebug("TimerDevicePresentTimeoutTick called");
				this.ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.Failure, updateEnded: true, "Unable to detect device in firmware update mode");
				EnterStateAsync(State.FAILED);
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "TimerDevicePresentTimeoutTick failed");
			}
		}

		/// <summary>
		/// Reports TransientFailure rather than Failure, then fails the run.
		/// </summary>
		private void TimerRebootTimeoutTick(object state)
		{
			try
			{
				logger.LogDebug("TimerRebootTimeoutTick called");
				this.ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.TransientFailure, updateEnded: true, "Device did not reboot to normal mode");
				EnterStateAsync(State.FAILED);
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "TimerRebootTimeoutTick failed");
			}
		}

		/// <summary>
		/// Given to ProgressReporter, so its reports reach subscribers through ProgressChanged.
		/// </summary>
		private void ProgressChangedHandler(int percentCompleted, FirmwareUpdateProgressStatus status, bool updateEnded, string message)
		{
			this.ProgressChanged?.Invoke(percentCompleted, status, updateEnded, message);
		}

		/// <summary>
		/// Timers and the build vector's Delete are handled only on explicit disposal; the device
		/// library is released on both paths, including from the finalizer. disposedValue makes
		/// repeat calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					logger.LogDebug("Cleanup() called");
					timerDevicePresentTimeout?.Dispose();
					timerDevicePresentTimeout = null;
					startFirmwareUpdateTimer?.Dispose();
					startFirmwareUpdateTimer = null;
					buildVector?.Delete();
				}
				if (sitelFwuApi != null)
				{
					sitelFwuApi.SetDevicePresentHandler(null);
					sitelFwuApi.SetDeviceAbsentHandler(null);
					sitelFwuApi.SetProgressHandler(null);
					sitelFwuApi.CloseDevice();
					sitelFwuApi.Cleanup();
					sitelFwuApi = null;
				}
				disposedValue = true;
			}
		}

		~SitelOtaFirmwareUpdater()
		{
			Dispose(disposing: false);
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// READY must stay 0, because StartUpdateAsync compares currentState with 0.
		/// </summary>
		private enum State
		{
			READY = 0,
			STARTED = 1,
			CHECKING = 2,
			ERASING = 3,
			WRITING = 4,
			VERIFYING = 5,
			COMPLETED = 6,
			REBOOTED = 7,
			RETRY = 8,
			FAILED = 9,
			DONE = 10
		}

		private delegate void StateTransitionDelegate(State newState);
	}
}
