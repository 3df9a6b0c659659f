using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base for menu screens. A static back-stack holds screens that were replaced, and HideMenu on the
/// current screen pops the stack and reshows the previous one.
/// </summary>
public class UIScreen : MonoBehaviour
{
	/// <summary>
	/// When true, showing this screen leaves the previous one visible (ViewChange(false)) instead
	/// of hiding it, and closing it calls ViewChange(true) on that screen rather than ShowMenu.
	/// </summary>
	public bool m_Popup = false; //Default is off. 
	public string ScreenName {
		get { return m_ScreenName; }
	}
	public Transform m_CameraPosition = null;
	
	/// <summary>
	/// Subclasses override this with their panel name. The base value is empty, and that empty name
	/// is still passed to DisplayPanel.
	/// </summary>
	protected virtual string m_ScreenName
	{
		get { return string.Empty; }
	}
	
	//Check if this screen is the active screen. Don't worry about panels as they are eing controlled here as well.
	public bool IsScreenActive
	{
		get{ return m_ScreenActive; }
	}
	
	private bool m_ScreenActive = false;
	
	//Main Back Trace for screens.
	private static List<UIScreen> m_Stack = new List<UIScreen>();
	private static UIScreen m_ScreenCurrent = null;	//What is the actve screen.
	/// <summary>
	/// Screens are appended, so the last element is the screen that is returned to first.
	/// </summary>
	private static void StackPush(UIScreen lScreen)		{	m_Stack.Add(lScreen);	}
	/// <summary>
	/// Returns null on an empty stack instead of throwing.
	/// </summary>
	private static UIScreen StackPop()
	{
		if(m_Stack.Count > 0)
		{
			UIScreen lScreen = m_Stack[m_Stack.Count - 1];
			m_Stack.RemoveAt(m_Stack.Count - 1);
			return lScreen;
		}
		return null;
	}

	private static void StackRemove(UIScreen lScreen)	{	m_Stack.Remove(lScreen);	}	
	
	/// <summary>Used for when one screen jumps to another, while having the origin screen transition widgets in (like with parallx). </summary>
	public static void PushWithoutShowing(UIScreen lScreen)
	{
		StackPush(lScreen);
	}
	
	//Staticly clear the stack. I.E. return to main menu, other functions should use HideMenu as this will do transitions for all staged screen.
	public static void ClearStack(bool lHideActive)
	{
		//For every screen in the stack hide it.   //This will result in the entire stack being hide as it goes backward to the parent.
		while (m_Stack.Count > 0)
		{
			// Popping before hiding matters: HideMenu calls StackRemove for any screen still in
			// the stack, so the screen has to be off the list first for the loop to finish.
			var lScreen = StackPop();
			if (lScreen.IsScreenActive) 
				lScreen.HideMenu();
		}
		
		//If requested, hide the current screen as well.
		if (lHideActive && m_ScreenCurrent != null) 
			m_ScreenCurrent.HideMenu();
	}	

	public static bool IsScreenInStack(UIScreen lScreen)
	{
		for(int i = 0; i < m_Stack.Count; ++i) if(m_Stack[i] == lScreen) return true;
		return false;		
	}

	public static UIScreen TopScreen {
		get { return m_ScreenCurrent; }
	}
	private UI m_UiInstance;
	public UI UiInstance {
		get
		{
			if (m_UiInstance == null) m_UiInstance = UI.Instance;
			return m_UiInstance;
		}
	}
	#region Unity methods
	public virtual void Awake()
	{
	}
	public virtual void Start()
	{
	}
	public virtual void OnEnable()
	{
	}
	public virtual void OnDisable()
	{
		m_ScreenActive = false;
	}

	public virtual void ShowMenu()
	{
		m_ScreenActive = true;
		// The hardware back button always targets the most recently shown screen.
		GameController.Instance.BackButtonFN = BackButton;

		//Hide or show buttons for this panel
		DisplayPanel(m_ScreenName, true);	
		
		if(m_CameraPosition != null)
			UiInstance.NewCameraPosition(m_CameraPosition, 0.5f);
		
		//Store the current screen in the stack if it is not this screen already (no point adding myself).
		if (m_ScreenCurrent != this)
		{
			//Add the screen to the stack.
			if (m_ScreenCurrent != null)
			{
				// The previous screen is pushed before it is hidden. Its HideMenu then sees it is
				// no longer current and in the stack, and only removes its own entry, so it does
				// not pop and reshow anything.
				StackPush(m_ScreenCurrent);
				if (m_Popup == false)
					m_ScreenCurrent.HideMenu();
				else
					m_ScreenCurrent.ViewChange(false);
			}

			// Showing the current screen again skips the push, so the same screen is never stacked
			// on top of itself.
			m_ScreenCurrent = this;


		}
		
		//Invoke this frame so when we switch animations are already playing.
		this.InvokeFrameFF("ShowMenu_InvokeNextFrame", 1);
	}
	public virtual void ShowMenu_InvokeNextFrame()
	{
	}
	
	public virtual void HideMenu()
	{	
		this.CancelInvokeFF("ShowMenu_InvokeNextFrame");	//cancel any ShowMenu_InvokeNextFrame
		
		m_ScreenActive = false;

		DisplayPanel(m_ScreenName, false);	
		
		// Only the current screen pops the stack. A screen that is only stacked removes its own
		// entry below instead.
		if (m_ScreenCurrent == this)
		{
			//Pop menu off the stack and show that menu. If the stack is empty then just destory this one.
			if (!m_Stack.Contains(this))
			{
				//Stack is empty, do not despair though as only Home can be empty, only Home should be calling HideMenu and direct at this point.
				if (m_Stack.Count == 0)
				{
					m_ScreenCurrent = null;
				}
				else
				{
					//Store the active menu then pop the stack screen.
					UIScreen lOldScreen = m_ScreenCurrent;
					m_ScreenCurrent = StackPop();
					
					if (m_ScreenCurrent != null)
					{
						// Whether the revealed screen gets ShowMenu or just ViewChange(true)
						// depends on whether the closing screen was a popup.
						if (lOldScreen.m_Popup == false)
							m_ScreenCurrent.ShowMenu();
						else
							m_ScreenCurrent.ViewChange(true);

						// ShowMenu already sets this. It is repeated for the popup path, where
						// only ViewChange ran.
						GameController.Instance.BackButtonFN = m_ScreenCurrent.BackButton;
					}	
				}
			}
		}
		else
		//Check to see if this screen was in the stack and remove it without affecting the stack. There was a back trace on the stack that requires removal.
		if (m_Stack.Contains(this))
		{
			StackRemove(this);
		}
		
	}
	
	/// <summary>
	/// Unlike HideMenu, this leaves the stack alone and restores no previous screen, so nothing
	/// becomes current until another ShowMenu.
	/// </summary>
	public virtual void CloseMenu()
	{
		this.CancelInvokeFF("ShowMenu_InvokeNextFrame");	//cancel any ShowMenu_InvokeNextFrame

		m_ScreenActive = false;

		DisplayPanel(m_ScreenName, false);	
		
		if (m_ScreenCurrent == this)
			m_ScreenCurrent = null;
	}

	//Duplicate of back when the next screen is a popup.
	public virtual void ViewChange(bool lStatus)
	{
	}

	protected virtual void BackButton()
	{
		HideMenu();
	}
	
	#endregion

	#region Helpers

	//Panel display.
	protected UIPanel GetPanel(string lName)
	{
		return UiInstance.GetPanel(lName);
	}
	protected UIPanel DisplayPanel(string lName, bool lShow = true)
	{
		return UiInstance.DisplayPanel(lName, lShow);
	}
	
	//Helper Fn. Save on typing and code for getting child objects. Which should be a fixed position anyway with the menu design being an interconnected web.
	protected virtual UISprite GetSprite(string lName)
	{
		return UiInstance.GetSprite(lName);
	}
	protected virtual UITexture GetTexture(string lName)
	{
		return UiInstance.GetTexture(lName);
	}
	protected virtual UILabel GetLabel(string lName)
	{
		return UiInstance.GetLabel(lName);
	}
	protected virtual UIButton GetButton(string lName)
	{
		return UiInstance.GetButton(lName);
	}
	#endregion
}
