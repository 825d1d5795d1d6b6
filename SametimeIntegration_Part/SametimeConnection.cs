/*
 * Keeps a TCP link to a plugin on the configured port and turns its messages into calls on
 * CallController. A 15-second timer retries the connect; when the port refuses and the client is
 * found running, a manifest is written and the client launched with it. Once connected, a
 * background thread reads UTF-8 chunks, splits them into messages and dispatches each by its first
 * word; when the stream ends it closes the socket and restarts the timer. Incoming-call ids wait
 * in a list that a second timer flushes as declines unless a later message with that id removes
 * them.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Reflection;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;

using Microsoft.Practices.EnterpriseLibrary.Logging;

using SametimeIntegration_Part.Integration.Properties;

using Microsoft.Win32;

/// <summary>
/// Connects over TCP to the IBM Notes plugin and exchanges call events with it.
/// </summary>
internal sealed class SametimeConnection : ISoftphoneCallbacks
{        

	/// <summary>
	/// Volatile because the timer thread and the receive thread both read and write it. Set to true
	/// before a launch so that later refused connects do not start the client again until a connect
	/// succeeds.
	/// </summary>
	private volatile bool _closedByPlugin = false;
	/// <summary>
	/// Cached handle of the client's top-level window; NotifyRefresh looks it up only when it is
	/// zero, and CloseConnection resets it so the search runs again after a reconnect.
	/// </summary>
	private IntPtr _sametimeWindowHandle;
	/// <summary>
	/// Set to null by Disconnect and CloseConnection, so the next connect attempt has to build a
	/// fresh TcpClient.
	/// </summary>
	private TcpClient _client = null;
	/// <summary>
	/// Stream of the connected client; SendData and Receive both do nothing while it is null.
	/// </summary>
	private NetworkStream _ns = null;

	/// <summary>
	/// Receives status text; it is invoked on timer and receive threads, not on the thread that
	/// built this object.
	/// </summary>
	private LogMessageHandler _connectionStatusAction;
	/// <summary>
	/// Connect-retry timer with a 15000 ms period; a successful connect stops it and
	/// CloseConnection restarts it.
	/// </summary>
	private Timer _startSametimeAppTimer;
	/// <summary>
	/// Armed by each incoming-call message; its callback stops it again, so each arming yields a
	/// single firing.
	/// </summary>
	private Timer _declineCallTimeoutTimer;
	private Thread _receiveThread;
	/// <summary>
	/// Ids of incoming calls still waiting for a follow-up message; the receive thread and the
	/// decline timer share it, and every access after construction locks on the list itself.
	/// </summary>
	private List<string> _declineCallRequests;
	private IntPtr _sametimeAppHandle = (IntPtr) 0;
	/// <summary>
	/// Taken from the extra field of the connected message; the connect, disconnect and answered
	/// messages are acted on only when their extra field equals it exactly.
	/// </summary>
	private string callerNumber = String.Empty;
	/// <summary>
	/// Recorded the first time GetRequiredSametimeFileDataDir runs; DeleteCommonAppDataDir removes
	/// this folder.
	/// </summary>
	private string _commonAppDataDir = string.Empty;
			
	public SametimeConnection(LogMessageHandler connectionStatusAction)
	{
		_connectionStatusAction = connectionStatusAction;			
		// An infinite due time keeps the timer idle until SetWindowHandle or CloseConnection calls
		// Change.
		_startSametimeAppTimer = new Timer( new TimerCallback(StartSametimeAppThread), null, Timeout.Infinite, 15000);
		_declineCallTimeoutTimer = new Timer( new TimerCallback(DeclineCallTimeOutThread), null, Timeout.Infinite, Settings.Default.DeclineCallTimeoutMs);
		_declineCallRequests = new List<string>();
	}

	public void SetWindowHandle(IntPtr handle)
	{
		_sametimeAppHandle = handle;
		_connectionStatusAction(StringTable.Get(-1650370338));
		// A due time of 0 runs the first connect attempt at once on a thread-pool thread, then
		// again every 15 s until a connect succeeds.
		_startSametimeAppTimer.Change(0, 15000);				
	}

	/// <summary>
	/// Closes the connection to the plugin.
	/// </summary>
	public void Disconnect()
	{
		try
		{
			Logger.Write(StringTable.Get(-1650370569));

			// Only the client is closed here and _ns is not cleared; any exception is swallowed,
			// so Disconnect never throws.
			if(_client != null)
			{
				_client.Close();
				_client = null;
			}
		}
		catch
		{
		}
	}
	
	/// <summary>
	/// Timer callback that connects to the plugin and launches the client when needed.
	/// </summary>
	/// <param name="state">Should be set to null.</param>
	private void StartSametimeAppThread(object state)
	{
		Logger.Write(StringTable.Get(-1650370604));

		try
		{
			if(_client == null)
			{
				// A new TcpClient is built whenever the previous one was closed and nulled.
				_client = new TcpClient();    		
			}
			// Host comes from the string table and port from settings; this call blocks the timer
			// thread until it connects or fails.
			_client.Connect(StringTable.Get(-1650370635), Settings.Default.TcpPort);
			// Stopping the timer keeps later ticks from opening a second connection while this one
			// is live.
			_startSametimeAppTimer.Change(Timeout.Infinite, 15000);
			// Clearing the flag means a refused connect after this link ends may launch the client
			// again.
			_closedByPlugin = false;
			_connectionStatusAction(StringTable.Get(-1650370338));
		}
		catch(SocketException se)
		{				
			// Only a refused connection, where nothing listens on the port, can lead to a launch;
			// other socket errors are just logged and the timer keeps retrying.
			if(se.SocketErrorCode == SocketError.ConnectionRefused)
			{
				// Despite the variable names, both values come from a running process whose window
				// title matches, not from an installation check.
				bool sametimeClassicInstalled = IsSametimeApplicationRunning();
				bool sametimeEmbeddedInstalled = IsIbmNotesApplicationRunning();
				Logger.Write(string.Format(StringTable.Get(-1650370707), se.Message));
				Logger.Write(string.Format(StringTable.Get(-1650370761), _closedByPlugin));
				Logger.Write(string.Format(StringTable.Get(-1650370802), sametimeClassicInstalled));
				Logger.Write(string.Format(StringTable.Get(-1650370879), sametimeEmbeddedInstalled));
				
				string fileName = string.Empty;
				
				// Launch happens at most once per disconnect cycle, because the flag is set to
				// true before a launch.
				if(!_closedByPlugin)
				{					
					Logger.Write(string.Format(StringTable.Get(-1650370926), sametimeClassicInstalled, sametimeEmbeddedInstalled));

					// Launch Sametime with the plugin jar
					if(sametimeClassicInstalled)
					{
						// The classic client wins when both checks are true; the flag is set
						// before the launch because StartSametimeAppProcess blocks until the
						// launched process exits.
						fileName = GetSametimeClassicsClientInstallLocation();
						_closedByPlugin = true;
						StartSametimeAppProcess(fileName);
					}
					else if(sametimeEmbeddedInstalled)
					{
						// The path is null when the registry subkey cannot be opened;
						// LaunchProcess then fails and only logs.
						fileName = GetSametimeEmbeddedClientInstallLocation();
						_closedByPlugin = true;
						StartSametimeAppProcess(fileName);
					}
					else
					{
						Logger.Write(StringTable.Get(-1650371009));
					}
				}
			}	
			else
			{
				Logger.Write(StringTable.Get(-1650370651) + se.SocketErrorCode + StringTable.Get(-1650370677) + se.Message);
			}
			// Returning leaves the timer running, so another attempt follows 15 s later.
			return;
		}
		catch(Exception e)
		{
			// Other errors are reported and logged, and the method returns without starting the
			// receive thread.
			_connectionStatusAction(StringTable.Get(-1650370338));
			Logger.Write(StringTable.Get(-1650372128) + e.Message);
			return;
		}
					
		// Check that the client is connected.
		if(_client.Connected)
		{
			// Start reading and delegate.
			try
			{
				// The background flag stops the thread from keeping the process alive, and _ns is
				// assigned before Start because Receive does nothing when the stream is null.
				_receiveThread = new Thread(new ThreadStart(Receive));
				_receiveThread.IsBackground = true;
				_ns = _client.GetStream();
				_receiveThread.Start();
			}
			catch(ObjectDisposedException ode)
			{
				_connectionStatusAction(StringTable.Get(-1650371116));
				Logger.Write(StringTable.Get(-1650372149) + ode.Message);
			}
			catch (InvalidOperationException ioe)
			{
				_connectionStatusAction(StringTable.Get(-1650371116));
				Logger.Write(StringTable.Get(-1650372210) + ioe.Message);
			}
			catch(Exception ex)
			{
				_connectionStatusAction(StringTable.Get(-1650371116));
				Logger.Write(StringTable.Get(-1650372285) + ex.Message);
			}
		}
	}

	/// <summary>
	/// Deletes the plugin data directory.
	/// </summary>
	private void DeleteCommonAppDataDir()
	{
		// Waits one second first and returns early when the folder does not exist; only
		// FileNotFoundException is caught, so other IO or access errors reach the caller.
		try
		{
			Thread.Sleep(1000);
			if(!Directory.Exists(_commonAppDataDir))
			{
				return;
			}
			Directory.Delete(_commonAppDataDir, true);
		}
		catch(FileNotFoundException e)
		{
			Logger.Write(StringTable.Get(-1650372336) + e.Message);
		}
	}

	/// <summary>
	/// Close the current socket to the plugin.
	/// </summary>
	private void CloseConnection()
	{
		try
		{
			// Passing null undoes the SetSoftphone(this) made when the connected message arrived.
			CallController.GetInstance().SetSoftphone(null);
			_sametimeWindowHandle = IntPtr.Zero;

			if(_ns != null)
			{
				_ns.Close();
				_ns = null;
			}

			if(_client != null)
			{
				_client.Close();
				_client = null;					
			}
		}
		catch
		{
		}
		Logger.Write(StringTable.Get(-1650372341));
		// Restarting with a 15 s due time spaces out the reconnect; since the last successful
		// connect cleared _closedByPlugin, a refused connect from here on may launch the client
		// again.
		_startSametimeAppTimer.Change(15000, 15000);
		_connectionStatusAction(StringTable.Get(-1650370338));
	}

	/// <summary>
	/// Checks to see if Sametime is running.
	/// </summary>
	/// <returns>Returns true if the Sametime window was found.</returns>
	private bool IsSametimeApplicationRunning()
	{
		bool success = false;

		// Only the first process returned is checked, and its main window title must contain both
		// fragments; a process with no visible main window has an empty title, so the check is
		// false.
		Process[] proc = Process.GetProcessesByName(Settings.Default.SametimeProcessName);
		if((proc.Length > 0) && 
			(proc[0].MainWindowTitle.Contains(StringTable.Get(-1650372386))) &&
			(proc[0].MainWindowTitle.Contains(StringTable.Get(-1650372416))))
		{
			Logger.Write(StringTable.Get(-1650372425));
			success = true;
		}
			
		Logger.Write(StringTable.Get(-1650372452) + success.ToString());

		return success;
	}

    /// <summary>
    /// Checks to see if IBM Notes is running.
    /// Returns true if the IBM Notes window was found.
    /// </summary>
    private bool IsIbmNotesApplicationRunning()
    {
        bool success = false;

        // Same test with a different process name and second title fragment, sharing the first;
        // unlike the other check, it logs only on success.
        Process[] proc = Process.GetProcessesByName(Settings.Default.IbmNotesProcessName);
        if ((proc.Length > 0) &&
            (proc[0].MainWindowTitle.Contains(StringTable.Get(-1650372386))) &&
            (proc[0].MainWindowTitle.Contains(StringTable.Get(-1650372512))))
        {
            Logger.Write(StringTable.Get(-1650372524));
            success = true;
        }

        return success;
    }

    /// <summary>
    /// Writes the plugin manifest and starts Sametime with it.
    /// </summary>
    /// <param name="installLocation">This is the location of the IBM Lotus Sametime client.</param>
    private void StartSametimeAppProcess(string installLocation)
	{
		// Creates the per-user folder chain as a side effect and records it in _commonAppDataDir
		// on first use.
		string jarFileUri = GetRequiredSametimeFileDataDir(Settings.Default.ManifestFileName);
		Logger.Write(StringTable.Get(-1650372548) + jarFileUri);

		try
		{
			// The assembly folder goes into the manifest with forward slashes, e.g. C:\Apps\Tool
			// becomes C:/Apps/Tool; if no folder is found, null is passed and String.Format
			// renders it as empty.
			string workingFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string workingFolderConverted = null;

			if (!string.IsNullOrEmpty(workingFolder)) 
			{
				workingFolderConverted = workingFolder.Replace('\\', '/');
			}

			Logger.Write(StringTable.Get(-1650372590) + workingFolderConverted);

			// StreamWriter creates or overwrites the manifest file; the finally block disposes it
			// even when formatting or writing throws.
			StreamWriter sw = new StreamWriter(jarFileUri);
			try
			{
				string manifestText = String.Format(ManifestTemplates.GetManifestText(), workingFolderConverted);
				Logger.Write(StringTable.Get(-1650371616) + manifestText);
				sw.WriteLine(manifestText);
				sw.Close();
			}
			finally
			{
				sw.Dispose();
			}
														
			// Built from string-table pieces around the manifest path, with a double quote
			// appended directly after the path.
			StringBuilder jarParameter = new StringBuilder();
			jarParameter.Append(StringTable.Get(-1650371663));
			jarParameter.Append(StringTable.Get(-1650371759));
			jarParameter.Append(jarFileUri);
			jarParameter.Append('"');
			jarParameter.Append(StringTable.Get(-1650371750));
			Logger.Write(StringTable.Get(-1650371829) + jarParameter.ToString());

			// Launch Sametime with the plugin jar file
			LaunchProcess(installLocation, jarParameter.ToString());
		}
		catch(Exception e)
		{
			// Failures while writing the manifest are only logged; launch errors are already
			// caught inside LaunchProcess.
			Logger.Write(StringTable.Get(-1650371862) + e.Message);
		}
	}

	/// <summary>
	/// Start a process with the process filename and the commandline arguments.
	/// </summary>
	/// <param name="fileName">Process file name.</param>
	///<param name="args">Commandline arguments.</param>
	public void LaunchProcess(string fileName, string args)
	{			
		// The log line is written only after Start succeeds; WaitForExit then blocks the caller
		// until the process ends, and any exception, such as a null or missing file name, is
		// logged and swallowed.
		try
		{					
			Process proc = new Process();
			proc.StartInfo.FileName = fileName;
			proc.StartInfo.Arguments = args;
			proc.Start();
			Logger.Write(StringTable.Get(-1650371935) + fileName + StringTable.Get(-1650371951) + args);
			proc.WaitForExit();
		}
		catch(Exception e)
		{
			Logger.Write(StringTable.Get(-1650371983) + e.Message);
		}
	}

	/// <summary>
	/// Check the registry for Sametime Classics Client setup path.
	/// </summary>
	private string GetSametimeClassicsClientInstallLocation()
	{
		string result = null;
		// Returns null when the subkey under HKEY_LOCAL_MACHINE cannot be opened; an opened key is
		// closed after the value is read.
		RegistryKey key = Registry.LocalMachine.OpenSubKey(StringTable.Get(-1650372026));
		if(key != null)
		{
			result = (string) key.GetValue(StringTable.Get(-1650372054), false);
			key.Close();
		}
		return result;
	}

	/// <summary>
	/// Check the registry for Sametime Embedded Client setup path.
	/// </summary>
	private string GetSametimeEmbeddedClientInstallLocation()
	{
		string result = null;
		// Same lookup as the classic one, under a different subkey but with the same value name.
		RegistryKey key = Registry.LocalMachine.OpenSubKey(StringTable.Get(-1650372071));
		if(key != null)
		{
			result = (string) key.GetValue(StringTable.Get(-1650372054), false);
			key.Close();
		}
		return result;
	}

	/// <summary>
	/// Builds up the file path in the Roaming appdata of the user.
	/// </summary>
	/// <param name="fileName">File name.</param>
	/// <returns>Returns the full path of the file.</returns>
	private string GetRequiredSametimeFileDataDir(string fileName)
	{
		// Builds three nested folders under the roaming ApplicationData folder, creating each
		// missing level, then joins a string-table separator and the file name onto the deepest
		// one instead of using Path.Combine.
		string outputDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringTable.Get(-1650373150));
		
		if(!Directory.Exists(outputDir))
		{
			Directory.CreateDirectory(outputDir);
		}
		outputDir = Path.Combine(outputDir, StringTable.Get(-1650373162));
		if(!Directory.Exists(outputDir))
		{
			Directory.CreateDirectory(outputDir);				
		}
		outputDir = Path.Combine(outputDir, StringTable.Get(-1650373157));
		if(!Directory.Exists(outputDir))
		{
			Directory.CreateDirectory(outputDir);
		}
		// Only the first computed folder is kept, so DeleteCommonAppDataDir always targets the
		// folder from the first call.
		if(string.IsNullOrEmpty(_commonAppDataDir))
		{
			_commonAppDataDir = outputDir;
		}
		return outputDir + StringTable.Get(-1650373187) + fileName;			
	}

	/// <summary>
	/// Each notification wraps its value in a string-table prefix and a shared suffix; nothing goes
	/// out while disconnected, because SendData drops data when _ns is null.
	/// </summary>
	public void NotifyMessage(string value)
	{
		SendData(StringTable.Get(-1650373211) + value + StringTable.Get(-1650373218));
	}

	public void NotifyWarning(string value)
	{
		SendData(StringTable.Get(-1650373248) + value + StringTable.Get(-1650373218));
	}

	public void NotifyError(string value)
	{
		SendData(StringTable.Get(-1650373255) + value + StringTable.Get(-1650373218));
	}

	public void NotifyStateChanged(bool value)
	{
		// The flag selects one of two fixed messages, and no value is sent.
		if(value)
		{
			SendData(StringTable.Get(-1650373289));
			return;
		}
		SendData(StringTable.Get(-1650373302));
	}

	public void NotifyDeviceName(string value)
	{
		SendData(StringTable.Get(-1650373329) + value + StringTable.Get(-1650373218));
	}

	public void NotifyStatusText(string value)
	{
		SendData(StringTable.Get(-1650373370) + value + StringTable.Get(-1650373218));
	}

	public void SendRawEvent(string value)
	{
		// Uses the same prefix as NotifyPresenceText, so the plugin receives both with identical
		// framing.
		SendData(StringTable.Get(-1650373377) + value + StringTable.Get(-1650373218));
	}

	public void NotifyPresenceText(string value)
	{
		SendData(StringTable.Get(-1650373377) + value + StringTable.Get(-1650373218));
	}

	/// <summary>
	/// Brings the Sametime window to the front.
	/// </summary>
	public void NotifyRefresh()
	{
		Logger.Write(StringTable.Get(-1650373420));
		// The search runs only when no handle is cached; a zero result is not cached, so the next
		// call searches again.
		if(_sametimeWindowHandle == IntPtr.Zero)
		{
			_sametimeWindowHandle = FindSametimeWindow();
		}
		if(_sametimeWindowHandle != IntPtr.Zero)
		{
			// Two show calls with different commands come before SetForegroundWindow, which brings
			// the window to the front.
			NativeWindowMethods.ShowWindowAsync(_sametimeWindowHandle, 5);
			NativeWindowMethods.ShowWindowAsync(_sametimeWindowHandle, 9);
			NativeWindowMethods.SetForegroundWindow(_sametimeWindowHandle);
			return;
		}
		Logger.Write(StringTable.Get(-1650373430));
	}

	/// <summary>
	/// Searches the top level windows for the Sametime window.
	/// </summary>
	private IntPtr FindSametimeWindow()
	{
		// Walks the top-level windows with FindWindowEx, passing the previous handle to get the
		// next one, and reads up to title.Length characters of each title. With a title of "Chat",
		// the buffer size is 5, so a window titled "Chat - Main" reads as "Chat" and matches.
		// Returns IntPtr.Zero when no window matches.
		IntPtr handle = IntPtr.Zero;
		string title = Settings.Default.SametimeWindowTitleMatch;
		StringBuilder windowText = new StringBuilder(title.Length + 1);
		do
		{
			handle = NativeWindowMethods.FindWindowEx(IntPtr.Zero, handle, null, null);
			NativeWindowMethods.GetWindowText(handle, windowText, title.Length + 1);
			if(windowText.Length > 0 && windowText.ToString().StartsWith(title))
			{
				break;
			}
		} while(!handle.Equals(IntPtr.Zero));
		return handle;
	}

	/// <summary>
	/// Sends the data to the plugin in the form of a chunk of UTF-8 encoded bytes.
	/// </summary>
	private void SendData(string data)
	{	
		// Returns silently on a missing or non-writable stream and on null or empty data; write
		// errors are logged and not rethrown.
		if(_ns == null || String.IsNullOrEmpty(data) || _ns.CanWrite == false)
		{
			return;
		}
		try
		{
			// No delimiter is added here; every caller supplies its own suffix.
			byte [] bytes = UTF8Encoding.UTF8.GetBytes(data); 
			_ns.Write(bytes, 0, bytes.Length);
			_ns.Flush();
		}
		catch (Exception e)
		{
			Logger.Write(StringTable.Get(-1650372788) + e.Message);
		}
	}
	/// <summary>
	/// Receives incoming communication from the plugin.
	/// </summary>
	private void Receive()
	{
		int readBytes;
		// Each read of up to 2048 bytes is decoded and split on its own, and no bytes carry over
		// to the next read.
		byte[] buffer = new byte[2048];

		Logger.Write(StringTable.Get(-1650372843));
		
		try
		{
			if(_ns != null)
			{		
				if(_ns.CanRead)
				{
					// Read returns 0 when the plugin closes its end, which ends the loop; an
					// exception from a closed or reset socket goes to the catch instead.
					while((readBytes = _ns.Read(buffer, 0, buffer.Length)) != 0)
					{
						string readString = UTF8Encoding.UTF8.GetString( buffer, 0, readBytes );
		
						// Empty pieces between consecutive delimiters are dropped; the rest are
						// handled in order on this thread.
						string [] parts = readString.Split(new string[] { StringTable.Get(-1650372878) },
							StringSplitOptions.RemoveEmptyEntries);
						foreach(string part in parts)
						{
							if(part.Length > 0)
							{
								GotSametimeData(part);
							}
						}																																							
					}
					
					if(readBytes == 0)
					{
						// Plugin closed itself down.
						Logger.Write(StringTable.Get(-1650372869));							
					}
				}		
			}	
		}
		catch(Exception e)
		{
			Logger.Write(StringTable.Get(-1650372934) + e.Message);
		}

		Logger.Write(StringTable.Get(-1650372977));
		// Every exit path, normal or exceptional, ends here, so the socket is released and the
		// retry timer restarts.
		CloseConnection();	
	}
    /// <summary>
    /// Determines what data was received from the plugin and passes it
    /// on to the call controller.
    /// </summary>
    private void GotSametimeData(string data)
	{
		string imId = string.Empty;
		string currentState = string.Empty;
		string extra = string.Empty;			

		Logger.Write(StringTable.Get(-1650373527) + data);

		try
		{
			// For example, "CMD 42 a b" yields command "CMD", id "42" and an extra field joining
			// "a" and "b"; missing parts stay empty.
			SplitSametimeData(data, ref currentState, ref imId, ref extra);

			// Any message carrying an id removes that id from the decline list, so the decline
			// timer will not decline that call.
			if(imId != string.Empty)
			{
				try
				{
					lock(_declineCallRequests)
					{
						if(_declineCallRequests.Contains(imId))
						{
							_declineCallRequests.Remove(imId);							
						}
					}
				}
				catch
				{
				}
			}
			// Connected message: remembers extra as the number that later messages are compared
			// with, and registers this object as the softphone.
			if(currentState == StringTable.Get(-1650373569))
			{
				_connectionStatusAction(StringTable.Get(-1650369868));
				callerNumber = extra;
				CallController.GetInstance().SetSoftphone(this);
			}
			else if(currentState == StringTable.Get(-1650373592))
			{
				// Disconnected message: unregisters the softphone but leaves the socket open.
				_connectionStatusAction(StringTable.Get(-1650370338));
				CallController.GetInstance().SetSoftphone(null);
			}
			else if(currentState == StringTable.Get(-1650373606))
			{
				// The id is queued and the timer re-armed before the controller is told. Re-arming
				// restarts the countdown for every pending id, so a call with no follow-up message
				// within DeclineCallTimeoutMs is declined by DeclineCallTimeOutThread.
				if(imId != string.Empty)
				{
					try
					{
						lock(_declineCallRequests)
						{
							_declineCallRequests.Add(imId);
						}
						_declineCallTimeoutTimer.Change(Settings.Default.DeclineCallTimeoutMs, Settings.Default.DeclineCallTimeoutMs);
					}
					catch
					{
					}
					// ProcessedCallerId turns extra into the caller id passed on; it returns empty
					// on any error.
					CallController.GetInstance().IncomingCallAction(imId, ProcessedCallerId(extra));
				}
			}
			else if(currentState == StringTable.Get(-1650372622))
			{
				if(imId != string.Empty)
				{
					CallController.GetInstance().RingingAction(imId);
				}
			}
			else if(currentState == StringTable.Get(-1650372630))
			{
				// Connect and disconnect are ignored unless extra equals callerNumber, which stays
				// empty until a connected message sets it.
				if(imId != string.Empty && extra == callerNumber)
				{
					CallController.GetInstance().ConnectAction(imId, extra);
				}
			}
			else if(currentState == StringTable.Get(-1650372669))
			{
				if(imId != string.Empty && extra == callerNumber)
				{
					CallController.GetInstance().DisconnectAction(imId, extra);
				}
			}
			else if(currentState == StringTable.Get(-1650372673))
			{
				// Decline is forwarded for any non-empty id, whatever extra holds.
				if(imId != string.Empty)
				{
					CallController.GetInstance().DeclineAction(imId, extra);
				}
			}
			else if(currentState == StringTable.Get(-1650372694))
			{
				// The two answered messages may carry an empty id and pass true or false
				// respectively.
				if(extra == callerNumber)
				{
					CallController.GetInstance().AnsweredIncomingCallAction(imId, true);
				}
			}
			else if(currentState == StringTable.Get(-1650372730))
			{
				if(extra == callerNumber)
				{
					CallController.GetInstance().AnsweredIncomingCallAction(imId, false);
				}
			}
		}
		catch(Exception e)
		{
			Logger.Write(StringTable.Get(-1650372740) + e.Message);
		}
	}

	private string ProcessedCallerId(string imId)
	{
		try
		{
			// Only the lower-cased copy is searched; substrings are cut from the original, so
			// their case is kept. The markers are tried in order and the first match decides the
			// result.
			string lowerImId = imId.ToLower();
			int index = lowerImId.IndexOf(StringTable.Get(-1650373487));
			if (index != -1)
			{
				// Text starts four characters past the match and runs to the next comma. For a
				// match at index 2 with the comma at index 9, the result is Substring(6, 3); with
				// no later comma, the rest of the string is returned.
				int startIndex = index + 4;
				int commaIndex = imId.IndexOf(',', startIndex);

				if (commaIndex != -1 && commaIndex > startIndex)
				{
					return imId.Substring(startIndex, commaIndex - startIndex);
				}
                    
				return imId.Substring(startIndex); 
			}

			int index2 = lowerImId.IndexOf(StringTable.Get(-1650373500));
			if (index2 != -1)
			{
				// Removes four characters starting at the match and keeps everything else.
				return imId.Remove(index2, 4);
			}

			int index3 = lowerImId.IndexOf(StringTable.Get(-1650373489));
			if (index3 != -1)
			{
				int startIndex = index3 + 3;
				int commaIndex = imId.IndexOf(',', startIndex);
				if (commaIndex != -1 && commaIndex > startIndex)
				{
					return imId.Substring(startIndex, commaIndex - startIndex);
				}
                    
				return imId.Substring(startIndex); 
			}

			int index4 = lowerImId.IndexOf(StringTable.Get(-1650373519));
			if (index4 != -1)
			{
				int startIndex = index4 + 1;
				int commaIndex = imId.IndexOf(',', startIndex);
				if (commaIndex != -1 && commaIndex > startIndex)
				{
					return imId.Substring(startIndex, commaIndex - startIndex);
				}
                    
				return imId.Substring(startIndex); 
			}

			// Input starting with this string yields empty; input matching no rule is returned
			// unchanged, and a null input ends in the catch and gives empty.
			if (imId.StartsWith(StringTable.Get(-1650373511)))
			{
				return string.Empty;
			}

			return imId;
		}
		catch
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// Splits data into parts.
	/// </summary>
	/// <param name="data">String data to be split.</param>
	/// <param name="command">String.</param>
	/// <param name="id">String.</param>
	/// <param name="extra">String.</param>
	private void SplitSametimeData( string data, ref string command, ref string id, ref string extra )
	{
		// Splits on spaces and drops empty entries, so runs of spaces act as one; parts that are
		// missing leave the ref arguments as the caller set them. For "A B C D E", command is A,
		// id is B, and extra joins C, D and E with the string-table separator.
		string [] parts = data.Split(new char [] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if(parts.Length > 0)
		{
			command = parts[0];
			if(parts.Length > 1)
			{
				id = parts[1];
				if(parts.Length > 2)
				{
					extra = parts[2];
					if(parts.Length > 3)
					{
						for(int i = 3; i < parts.Length; ++i)
						{
							extra += StringTable.Get(-1650373535) + parts[i];
						}
					}
				}
			}
		}		
	}

    #region DeclineCallTimeOutThread

	private void DeclineCallTimeOutThread(object state)
	{
		// Stopping the timer first makes each arming fire only once, until the next incoming call
		// re-arms it.
		_declineCallTimeoutTimer.Change(Timeout.Infinite, Settings.Default.DeclineCallTimeoutMs);
		// This list is also changed by the receive thread, so it is copied and cleared under a lock.
		List<string> pendingDeclines;
		lock(_declineCallRequests)
		{
			pendingDeclines = new List<string>(_declineCallRequests);
			_declineCallRequests.Clear();
		}
		foreach(string declineId in pendingDeclines)
		{
			Logger.Write(StringTable.Get(-1650373033) + declineId);
			// Each id still listed is declined with an empty extra; ids that a follow-up message
			// removed are not declined.
			CallController.GetInstance().DeclineAction(declineId, string.Empty);
		}
	}

    #endregion

    #region IsSupportedClient

	public static bool IsSupportedClient()
	{
		// Checks the same two registry subkeys as the install-location lookups, classic first; any
		// exception, such as denied registry access, counts as unsupported.
		try
		{
			RegistryKey key = Registry.LocalMachine.OpenSubKey(StringTable.Get(-1650372026));
			if(key != null)
			{
				Logger.Write(StringTable.Get(-1650373063));
				return true;
			}
			RegistryKey keyV2 = Registry.LocalMachine.OpenSubKey(StringTable.Get(-1650372071));
			if(keyV2 != null)
			{
				Logger.Write(StringTable.Get(-1650373119));
				return true;
			}
		}
		catch(Exception)
		{ }
		Logger.Write(StringTable.Get(-1650374170));
		return false;
	}

    #endregion
}
