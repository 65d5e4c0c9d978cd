/*
 * Sends usage events and page views as payload strings posted through HTTPCommunicator to an
 * analytics collect endpoint. Start builds a fixed parameter prefix once (protocol version,
 * tracking id, client and user ids, campaign fields, language and user agent), and every later
 * payload begins with it plus the current scene. The public Track_ methods map program actions to
 * category, action and label strings that all pass through TrackEvent. StartEventTimer and
 * TrackEvent share a dictionary, so a later event with the same key reports the seconds elapsed.
 * The first payload opens the session, OnApplicationQuit closes it, and posting stops once five
 * failed posts are reported with no success between them.
 */
using CloudCommunication;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UATracker : Singleton<UATracker>
{
	private bool _projectStarted = false;
	private bool _sessionStarted = false;
	/// <summary>
	/// Counts failed posts since the last success; SendPayload sends nothing once it reaches 5.
	/// </summary>
	private int _errorCount = 0;

	private string _UniversalAnalyticsId = string.Empty;
	private string _Url = "https://ssl.google-analytics.com/collect";

	/// <summary>
	/// Maps the concatenation of category, action and label to a Time.realtimeSinceStartup start
	/// value.
	/// </summary>
	private Dictionary<string, float> _startedEvents = new Dictionary<string, float>();

	/// <summary>
	/// Filled once by GenerateGeneralPayload; Start runs its setup only while this is empty.
	/// </summary>
	private string _generalPayload = string.Empty;

	public void Track_Start()
	{
		string platform = "UNKNOWN_PLATFORM";

		switch (Application.platform)
		{
			case RuntimePlatform.Android:
				platform = "ANDROID";
				break;
			case RuntimePlatform.IPhonePlayer:
				platform = "IOS";
				break;
			case RuntimePlatform.WindowsEditor:
				platform = "EDITOR_WIN";
				break;
			case RuntimePlatform.WindowsPlayer:
				platform = "WINDOWS";
				break;
			case RuntimePlatform.OSXEditor:
				platform = "EDITOR_OSX";
				break;
			case RuntimePlatform.OSXPlayer:
				platform = "OSX";
				break;
			case RuntimePlatform.WebGLPlayer:
				platform = "WEBVR";
				break;
			default:
				platform = "UNKNOWN_PLATFORM";
				break;
		}

		// On a Windows player, for example, this sends category PROGRAM, the product short name as
		// action and WINDOWS as label.
		TrackEvent("PROGRAM", BuildProductInfo.ShortName, platform);
	}

	public void Track_Project_Start()
	{
		_projectStarted = true;
		TrackEvent("PROJECT", "START");
		// Pairs with Track_Project_End, which sends the same category and action with no label or
		// value and so consumes this timer.
		StartEventTimer("PROJECT", "DURATION");
	}

	public void Track_Project_End()
	{
		if (_projectStarted)
		{
			// With no label or value, TrackEvent finds the timer and sends label IN_SECONDS with
			// the elapsed seconds.
			TrackEvent("PROJECT", "DURATION");
		}
		_projectStarted = false;
	}

	public void Track_Project_AddRoom(VRMediaFile backgroundFile)
	{
		string type = MediaTypeToString(backgroundFile.MediaType);

		// Stereo layouts add a suffix, so a side-by-side video becomes VIDEO_SBS; other camera
		// modes keep the bare type.
		switch (backgroundFile.MediaCameraMode)
		{
		case MediaCameraMode.SideBySide:
			type += "_SBS";
			break;
		case MediaCameraMode.TopBottom:
			type += "_TB";
			break;
		}

		TrackEvent("PROJECT", "ADD_ROOM", type);
	}

	public void Track_Project_AddEnrichment(MediaType type)
	{
		string typeString = MediaTypeToString(type);
		TrackEvent("PROJECT", "ADD_ENRICHMENT", typeString);
	}

	public void Track_Project_ConnectRooms()
	{
		TrackEvent("PROJECT", "ROOM", "CONNECT");
	}

	public void Track_Project_ReorderRooms()
	{
		TrackEvent("PROJECT", "ROOM", "REORDER");
	}

	public void Track_Project_EnterRoom()
	{
		TrackEvent("PROJECT", "ROOM", "ENTER");
	}

	public void Track_Project_RemoveRoom()
	{
		TrackEvent("PROJECT", "ROOM", "REMOVE");
	}

	public void Track_Project_ExportWebVR()
	{
		TrackEvent("PROJECT", "EXPORT", "WEBVR");
	}

	public void Track_Project_ExportMobile()
	{
		TrackEvent("PROJECT", "EXPORT", "MOBILE");
	}

    public void Track_Project_Transfer()
    {
        TrackEvent("PROJECT", "EXPORT", "TRANSFER_MOBILE");
    }

	public void Track_Project_GenerateByWizardStyle(string style)
	{
		TrackEvent("PROJECT", "GENERATE_BY_STYLE", style);
	}

	public void Track_Project_UseFeature(string feature)
	{
		// Upper-casing makes differently cased feature names report as one label.
		TrackEvent("PROJECT", "FEATURE_USE", feature.ToUpperInvariant());
	}

	public void Track_ControlMode(string mode)
	{
		TrackEvent("PROGRAM", "CONTROLMODE", mode);
	}

	public void Track_PhotostoryWizard(bool direct = false)
	{
		if (direct)
		{
			TrackEvent("PROGRAM", "PHOTOSTORYWIZARD", "DIRECT");
		}
		else
		{
			TrackEvent("PROGRAM", "PHOTOSTORYWIZARD", "BY_PHOTOSTORY");
		}		
	}

	public void Track_Play_File(VRMediaFile file)
	{
		if (file.Type == VRMediaFile.VRMediaFileType.VRX)
		{
			// VRX files are reported by file name instead of by media type.
			TrackEvent("PLAY", "VRX", file.Filename);
		}
		else
		{
			string type = MediaTypeToString(file.MediaType);

			switch (file.MediaCameraMode)
			{
			case MediaCameraMode.SideBySide:
				type += "_SBS";
				break;
			case MediaCameraMode.TopBottom:
				type += "_TB";
				break;
			}

			TrackEvent("PLAY", "MEDIA", type);
		}
	}

	public void Track_Play_Url(string url)
	{
		TrackEvent("PLAY", "URL", url);
	}

	public void Track_AutoUpdate_Install(string version)
	{
		TrackEvent("PROGRAM", "INSTALL_UPDATE", version);
	}

	#region Track-Helper

	private string MediaTypeToString(MediaType type)
	{
		switch (type)
		{
			case MediaType.Audio:
				return "AUDIO";
			case MediaType.EnrichmentContainer:
				return "CONTAINER";
			case MediaType.OrientationMarker:
				return "ORIENTATION";
			case MediaType.Picture:
				return "PICTURE";
			case MediaType.Room:
				return "ROOM";
			case MediaType.RoomConnector:
				return "CONNECTOR";
			case MediaType.Text:
				return "TEXT";
			case MediaType.Video:
				return "VIDEO";
		}

		// Any media type not listed in the switch maps to UNKNOWN.
		return "UNKNOWN";
	}

	private void SendPayload(string payload)
	{
		if (_errorCount < 5)
		{
			// Each post uses a new URL from GetCurrentUrl.
			Singleton<HTTPCommunicator>.Instance.StartPost(Encoding.Default.GetBytes(payload), GetCurrentUrl(), "tracking");
		}
	}

	/// <summary>
	/// makes a copy 
	/// </summary>
	private string GetBasePayload()
	{
		//copies the general payload
		string payload = _generalPayload;
		// Every payload carries the escaped name of the active scene as cd.
		payload += "cd=" + Uri.EscapeDataString(SceneManager.GetActiveScene().name) + "&";

		// The first payload after Start or after EndSession opens the session with sc=start,
		// whatever kind of hit it is.
		if (!_sessionStarted)
		{
			payload += "sc=start&";
			_sessionStarted = true;
		}

		return payload;
	}

	private void EndSession()
	{
		if (_sessionStarted)
		{
			// Sends a pageview marked sc=end, then resets the flag so the next payload opens a new
			// session.
			string payload = _generalPayload;
			payload += "cd=" + Uri.EscapeDataString(SceneManager.GetActiveScene().name) + "&";

			payload += "sc=end&";
			payload += "t=pageview&";
			payload += "dl=" + Uri.EscapeDataString(BuildProductInfo.ShortName + "/" + SceneManager.GetActiveScene().name);

			SendPayload(payload);

			_sessionStarted = false;
		}
	}

	private string GetCurrentUrl()
	{
		// Appends the current DateTime ticks, a value that changes over time, so successive
		// requests get different URLs.
		return _Url + "?z=" + DateTime.Now.Ticks.ToString();
	}

	private void TriggerPageview()
	{
		string payload = GetBasePayload();

		payload += "t=pageview&";
		// The location is the short name, a slash and the scene name, escaped together; a scene
		// named Menu gives ShortName/Menu.
		payload += "dl=" + Uri.EscapeDataString(BuildProductInfo.ShortName + "/" + SceneManager.GetActiveScene().name);

		SendPayload(payload);
	}

	private void StartEventTimer(string category, string action, string label = "")
	{
		// Starting an existing key again overwrites its start time.
		string id = category + action + label;

		if (_startedEvents.ContainsKey(id))
		{
			_startedEvents[id] = Time.realtimeSinceStartup;
		}
		else
		{
			_startedEvents.Add(id, Time.realtimeSinceStartup);
		}
	}

	/// <summary>
	/// Nothing is sent when category or action is empty.
	/// </summary>
	private void TrackEvent(string category, string action, string label = "", string value = "")
	{
		if (!string.IsNullOrEmpty(category) && !string.IsNullOrEmpty(action))
		{
			string payload = GetBasePayload();

			payload += "t=" + "event"+"&";
			payload += "ec=" + Uri.EscapeDataString(category);
			payload += "&ea=" + Uri.EscapeDataString(action);
			
			if (!string.IsNullOrEmpty(label))
			{
				payload += "&el=" + Uri.EscapeDataString(label);
			}

			//if there is an value than only use the value
			if (!string.IsNullOrEmpty(value))
			{
				// An explicit value wins, and a matching timer is then left in the dictionary.
				payload += "&ev=" + Uri.EscapeDataString(value);
			}
			//if there is no value, but timer event with same name
			else
			{
				string id = category + action + label;

				if (_startedEvents.ContainsKey(id))
				{
					// Rounded to whole seconds, so 12.6 s elapsed sends 13; a negative result
					// sends no value, but the timer is still removed.
					int duration = Mathf.RoundToInt(Time.realtimeSinceStartup - _startedEvents[id]);

					if (duration >= 0)
					{
						if (!string.IsNullOrEmpty(label))
						{
							payload += "&ev=" + Uri.EscapeDataString(duration.ToString()); //still label stored and event-value is the time duration
						}
						else
						{
							payload += "&el=" + Uri.EscapeDataString("IN_SECONDS"); //if there was no label, value is interpreted as time and the duration will be labeled as "seconds" for aggregation purposes
							payload += "&ev=" + Uri.EscapeDataString(duration.ToString());
						}
					}

					_startedEvents.Remove(id);
				}
			}

			SendPayload(payload);
		}
	}

	private void TrackEventOnce(string category, string action, string label, string value)
	{
		// Remembers a sent event under a tracking setting whose key comes from
		// Cloud.CreateMd5String of category, action and label, so the value is not part of the key
		// and the event goes out once per settings store.
		string md5 = CloudCommunication.Cloud.CreateMd5String(category + action + label);

		if (string.IsNullOrEmpty(Singleton<SettingsManager>.Instance.GetSetting("tracking", md5)))
		{
			TrackEvent(category, action, label, value);
			Singleton<SettingsManager>.Instance.SetSetting("tracking", md5, "done");
		}
	}

	/// <summary>
	/// A reported failure increments _errorCount and any success resets it to zero, so only
	/// consecutive failures reach the cutoff in SendPayload.
	/// </summary>
	private void PostDone(object sender, EventArgs e)
	{
		HTTPCommunicator http = (HTTPCommunicator)sender;
		HTTPCommunicator.HttpComPostDoneEvent httpEvt = (HTTPCommunicator.HttpComPostDoneEvent)e;

		if (http != null && httpEvt != null)
		{
			if (httpEvt.isError)
			{
				++_errorCount;
			}
			else
			{
			    string resp = System.Text.Encoding.UTF8.GetString(httpEvt.response);
				_errorCount = 0;
			}
		}
	}

	/// <summary>
	/// User might want to delete the Tracking to make sure that nobody else can identify him.
	/// </summary>
	private string GetUserId()
	{
		// Reuses the stored id. Otherwise it stores the device identifier, or a new GUID when the
		// device reports n/a, so later runs send the same uid.
		string id = Singleton<SettingsManager>.Instance.GetSetting("tracking", "devid");

		if (string.IsNullOrEmpty(id))
		{
			string devid = SystemInfo.deviceUniqueIdentifier;

			if (devid.Equals("n/a"))
			{
				devid = Guid.NewGuid().ToString();
			}

			Singleton<SettingsManager>.Instance.SetSetting("tracking", "devid", devid);
			id = devid;
		}

		return id;
	}

	private string GetClientId()
	{
		// Generated once as a hyphenated GUID (format D) and persisted, so cid stays the same
		// across runs.
		string id = Singleton<SettingsManager>.Instance.GetSetting("tracking", "clientid");

		if (string.IsNullOrEmpty(id))
		{
		    Guid clientId = Guid.NewGuid();
			string anid = clientId.ToString("D");

			Singleton<SettingsManager>.Instance.SetSetting("tracking", "clientid", anid);
			id = anid;
		}

		return id;
	}

	private void GenerateGeneralPayload()
	{
		_generalPayload += "v=1&"; //protocol version
		_generalPayload += "tid=" + _UniversalAnalyticsId + "&"; //universal analytics Id
		_generalPayload += "aip=1&"; //anonymize IP
		_generalPayload += "ds=" + Application.productName + "&"; //datasource
		_generalPayload += "cid=" + GetClientId() + "&";
		_generalPayload += "uid=" + GetUserId() + "&";

		// When the returned id is non-empty, it becomes the campaign source, with fixed campaign
		// name and medium.
		string buildId = Singleton<SettingsManager>.Instance.GetSetting("tracking", "phash", Application.buildGUID);

		if (!string.IsNullOrEmpty(buildId))
		{
			_generalPayload += "cs=" + Uri.EscapeDataString(buildId) + "&";
			_generalPayload += "cn=" + Uri.EscapeDataString("(partners)") + "&";
			_generalPayload += "cm=" + Uri.EscapeDataString("(direct)") + "&";
		}

		_generalPayload += "ul=" + LocalizationManager.GetSystemLanguageAsISO() + "&";
		_generalPayload += "ua=" + GetUserAgent() + "&";
	}

	private string GetUserAgent()
	{
		// On Android, for example, this gives ShortName/version (Linux; U; Android;model).
		string systemAgent = BuildProductInfo.ShortName + "/" + Application.version;

		switch (Application.platform)
		{
			case RuntimePlatform.Android:
				systemAgent += " (Linux; U; Android;" + SystemInfo.deviceModel + ")";
				break;
			case RuntimePlatform.IPhonePlayer:
				string os = SystemInfo.operatingSystem;
				// Dots become underscores, so iOS 10.3 becomes iOS 10_3.
				os = os.Replace(".", "_");

				if (SystemInfo.deviceModel.Contains("iPad"))
				{
					systemAgent += " (iPad; U; CPU " + os + " like Max OS X)";
				}
				else
				{
					systemAgent += " (iPhone; U; CPU " + os + " like Max OS X)";
				}
				break;
			case RuntimePlatform.WindowsEditor:
			case RuntimePlatform.WindowsPlayer:
				string osWin = SystemInfo.operatingSystem;
				// Takes the text inside the first pair of parentheses; Windows 10 (10.0.0) 64bit
				// gives 10.0.0, and the 64bit check then makes it 10.0.0; WOW64.
				string truncated = osWin.Substring(osWin.IndexOf("(") + 1, osWin.IndexOf(")") - osWin.IndexOf("(") -1);

				if (osWin.Contains("64bit") || osWin.Contains("64 bit"))
				{
					truncated += "; WOW64";
				}
				
				systemAgent += " (Windows NT " + truncated + ")";
				break;
			case RuntimePlatform.WebGLPlayer:
				systemAgent += " (webOS/" + Application.version + "; U);";
				break;
			default:
				string osGeneric = SystemInfo.operatingSystem;
				systemAgent += " (" + osGeneric + ")";
				break;
		}

		return systemAgent;
	}

#endregion

	// Use this for initialization
	private void Start ()
	{
		// The setup runs only while the prefix is empty; an analytics id set beforehand is kept,
		// otherwise BuildProductInfo.UAId is used.
		if(string.IsNullOrEmpty(_generalPayload))
		{
			if(string.IsNullOrEmpty(_UniversalAnalyticsId))
			{
				_UniversalAnalyticsId = BuildProductInfo.UAId;
			}

			// Must come before Track_Start, whose payload begins with this prefix.
			GenerateGeneralPayload();

			//sets scene 
			SceneManager.sceneLoaded += InitScene; //wichtig um scene-init zu warten

			//requests delegate
			Singleton<HTTPCommunicator>.Instance.PostDone += PostDone;

			//tracker
			Track_Start();
		}
	}

	/// <summary>
	/// Each loaded scene sends a pageview and then a SCENE event, so when the session is new, the
	/// pageview carries sc=start.
	/// </summary>
	private void InitScene(Scene scene, LoadSceneMode loadMode)
	{
		TriggerPageview();
		TrackEvent("PROGRAM", "SCENE", scene.name);
	}	

	// Update is called once per frame
	private void Update ()
	{
		
	}

	/// <summary>
	/// Ends the project timer first, so its duration event is sent before the closing pageview.
	/// </summary>
	private void OnApplicationQuit()
	{
		Track_Project_End(); // if project is running, stop
		EndSession();
	}

	private void OnDestroy()
	{
	}
}
