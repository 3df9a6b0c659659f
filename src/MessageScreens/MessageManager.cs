/*
 * Queues popup messages by type and shows at most one at a time on the current top UI screen.
 * CreateMessage checks a type against MessagePriorities, lets its panels set up the data and
 * queues one entry per type. Each Update, TryPrepareNextMessage walks the priority list in order,
 * takes the first queued message whose type has a screen entry for the top screen and passes the
 * timing and panel checks, and moves it to the active list. When its panel is disabled, the close
 * time is stored per type, and that drives the blackout. ResetTriggerEvent restarts the per-screen
 * limit and applies server overrides once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using UnityEngine;

using Debug=UnityEngine.Debug;

using UnityEngine.Serialization;

namespace MessageScreens {

	public class MessageManager : SingletonMonoBehaviour<MessageManager> {

		public string[] ActiveScreenNames;

		/// <summary>
		/// One message instance: its type name, the panel it was assigned when prepared, and an
		/// optional caller payload passed to the panels.
		/// </summary>
		public class MessageData
		{
			public string messageTypeName;
			public string messagePanelName;
			public System.Object messageData;
			private MessageTypeData _messagePriorityRef;
			public MessageTypeData messagePriorityRef { 
				// Resolved by type name on read while still null, and overwritten by
				// TryPrepareNextMessage with the entry it matched; stays null for a name missing
				// from MessagePriorities.
				get {
					if(_messagePriorityRef == null) {
						_messagePriorityRef = MessageManager.Instance.LookupMessagePriority (messageTypeName);
					}
					return _messagePriorityRef;
				} set {
					_messagePriorityRef = value;
				}
			}

			/// <summary>
			/// Needs messagePanelName, which TryPrepareNextMessage sets when it prepares the
			/// message.
			/// </summary>
			public UIScreen GetUIScreen() {
				UIPanel panel = UI.Instance.GetPanel(messagePanelName);
				return panel.GetComponentInParent<UIScreen>();
			}

			override public string ToString()
			{
				return "{MessageData:" + messageTypeName + "}";
			}


		}

		[System.Serializable]
		public class MessageTypeData
		{
			public string typeName;
			public float displayBlackout;
			public bool removeIfNotReady;
			public bool allowOnFirstBoot;
			public float firstShownHours;
			public float firstShownRuns;
			public bool ignoredInChinaBuilds;

			public bool allowBeforeTutorial;

			public bool disabled;
			public List<ScreenData> screenData = new List<ScreenData>();

			public override string ToString()
			{
				return "{MessageTypeData:" + typeName + "}";
			}

			/// <summary>
			/// Returns the first matching entry, skipping disabled ones unless includeDisabled is
			/// set; null when none match.
			/// </summary>
			public ScreenData FindScreenData(string validScreen, bool includeDisabled = false) {
				for(int sc = 0; sc < screenData.Count; sc++) {
					if(screenData[sc].enabled || includeDisabled) {
						if(screenData[sc].presentationSpaceName == validScreen) {
							return screenData[sc];
						}
					}
				}
				return null;
			}
		}

		[System.Serializable]
		public class ScreenData
		{
			public bool   enabled;

			[FormerlySerializedAs("presentationPanelName")]
			public string presentationSpaceName;

			public string messagePanelName;
			/// <summary>
			/// Seconds handed to InvokeFF by Update before the screen is shown; zero or less shows
			/// at once.
			/// </summary>
			public float  showDelay;
		}

		/// <summary>
		/// How many messages may be prepared before ResetTriggerEvent is called again; a value of 0
		/// stops all messages.
		/// </summary>
		public int m_MaxTriggersPerScreen;

		[FormerlySerializedAs("MessageTypes")]
		public List<MessageTypeData> MessagePriorities;
		public int m_delayedMessageRetryInterval;

		private string m_LastTriggerPanel = string.Empty;
		private int m_CurrentTriggerCount;
		private bool m_CheckedServerOverrides;
		/// <summary>
		/// Counts tutorial-complete runs started this session; until it reaches 1, only types with
		/// allowOnFirstBoot pass ReadyToDisplayMessage.
		/// </summary>
		private int m_MenuHits;
		/// <summary>
		/// Type name forced by TestMessage; while set, only that type is considered and the timing
		/// and tutorial checks are skipped.
		/// </summary>
		private string debugPrioritisePanel;

		/// <summary>
		/// State for the test window toggled from the MoonBug menu entry added in Start.
		/// </summary>
		private static DebugWindow debugWin = new DebugWindow();
		private class DebugWindow {
			public int id;
			public Rect window;
			public bool show;
			public string selectedType;
		}

		/// <summary>
		/// Holds at most one waiting entry per type name, because CreateMessage drops duplicates.
		/// </summary>
		private List<MessageData> _messageQueue = new List<MessageData>();
		/// <summary>
		/// Prepared messages whose panel has not closed yet; while this is non-empty, Update shows
		/// nothing new.
		/// </summary>
		private List<MessageData> _activeMessages = new List<MessageData>();

		public void Start()
		{
			// A disabled panel is how a shown message is detected as closed.
			UI.Instance.OnPanelEnabled += UIPanelEnabled;
			UI.Instance.OnPanelDisabled += UIPanelDisabled;
            MoonBug.AddFunction(-1, "Show MessageManager", () => ToggleDebugWindow());
		}

		/// <summary>
		/// Walks backwards so RemoveAt does not shift unvisited entries. Each active message on the
		/// closed panel stores the UTC time in milliseconds since 1970 under "MM_" plus its type
		/// name, which ReadyToDisplayMessage reads for the blackout.
		/// </summary>
		private void UIPanelDisabled(UIPanel pPanel) {
			int id = _activeMessages.Count;
			while(--id >= 0) {
				if(_activeMessages[id].messagePanelName == pPanel.name) {
					User.Instance.SetSetting("MM_" + _activeMessages[id].messageTypeName, (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds);
					_activeMessages.RemoveAt(id);
				}
			}
		}

		private void UIPanelEnabled(UIPanel pPanel) {
		}

		public void CreateMessage(string pMessageTypeName) {
			CreateMessage(pMessageTypeName, null);
		}

		/// <summary>
		/// Unknown types are logged and dropped. Every enabled panel's IMessage gets MessageSetup
		/// with the new entry even when the type is already queued; in that case the new entry
		/// itself is then discarded.
		/// </summary>
		public void CreateMessage(string pMessageTypeName, System.Object pMessageData)
		{
			MessageTypeData typeData = MessagePriorities.Find(t=>t.typeName == pMessageTypeName);
			if(typeData == null) {
				Debug.LogError ("[MessageManager] Unknown messageType: " + pMessageTypeName);
				return;
			}
			MessageData data = new MessageData () { messageTypeName = pMessageTypeName, messageData=pMessageData} ;
			for(int i = 0; i < typeData.screenData.Count; i++) {
				if(typeData.screenData[i].enabled) {
					IMessage msgInterface = GetMessageInterface(typeData.screenData[i].messagePanelName);
					if(msgInterface != null) {
						msgInterface.MessageSetup(data);
					}
				}
			}
			foreach (var msg in _messageQueue) {
				if(msg.messageTypeName == pMessageTypeName) {
					return;
				}
			}
			_messageQueue.Add (data);
		}

		public bool IsDebugMessagePending { get { return debugPrioritisePanel != null;}}
		public void Update() {

			// No top screen means there is nothing to show a message on.
			if(UIScreen.TopScreen == null) {
				return;
			}

				if(_activeMessages.Count > 0) {
					return;
				}
				MessageData data;
				if(TryPrepareNextMessage(UIScreen.TopScreen.ScreenName, out data)) {
					// This is the same lookup that succeeded inside TryPrepareNextMessage, so the
					// entry exists here.
					ScreenData screenData = data.messagePriorityRef.FindScreenData(UIScreen.TopScreen.ScreenName);
					if(screenData.showDelay > 0) {
						// DelayedShowPanel is called after the delay and checks the top screen
						// again, because it may change meanwhile.
						this.InvokeFF ("DelayedShowPanel", screenData.showDelay, new object[] { data });
					} else {
						data.GetUIScreen().ShowMenu();
					}
				}
		}

		/// <summary>
		/// Lets a caller show the screen itself; on success, the message is already counted and is
		/// on the active list.
		/// </summary>
		public bool TryPrepareNextMessageScreen(string messageSpaceName, out UIScreen screenToShow) {
			MessageData data;
			if(TryPrepareNextMessage(messageSpaceName, out data)) {
				screenToShow = data.GetUIScreen();
				return true;
			}
			screenToShow = null;
			return false;
		}

		/// <summary>
		/// Returns false without changing state when the queue is empty or the trigger limit is
		/// reached. Otherwise it walks MessagePriorities from index 0 onward. For each type with a
		/// screen entry for this space, it scans the queue in arrival order. The first ready entry
		/// gets its panel name, moves to the active list, raises the trigger count and notifies its
		/// panel.
		/// </summary>
		private bool TryPrepareNextMessage(string messageSpaceName, out MessageData messageData) {
			bool tutorialComplete = UISingletonScreen<PurchaseTutorial>.Instance.IsTutorialComplete ();
			if(_messageQueue.Count > 0 && m_CurrentTriggerCount < m_MaxTriggersPerScreen) {
				var messageTypeCount 	= MessagePriorities.Count;
				var prioritisedMessageNameIndex  = 0; // start at the beginning by default
				if(IsDebugMessagePending) {
					// A pending debug type narrows the walk to its own index, e.g. index 3 gives
					// the range 3 to 3; an unknown name clears the request and the normal walk
					// runs.
					prioritisedMessageNameIndex = MessagePriorities.FindIndex (t => t.typeName == debugPrioritisePanel);
					if(prioritisedMessageNameIndex != -1) {
						messageTypeCount = prioritisedMessageNameIndex + 1;
					} else {
						prioritisedMessageNameIndex = 0;
						// reset prioritisedMessageName
						debugPrioritisePanel = null;
					}
				}
				for (int messageTypeIndex = prioritisedMessageNameIndex; messageTypeIndex < messageTypeCount; ++messageTypeIndex) {
					// Before the tutorial is complete, only types flagged allowBeforeTutorial are
					// considered, unless a debug test is pending.
					if( !tutorialComplete  && !MessagePriorities[ messageTypeIndex ].allowBeforeTutorial && !IsDebugMessagePending) continue;
					if( MessagePriorities[messageTypeIndex].disabled ) continue;
					var screenData = MessagePriorities [messageTypeIndex].FindScreenData (messageSpaceName);
					if(screenData != null) {
						// We don't use Linq to preserve the order that the messages arrived when
						// there are multiple UIScreens of the same type.
						for (int i = 0; i < _messageQueue.Count; i++) {
							messageData = _messageQueue [i];
							if(messageData.messageTypeName == MessagePriorities [messageTypeIndex].typeName) {
								messageData.messagePriorityRef = MessagePriorities [messageTypeIndex];
								if(ReadyToDisplayMessage(messageData, MessagePriorities [messageTypeIndex], screenData)) {
									messageData.messagePanelName = screenData.messagePanelName;
									_activeMessages.Add(messageData);
									_messageQueue.Remove(messageData);
									m_CurrentTriggerCount++;
									var msgInterface = GetMessageInterface(screenData.messagePanelName);
									if(msgInterface != null) {
										msgInterface.OnMessageManagerWillShow();
									}
									if(debugPrioritisePanel == MessagePriorities [messageTypeIndex].typeName) {
										debugPrioritisePanel = null;
									}
									return true;
								}
								// A not-ready entry of a removeIfNotReady type is dropped instead
								// of waiting for a later frame.
								if(messageData.messagePriorityRef.removeIfNotReady) {
									_messageQueue.Remove (messageData);
									if(debugPrioritisePanel == MessagePriorities [messageTypeIndex].typeName) {
										debugPrioritisePanel = null;
									}
									// Steps back one entry so the next queued entry is not
									// skipped after a removal shifts the list.
									i--;
								}
							}
						}
					}
				}
			} 
			messageData = null;
			return false;
		}

		/// <summary>
		/// Searches from the panel's parent upward, so a UIScreen on the panel itself is not
		/// returned; null for an unknown panel.
		/// </summary>
		public UIScreen GetScreen(string panelName) {
			UIPanel panel = UI.Instance.GetPanel (panelName);
			if (panel == null)
				return null;
			return panel.transform.parent.GetComponentInParent<UIScreen>();
		}

		/// <summary>
		/// If the top screen has no entry for this type when the delay ends, the message leaves the
		/// active list and is queued again through CreateMessage, which also reruns MessageSetup.
		/// </summary>
		public void DelayedShowPanel(MessageData msg) {
			ScreenData screen = UIScreen.TopScreen != null ? msg.messagePriorityRef.FindScreenData(UIScreen.TopScreen.ScreenName) : null;
			if(UIScreen.TopScreen != null && screen != null) {
				msg.GetUIScreen().ShowMenu();
			} else {
				// Queue panel in case there isn't anything on the panel
				_activeMessages.Remove(msg);
				CreateMessage(msg.messageTypeName, msg.messageData);
			}
		}

		/// <summary>
		/// Outside a debug test the message must pass, in order, the blackout since it last closed,
		/// the minimum runs, the minimum hours since first play, and the first-boot rule. The
		/// panel's own ReadyToDisplayMessage then decides, and a panel without IMessage counts as
		/// ready.
		/// </summary>
		private bool ReadyToDisplayMessage(MessageData pMsg, MessageTypeData pMsgType, ScreenData pScreenData) {
			// If we are testing a panel, then we allow bypass all the logic
			if(!IsDebugMessagePending) {
				long msgLastShown = 0;
				User.Instance.GetSetting("MM_" + pMsg.messageTypeName, out msgLastShown);
				long lEpochTicks = new DateTime (1970, 1, 1).Ticks;
				DateTime lCalculatedMsgLastShown = new DateTime (msgLastShown * TimeSpan.TicksPerMillisecond + lEpochTicks, DateTimeKind.Utc);
				// Example: a message closed 3 hours ago with displayBlackout 4 is still blocked.
				if(DateTime.UtcNow - lCalculatedMsgLastShown <= TimeSpan.FromHours(pMsgType.displayBlackout)) {
					return false;
				}
				int numRuns = 0;
				User.Instance.GetSetting("NumberOfRuns", out numRuns);
				long firstPlayedDate = 0;
				User.Instance.GetSetting("FirstPlayedDate", out firstPlayedDate);
				// firstShownHours converted to milliseconds and added to FirstPlayedDate, e.g. 2
				// hours adds 7,200,000.
				long firstShownTime = (firstPlayedDate + (long)(pMsgType.firstShownHours * 1000f * 60 * 60));
				long currentTime = EvneDor.FuzzNetTime.DateTimeToEpoch (DateTime.Now);
				if(numRuns < pMsgType.firstShownRuns|| currentTime < firstShownTime) {
					return false;
				}
				bool hasPromptedThisSession = m_MenuHits >= 1;
				if(!hasPromptedThisSession && !pMsgType.allowOnFirstBoot) {
					return false;
				}
			}

			var screenInterface = this.GetMessageInterface(pScreenData.messagePanelName) ;
			if(screenInterface != null) {
				return screenInterface.ReadyToDisplayMessage();
			}
			return true;
		}

		/// <summary>
		/// Tries an IMessage UIScreen on the panel's direct parent first, then any component on the
		/// panel itself; logs an error and returns null when neither exists or the panel is
		/// missing.
		/// </summary>
		private IMessage GetMessageInterface(string messagePannelName) {
			UIPanel panel = UI.Instance.GetPanel(messagePannelName);
			if(panel != null) {
				if(panel.transform.parent) {
					UIScreen screenComponent = panel.transform.parent.GetComponent<UIScreen>();
					if(screenComponent && screenComponent is IMessage) {
						return (IMessage)screenComponent;
					}
				}
				Component[] components = panel.GetComponents<Component>();
				for(int i = 0; i < components.Length; i++) {
					if(components[i] is IMessage) {
						return (IMessage)components[i];
					}
				}

				Debug.LogError ("[MessageMgr] Expected to find IMessage interface implemented on UIScreen with panel: " + messagePannelName);
			}
			else {
				Debug.LogError ("Unable to locate panel of name: " + messagePannelName);
			}

			return null;
		}

		// O(n)
		private MessageTypeData LookupMessagePriority(string messageTypeName) {
			for(int i = 0; i < MessagePriorities.Count; i++) {
				if(MessagePriorities[i].typeName == messageTypeName) {
					return MessagePriorities[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Starts a new per-screen count. The first time the server config is present, it may
		/// replace the trigger limit and rebuild MessagePriorities. Types listed in MessageData
		/// come first in server order with their timing fields replaced; every type not listed is
		/// disabled and appended in its previous order.
		/// </summary>
		public void ResetTriggerEvent()
		{
			m_LastTriggerPanel = string.Empty;
			m_CurrentTriggerCount = 0;

			if(!m_CheckedServerOverrides) {
				var messageConfig = HTR2GlobalConfig.Instance.MessageManagementData;
				// Only do this once, so that we can keep more control over it while in testing.
				if(messageConfig != null) {
					m_CheckedServerOverrides = true;

					if(messageConfig.ContainsKey("MaxPopupsPerScreen")) {
						m_MaxTriggersPerScreen = (int)GetAsFloat(messageConfig["MaxPopupsPerScreen"]);
					}

					if(messageConfig.ContainsKey("MessageData")) {
						var thingList  = messageConfig["MessageData"] as List<object>;
						var workingSet = new List<MessageTypeData>();

						for (int i = 0; i < thingList.Count; i++) {
							var message = thingList[i] as Dictionary<string, object>;
							// Names match case-insensitively, and entries with unknown names are
							// skipped.
							var type = _GetPriorityFromName(message["MessageType"] as string);

							if (type != null) {
								if(message.ContainsKey("Disabled")) {
									type.disabled = bool.Parse(message["Disabled"].ToString());
								} else {
									type.disabled = false;
								}
								// MinHours, MinRuns, FrequencyHours and AllowedOnBoot are read
								// without a key check, so every listed entry must carry them.
								type.firstShownHours = GetAsFloat (message["MinHours"]);
								type.firstShownRuns = GetAsFloat (message["MinRuns"]);
								type.displayBlackout = GetAsFloat(message["FrequencyHours"]);
								type.allowOnFirstBoot = bool.Parse(message["AllowedOnBoot"].ToString());
								if(message.ContainsKey("IgnoredInChinaBuilds")) {
									type.ignoredInChinaBuilds = bool.Parse(message["IgnoredInChinaBuilds"].ToString());
								}
								if(message.ContainsKey("AllowBeforeTutorial")) {
									type.allowBeforeTutorial = bool.Parse(message["AllowBeforeTutorial"].ToString());
								}
								workingSet.Add(type);
							}
						}

						for (int i = 0; i < MessagePriorities.Count; i++) {
							if ( ! workingSet.Contains(MessagePriorities[i])) {
								MessagePriorities[i].disabled = true;
								workingSet.Add(MessagePriorities[i]);
							}
						}

						MessagePriorities = workingSet;
					}
				}
			}
		}

		private MessageTypeData _GetPriorityFromName(string lMessageName) {
			for(int i = 0; i < MessagePriorities.Count; i++) {
				if(MessagePriorities[i].typeName.Equals(lMessageName, StringComparison.OrdinalIgnoreCase)) {
					return MessagePriorities[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Server numbers arrive boxed as double or long; a double is cast directly and any other
		/// value must unbox as long, while null returns lDefault.
		/// </summary>
		public float GetAsFloat(System.Object lObject, float lDefault = 0) {
			if(lObject == null) {
				return lDefault;
			}
			var lDouble = lObject.GetType () == typeof(Double) ? (double)lObject : (long)lObject;
			return (float)lDouble;
		}

		/// <summary>
		/// m_MenuHits feeds the first-boot rule and NumberOfRuns feeds the firstShownRuns check.
		/// </summary>
		public void OnNewRunStarted() {
			// Check to see if they have finished the tutorial.
			if (GameController.Instance.tutorialComplete && UISingletonScreen<PurchaseTutorial>.Instance.IsTutorialComplete ()) {
				m_MenuHits ++;
				User.Instance.IncrementSetting ("NumberOfRuns", 1);
			}
		}

		/// <summary>
		/// Forces one type to show next. It clears the trigger count, hides and drops every active
		/// message, lets the first panel with IMessage supply test data, then queues the type
		/// through CreateMessage. If the type is already queued, the queued entry stays and only
		/// MessageSetup sees the new data.
		/// </summary>
		public void TestMessage(string messageType) {
			MessageTypeData message = LookupMessagePriority(messageType);
			if(IsDebugMessagePending) {
				Debug.LogWarning ("[MessageManager] Overriding debug prioritisePanel from:" + debugPrioritisePanel + " to " + messageType);
			}
			debugPrioritisePanel = messageType;
			m_CurrentTriggerCount = 0; // reset trigger count
			int messageIndex = _activeMessages.Count;
			while(--messageIndex >= 0) { // close any overlays that would interrupt the message
				_activeMessages[messageIndex].GetUIScreen().HideMenu();
			}
			_activeMessages.Clear();
			object messageData = null;
			for(int i = 0; i < message.screenData.Count; i++) {
				IMessage msgInterface = GetMessageInterface(message.screenData[i].messagePanelName);
				if(msgInterface != null) {
					msgInterface.OnTestMessage(out messageData);
					break;
				} else {
					Debug.LogError ("[MessageManager] Expected Message Panel:" + message.screenData[i].messagePanelName + " to implement IMessage interface for message type:" + messageType);
				}
			}
			CreateMessage(messageType, messageData); // Redraw message
		}

		public void ToggleDebugWindow() {
			debugWin.show = !debugWin.show;
		}

		private void DrawDebugWindow(int pWindowId) {
			if(debugWin.id == pWindowId) {
				GUILayout.BeginVertical("Box");
				{
					GUILayout.BeginVertical("Box");
					{
						GUILayout.Label("- Test Message Types -");
						GUILayout.Space(4);
						// Each type is one row of a single-column grid; clicking a row runs
						// TestMessage for it.
						string[] types = MessagePriorities.Select(type => type.typeName).ToArray();
						int indexSelected = GUILayout.SelectionGrid(-1, types, 1);
						if(indexSelected != -1) {
							TestMessage(types[indexSelected]);
						}
					}
					GUILayout.EndVertical();

					GUILayout.Space(4);

					if(GUILayout.Button("Close")) {
						ToggleDebugWindow();
					}
				}
				GUILayout.EndVertical();
				GUI.DragWindow();
			}
		}

		// ### ### Logging Functions ### ###

		[Conditional("MESSAGE_MGR_LOG")]
		private static void DebugLog(string lLog) {
			// Calls to these helpers are removed by the Conditional attribute unless
			// MESSAGE_MGR_LOG is defined.
			Debug.Log(string.Format("[MessageManager]{0}", lLog));
		}

		[Conditional("MESSAGE_MGR_LOG")]
		private static void DebugLogWarning(string lLog) {
			Debug.LogWarning(string.Format("[MessageManager]{0}", lLog));
		}

		[Conditional("MESSAGE_MGR_LOG")]
		private static void DebugLogError(string lLog) {
			Debug.LogError(string.Format("[MessageManager]{0}", lLog));
		}

	}

}
